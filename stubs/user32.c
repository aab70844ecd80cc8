/* Stand-in for the Windows desktop's user32.dll: built into libuser32.so, which Mono loads for
   [DllImport("user32.dll")]. Setting the wallpaper (action 20, SPI_SETDESKWALLPAPER) writes the
   picture's path into wallpaper.txt in the working directory. */
#include <stdio.h>

int SystemParametersInfo(int action, int param, const char *file, int flags) {
    FILE *out;
    if (action != 20 || (out = fopen("wallpaper.txt", "w")) == NULL)
        return 0;
    fputs(file, out);
    fclose(out);
    return 1;
}
