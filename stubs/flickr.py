#!/usr/bin/env python3
# Stand-in for Flickr: an HTTP proxy on 127.0.0.1 that answers whatever host is asked, from the small
# list of photos below. It serves the tag search in pages, each photo's page and the pictures in
# photos/, in the markup that src/Utility.cs reads, and 404 for anything else.
# Usage: python3 stubs/flickr.py PORT
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PICTURES = os.path.join(os.path.dirname(os.path.abspath(__file__)), "photos")
PAGE_SIZE = 2
# id, owner, tags; the picture is photos/ID.png
PHOTOS = [
    ("101", "ann", ["wallpaper", "sea", "blue"]),
    ("102", "bob", ["wallpaper", "cat", "sofa"]),
    ("103", "cyd", ["wallpaper", "sunset", "sea"]),
    ("104", "ann", ["wallpaper", "snow", "mountain"]),
    ("105", "bob", ["grass", "cat"]),
]


class Flickr(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        parts = url.path.strip("/").split("/")
        if url.path == "/search/":
            query = parse_qs(url.query)
            tag = query.get("q", [""])[0].lower()
            page = int(query.get("page", ["1"])[0])
            found = [p for p in PHOTOS if tag in p[2]][(page - 1) * PAGE_SIZE:page * PAGE_SIZE]
            rows = "".join('<tr><td class="DetailPic"><a href="http://www.flickr.com/photos/%s/%s/" title="%s">%s</a></td>\n'
                           '<td class="PicDesc"><p class="ListTags">%s</p></td></tr>\n'
                           % (owner, id, id, id, ", ".join(tags)) for id, owner, tags in found)
            return self.answer("text/html", ("<html><body><table>\n%s</table></body></html>" % rows).encode())
        for id, owner, tags in PHOTOS:
            if parts == ["photos", owner, id]:
                return self.answer("text/html", ('<html><body><img src="http://farm1.static.flickr.com/%s.png" alt="%s">'
                                                 '</body></html>' % (id, id)).encode())
            if parts == [id + ".png"]:
                with open(os.path.join(PICTURES, id + ".png"), "rb") as picture:
                    return self.answer("image/png", picture.read())
        self.send_error(404)

    def answer(self, kind, body):
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Flickr).serve_forever()
