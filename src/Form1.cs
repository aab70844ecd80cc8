/*
 * Sets the desktop wallpaper to the next photo of a Flickr search. It runs once when the form
 * loads and again on every timer tick. Each run reloads the settings and fetches a results page
 * into the two parallel lists when they are empty. It then filters both lists through
 * Utility.negate, downloads the head photo and passes its local path to SystemParametersInfo. The
 * page counter and both lists carry over between runs, and any exception ends the run with a line
 * in log.txt.
 */
#region Using directives

using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;

#endregion

namespace Flickr_Baby {
    public class Form1 : Form {

        // Settings that Utility.load_xml fills in from settings.xml.
        public bool enable;
        public int interval;
        public string search;
        public int page = 1;
        public bool save;
        public string save_path;
        public ArrayList negate_tags;

        // Links of the photos still to show and their tag lists, index for index.
        public ArrayList flickr_queue = new ArrayList();
        /// <summary>
        /// Holds comma-joined tag lists, not pictures, and can stay empty when a page had no tag
        /// block.
        /// </summary>
        public ArrayList flickr_images = new ArrayList();

        private Timer timer = new Timer();

        [DllImport("user32.dll")]
        private static extern int SystemParametersInfo(int action, int param, string file, int flags);

        public Form1() {
            Text = "Flickr Baby";
            // Running on Load sets the first wallpaper at start instead of after one interval.
            Load += change_wallpaper;
            timer.Tick += change_wallpaper;
        }

        /*----------------------------------------------------
        put the next picture of the search on the desktop
        change_wallpaper(x,x)
        ----------------------------------------------------*/
        private void change_wallpaper(object sender, EventArgs e) {
            try {
                Utility.load_xml(this);
                // Settings are read again on each run, so edits apply on the next tick; the timer
                // keeps running while disabled, so enabling later resumes the changes.
                timer.Interval = interval;
                timer.Start();
                if (!enable)
                    return;

                if (flickr_queue.Count == 0) {
                    var content = Utility.get_content(search + "&page=" + page);
                    if (content == null)
                        return;
                    ArrayList detail = Utility.get_detail_tags(content.ToString());
                    // detail[1] is null when the page has no tag block, and AddRange would throw
                    // on null.
                    flickr_queue.AddRange((string[])detail[0]);
                    if (detail[1] != null)
                        flickr_images.AddRange((string[])detail[1]);
                    page++;
                }

                // This can empty the queue when every photo of the page is negated; the next tick
                // then fetches the following page.
                Utility.negate(ref negate_tags, ref flickr_queue, ref flickr_images);
                if (flickr_queue.Count == 0)
                    return;

                using (WebClient web = new WebClient()) {
                    string photo_page = web.DownloadString(flickr_queue[0].ToString());
                    string picture = Utility.get_text_bw_tags(photo_page, "<img src=\"", "\"");
                    // A picture URL ending in /102.png becomes 102.png in save_path or the temp
                    // directory; GetFullPath makes a relative save_path absolute against the
                    // working directory.
                    string file = Path.GetFullPath(Path.Combine(save ? save_path : Path.GetTempPath(), Path.GetFileName(new Uri(picture).LocalPath)));
                    web.DownloadFile(picture, file);
                    // 20 is SPI_SETDESKWALLPAPER; 3 updates the user's profile and tells every window.
                    SystemParametersInfo(20, 0, file, 3);
                }

                // The entry is removed only after the download succeeded, so a failing link stays
                // at the head and is tried again on the next tick.
                flickr_queue.RemoveAt(0);
                if (flickr_images.Count > 0)
                    flickr_images.RemoveAt(0);
            } catch (Exception ex) {
                logger(ex.ToString());
            }
        }

        /*----------------------------------------------------
        append a line to log.txt
        logger(string)
        ----------------------------------------------------*/
        public static void logger(string text) {
            File.AppendAllText("log.txt", DateTime.Now + " " + text + Environment.NewLine);
        }
    }
}
