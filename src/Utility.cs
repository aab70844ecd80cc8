/*
 * Fetches a tag-search results page, cuts it into picture cells and description cells, and pulls a
 * download link and a cleaned tag string from each. It also drops entries whose tags match
 * unwanted words, and loads settings from settings.xml into the form. get_content returns the raw
 * page text, and get_detail_tags turns that text into two arrays, links and tags. negate removes
 * the same index from the tag list and the picture list so the two stay paired. load_xml writes
 * interval, search, save, directory and negated tags onto the form, and resets paging and queues
 * when the search term changes.
 */
#region Using directives

using System;
using System.Text;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using System.Net;

#endregion

namespace Flickr_Baby {
    class Utility {

        /// <summary>
        /// get_content appends its query text directly after q= to build the request URL.
        /// </summary>
        private static string search_link = "http://www.flickr.com/search/?m=tags&q=";

        /*----------------------------------------------------
        get all the content of web page
        get_content(string)
        ----------------------------------------------------*/
        public static StringBuilder get_content(string query) {
            WebClient web = new WebClient();
            StreamReader read = null;
            try {
                read = new StreamReader(web.OpenRead(search_link + query));
                StringBuilder content = new StringBuilder("");
                // ReadLine drops line breaks, so the returned text is one unbroken run; the later
                // IndexOf slicing does not depend on newlines.
                while (!(read.EndOfStream)) {
                    content.Append(read.ReadLine());
                }
                return content;
            } catch (Exception e) {
                // Any failure is logged and turns into a null result, so callers must check for
                // null before slicing.
                Form1.logger(e.StackTrace);
                return null;
            } finally {
                // Release the connection and the client whether the read worked or not.
                if (read != null)
                    read.Close();
                web.Dispose();
            }
        }


        /*----------------------------------------------------
       extract all meta tags ended with .. delet all junks..
       get_meta_tags(string)
      ----------------------------------------------------*/

        protected static String[] get_meta_tags(ArrayList td_original) {
            string beg_tag = "<p class=\"ListTags\">";
            string end_tag = "</p>";
            int start = -1;
            ArrayList metaTag = new ArrayList();
            foreach (string cell in td_original) {
                // Only the first ListTags paragraph in each cell is taken, and cells without one
                // are skipped. The result can therefore hold fewer entries than the input list.
                start = cell.IndexOf(beg_tag);
                if (start == -1)
                    continue;
                int end = cell.IndexOf(end_tag, start);
                metaTag.Add(cell.Substring(start, end - start + end_tag.Length));
            }

            // Null rather than an empty array when no cell carried tags.
            if (metaTag.Count == 0)
                return null;

            String[] tags = new String[metaTag.Count];
            int i = 0;
            foreach (var arr in metaTag) {
                // The first pattern removes each "<" up to but not including ">". The second
                // removes spaces, tabs, newlines, quotes, the leftover ">" and periods. For
                // example, <p class="ListTags"><a>sky</a>, <a>sea</a></p> becomes >>sky>, >sea>>
                // and then sky,sea. The comma survives for negate to split on.
                Regex junk = new Regex("<[^>]*");
                string rep_txt = junk.Replace(arr.ToString(), "");
                junk = new Regex("[ \t\n\">.]");
                rep_txt = junk.Replace(rep_txt, "");
                tags[i] = rep_txt;
                i++;
            }
            return tags;
        }


        /*----------------------------------------------------
        negate the tags that we dont need..
        negate_tags_removed(x,x,x)
      ----------------------------------------------------*/
        public static void negate(ref ArrayList negate_tags, ref ArrayList pics , ref ArrayList met_tag) {
            // Flag set to 1 when the current entry was removed, so both loops stop and the index
            // is stepped back.
            int neg_count = 0;
            // Negation>>>>>>>>>>>>>>>>>>>
            if (negate_tags == null)      
                return;

            // met_tag.Count is read again on every pass because removals shrink the list.
            for (int j = 0; j < met_tag.Count; j++) {
                neg_count = 0;

                string[] mt = met_tag[j].ToString().Split(new char[] { ',' });

                for (int i = 0; i < mt.Length; i++) {
                    foreach (var tag in negate_tags) {
                        // Matching is a case-insensitive substring test, so a negated "car" also
                        // removes a tag "cartoon". Empty entries, such as one left by a trailing
                        // ';' in settings, are ignored.
                        if (tag.ToString().Length > 0 && mt[i].ToLower().IndexOf(tag.ToString().ToLower()) != -1) {
                            // remove from both here...
                            neg_count = 1;
                            // RemoveAt shifts later items down one place, which is why j is
                            // decremented below to re-check the same index. With met_tag
                            // ["sky,sea","car,road"] and negate ["CAR"], j=1 is removed, j becomes
                            // 0 and then 1 again, which equals Count, so the loop ends.
                            met_tag.RemoveAt(j);
                            // The picture list is trimmed only when it is long enough to have this
                            // index.
                            if (j < pics.Count)
                                pics.RemoveAt(j);
                            break;
                        }
                    }

                    // here we break from for 
                    if (neg_count == 1)
                        break;

                }

                if (neg_count == 1)
                    j--;
            }
        }


        /*----------------------------------------------------
        extract download links and tags from detailed description
        get_detail_tags(string)
      ----------------------------------------------------*/
        public static ArrayList get_detail_tags(string ab_original) {
            // Two copies of the page are consumed independently, one per cell kind.
            string td_original = ab_original, tn_original = ab_original;
            string downloadtag = "<td class=\"DetailPic\">";
            string detailtag = "<td class=\"PicDesc\">";
            int start = -1;

            ArrayList td = new ArrayList(), tn = new ArrayList();

            while (true) {
                // Each found cell is cut off the front of the string, so the next IndexOf finds
                // the following cell; 5 is the length of "</td>".
                start = td_original.IndexOf(downloadtag);
                if (start == -1)
                    break;
                int end = td_original.IndexOf("</td>", start);
                td.Add(td_original.Substring(start, end - start + 5));
                td_original = td_original.Substring(end + 5);
            }

            while (true) {
                start = tn_original.IndexOf(detailtag);
                if (start == -1)
                    break;
                int end = tn_original.IndexOf("</td>", start);
                tn.Add(tn_original.Substring(start, end - start + 5));
                tn_original = tn_original.Substring(end + 5);
            }


            string[] links = new string[td.Count];
            // Captures "href" up to the next whitespace. For example, href="/photos/a/1/" ends up
            // as /photos/a/1/ after the two Replace calls.
            Regex re = new Regex("href[^ \t\n]*", RegexOptions.Multiline);
            //get the download link
            int i = 0;
            foreach (var data in td) {
                // A cell with no href yields an empty Match value, so its link becomes "".
                links[i] = re.Match(data.ToString()).Value;
                links[i] = links[i].Replace("href=\"", "");
                links[i] = links[i].Replace("\"", "");
                i++;
            }

            String[] meta_tags = get_meta_tags(tn);


            // The list is reused as the result: element 0 is the links array, element 1 the tag
            // array, which may be null.
            td.Clear();

            // with j as download link
            td.Add(links);
            // with j as detail
            td.Add(meta_tags);

            return td;

        }

        /*----------------------------------------------------
       get text between two tags
       get_text_bw_tags(x,x,x)
     ----------------------------------------------------*/
        public static string get_text_bw_tags(string original, string beg_tag, string end_tag) {
            // Returns "" when either marker is missing. For "a<b>x</b>" with "<b>" and "</b>",
            // start is 1, end is found at 5, and Substring(4, 1) gives "x".
            int start = original.IndexOf(beg_tag);
            if (start == -1)
                return "";
            int end = original.IndexOf(end_tag, start + beg_tag.Length);
            if (end == -1)
                return "";
            return original.Substring(start + beg_tag.Length, end - start - beg_tag.Length);
        }

        /*----------------------------------------------------
       load all xml parameters
       load_xml(Form1)
     ----------------------------------------------------*/

        public static void load_xml(Form1 flickr_form) {
            try {
                // enable is set back to true only at the end of a successful load; after an
                // exception it stays false.
                flickr_form.enable = false;
                XmlDocument doc_xml = new XmlDocument();
                doc_xml.Load("settings.xml");

                XmlNodeList root = doc_xml.GetElementsByTagName("interval");

                if (root.Count == 0)
                    flickr_form.interval = 300000;
                else {
                    try {
                        // Minutes become milliseconds: "5" gives 5*60*1000 = 300000, which matches
                        // the default.
                        flickr_form.interval = Convert.ToInt32(root[0].FirstChild.Value) * 60 * 1000;
                    } catch (Exception) {
                        flickr_form.interval = 300000;
                    }
                }

                //--------------------
                root = doc_xml.GetElementsByTagName("search");

                if (root.Count == 0)
                    flickr_form.search = "wallpaper";
                else {
                    // if both are equal do nothing else change the current page..


                    if (String.Compare(flickr_form.search, root[0].FirstChild.Value) == 0) {
                        if (flickr_form.search.Trim().Length == 0)
                            flickr_form.search = "wallpaper";
                    } else {
                        flickr_form.search = root[0].FirstChild.Value;
                        // A new search term starts again from page 1 with empty queues, so results
                        // from the old term are dropped.
                        flickr_form.page = 1;
                        flickr_form.flickr_queue.Clear();
                        flickr_form.flickr_images.Clear();
                    }
                }


                //--------------------
                root = doc_xml.GetElementsByTagName("save");

                if (root.Count == 0)
                    flickr_form.save = false;
                else {
                    // Only the exact text "1" turns saving on.
                    flickr_form.save = root[0].FirstChild.Value == "1";
                }

                if (flickr_form.save) {
                    root = doc_xml.GetElementsByTagName("directory");

                    // Saving without a directory entry is switched off.
                    if (root.Count == 0) {
                        flickr_form.save_path = "";
                        flickr_form.save = false;
                    } else {
                        flickr_form.save_path = root[0].FirstChild.Value;
                        if (!Directory.Exists(flickr_form.save_path)) {
                            Directory.CreateDirectory(flickr_form.save_path);
                        }
                    }
                }

                //************ Get the Negated Tags //********************
                root = doc_xml.GetElementsByTagName("negateTags");
                // A semicolon-separated list; when the element is absent, the form's existing
                // negate_tags is left as it was.
                if (root.Count != 0)
                    flickr_form.negate_tags = new ArrayList(root[0].FirstChild.Value.Split(new char[] { ';' }));
                //***************************************
                flickr_form.enable = true;
            } catch (Exception e) {
                // Any failure, including a missing settings.xml, falls back to defaults for
                // interval, search and save. Page, queues and negated tags are left as they were.
                flickr_form.interval = 300000;
                flickr_form.search = "wallpaper";
                flickr_form.save = false;
                Form1.logger(e.StackTrace);
            }
        }


    }
}
