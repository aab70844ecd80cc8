using System;
using System.Windows.Forms;

namespace Flickr_Baby {
    static class Program {

        /*----------------------------------------------------
        start the program with its main window
        Main()
        ----------------------------------------------------*/
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            // Run returns when the window closes; its Load event sets the first wallpaper.
            Application.Run(new Form1());
        }
    }
}
