/*
 * Shows a Form1 so its Load handler runs one wallpaper change against settings in a fresh working
 * directory. Each test then checks the path recorded in wallpaper.txt and the contents of log.txt.
 */
using System;
using System.IO;
using System.Net;
using Xunit;

namespace Flickr_Baby {
    // These run with run.sh, which starts the Flickr stand-in as http_proxy and puts libuser32.so on
    // LD_LIBRARY_PATH.
    public class Form1Tests {

        [Fact]
        public void wallpaper_at_start_is_a_saved_picture_without_a_negated_tag() {
            string dir = Work.settings("<s><search>wallpaper</search><save>1</save><directory>saved</directory>"
                + "<negateTags>sea</negateTags></s>");
            // Show raises Load before returning, so the change is finished by the next line.
            using (var form = new Form1())
                form.Show();
            // Photo 101 has the tag sea; 102 is the next one of the search.
            string wallpaper = File.ReadAllText("wallpaper.txt");
            Assert.Equal(Path.Combine(dir, "saved", "102.png"), wallpaper);
            string served = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/photos/102.png");
            // Byte equality shows the file was stored exactly as it was served.
            Assert.Equal(File.ReadAllBytes(served), File.ReadAllBytes(wallpaper));
        }

        [Fact]
        public void an_unreachable_flickr_is_logged_and_the_wallpaper_stays() {
            Work.settings("<s><search>wallpaper</search></s>");
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // Port 9 on localhost refuses the connection, so get_content fails; the finally block
            // restores the proxy for later tests.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
            try {
                using (var form = new Form1())
                    form.Show();
            } finally {
                WebRequest.DefaultWebProxy = proxy;
            }
            Assert.Contains("get_content", File.ReadAllText("log.txt"));
            // Nothing was downloaded, so no wallpaper was set.
            Assert.False(File.Exists("wallpaper.txt"));
        }
    }
}
