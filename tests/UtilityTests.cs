/*
 * Unit tests for Utility's settings loading, page fetching, tag filtering and HTML extraction.
 * Tests that read or write files first call Work.settings, which gives them a fresh working
 * directory holding only their settings.xml. That is needed because load_xml and logger use
 * relative paths, and the process-wide current directory is also why parallel runs are disabled.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using Xunit;

// load_xml and logger use the working directory, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Flickr_Baby {
    static class Work {

        /*----------------------------------------------------
        a fresh working directory holding the given settings.xml
        settings(string)
        ----------------------------------------------------*/
        public static string settings(string xml) {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "settings.xml"), xml);
            // This changes the current directory for the whole process, so relative log.txt,
            // settings.xml and save directories all land here.
            Environment.CurrentDirectory = dir;
            return dir;
        }
    }

    public class UtilityTests {

        [Fact]
        public void load_xml_turns_minutes_into_milliseconds_and_a_non_number_into_the_default() {
            // Calling load_xml directly, without Show, reads the settings but never touches the
            // network.
            var form = new Form1();
            Work.settings("<s><interval>2</interval></s>");
            Utility.load_xml(form);
            // 2 minutes times 60000 gives 120000.
            Assert.Equal(120000, form.interval);
            // With no enable element the form ends up enabled.
            Assert.True(form.enable);

            Work.settings("<s><interval>two</interval></s>");
            Utility.load_xml(form);
            // An unparseable value falls back to 300000, which is five minutes.
            Assert.Equal(300000, form.interval);
        }

        [Fact]
        public void load_xml_starts_a_changed_search_at_page_1_with_empty_lists() {
            var form = new Form1();
            form.search = "sea";
            form.page = 4;
            form.flickr_queue.Add("http://www.flickr.com/photos/a/1/");
            form.flickr_images.Add("sea");
            // With the same search as before, page 4 and the queued link must survive.
            Work.settings("<s><search>sea</search></s>");
            Utility.load_xml(form);
            Assert.Equal(4, form.page);
            Assert.Single(form.flickr_queue);

            // A different search restarts at page 1 and empties both lists, so old results are not
            // shown.
            Work.settings("<s><search>cat</search></s>");
            Utility.load_xml(form);
            Assert.Equal("cat", form.search);
            Assert.Equal(1, form.page);
            Assert.Empty(form.flickr_queue);
            Assert.Empty(form.flickr_images);
        }

        [Fact]
        public void load_xml_saves_only_with_a_directory_and_creates_it() {
            var form = new Form1();
            // save without a directory turns saving off and leaves save_path empty.
            Work.settings("<s><save>1</save></s>");
            Utility.load_xml(form);
            Assert.False(form.save);
            Assert.Equal("", form.save_path);

            Work.settings("<s><save>1</save><directory>kept/pictures</directory></s>");
            Utility.load_xml(form);
            Assert.True(form.save);
            // The relative path is created under the working directory, nested parts included.
            Assert.True(Directory.Exists("kept/pictures"));
        }

        [Fact]
        public void load_xml_logs_a_broken_file_and_leaves_defaults_and_enable_false() {
            var form = new Form1();
            form.enable = true;
            form.interval = 60000;
            form.search = "sea";
            form.save = true;
            // The root element is never closed, so parsing fails; the preset values check that the
            // defaults overwrite them.
            Work.settings("<s><interval>1</interval>");
            Utility.load_xml(form);
            Assert.False(form.enable);
            Assert.Equal(300000, form.interval);
            Assert.Equal("wallpaper", form.search);
            Assert.False(form.save);
            Assert.NotEmpty(File.ReadAllText("log.txt"));
        }

        [Fact]
        public void get_content_lets_go_of_its_connection() {
            // Mono opens two connections a host; a reader left open holds one, and the third
            // request through the Flickr stand-in would wait for ever.
            var requests = Task.Run(() => {
                // These are three requests in a row; running them in a task lets Wait time out and
                // fail instead of hanging the run.
                for (int page = 1; page <= 3; page++)
                    Assert.NotNull(Utility.get_content("wallpaper&page=" + page));
            });
            Assert.True(requests.Wait(20000));
        }

        [Fact]
        public void negate_drops_neighbours_from_both_lists_in_step() {
            // The expected result shows that matching ignores case and also catches seaside, a tag
            // containing sea; indexes 1 and 2 leave both lists.
            var negate_tags = new ArrayList { "SEA" };
            var pics = new ArrayList { "a", "b", "c", "d" };
            var tags = new ArrayList { "cat", "sea,blue", "sand,seaside", "dog" };
            Utility.negate(ref negate_tags, ref pics, ref tags);
            Assert.Equal(new ArrayList { "a", "d" }, pics);
            Assert.Equal(new ArrayList { "cat", "dog" }, tags);
        }

        [Fact]
        public void negate_with_an_empty_entry_drops_nothing() {
            // An empty entry must not match every tag, and horse matches none here.
            var negate_tags = new ArrayList { "", "horse" };
            var pics = new ArrayList { "a", "b" };
            var tags = new ArrayList { "cat", "sea" };
            Utility.negate(ref negate_tags, ref pics, ref tags);
            Assert.Equal(2, pics.Count);
            Assert.Equal(2, tags.Count);
        }

        [Fact]
        public void get_detail_tags_gives_links_and_tag_lists_index_for_index() {
            // The second link has a tab rather than a space before title.
            string page = "<table><tr>"
                + "<td class=\"DetailPic\"><a href=\"http://www.flickr.com/photos/ann/1/\" title=\"One\">x</a></td>"
                + "<td class=\"PicDesc\"><p class=\"ListTags\">sea, Blue sky</p></td>"
                + "<td class=\"DetailPic\"><a href=\"http://www.flickr.com/photos/bob/2/\"\ttitle=\"Two\">x</a></td>"
                + "<td class=\"PicDesc\"><p class=\"ListTags\">cat</p></td></tr></table>";
            ArrayList detail = Utility.get_detail_tags(page);
            Assert.Equal(new[] { "http://www.flickr.com/photos/ann/1/", "http://www.flickr.com/photos/bob/2/" }, (string[])detail[0]);
            // Spaces inside the tag block are removed, so "sea, Blue sky" becomes sea,Bluesky.
            Assert.Equal(new[] { "sea,Bluesky", "cat" }, (string[])detail[1]);
        }

        [Fact]
        public void get_detail_tags_without_a_tag_block_gives_null_tags() {
            ArrayList detail = Utility.get_detail_tags("<td class=\"DetailPic\"><a href=\"http://www.flickr.com/photos/ann/1/\" title=\"One\">x</a></td>");
            Assert.Single((string[])detail[0]);
            // The result is null rather than an empty array, which is why change_wallpaper checks
            // detail[1] before AddRange.
            Assert.Null(detail[1]);
        }

        [Fact]
        public void get_text_bw_tags_gives_empty_text_when_a_marker_is_missing() {
            Assert.Equal("http://x/1.png", Utility.get_text_bw_tags("<p><img src=\"http://x/1.png\" alt=\"\">", "<img src=\"", "\""));
            // Without the start marker, or without the end marker in the next case, the result is
            // empty.
            Assert.Equal("", Utility.get_text_bw_tags("<p>no picture</p>", "<img src=\"", "\""));
            Assert.Equal("", Utility.get_text_bw_tags("<img src=\"http://x/1.png", "<img src=\"", "\""));
        }
    }
}
