#!/usr/bin/env python3
"""Stand-in for the game's web API (not the real server): answers GET and POST alike with the file
at the request's path under a reply folder, and prints each POST's form, a file field by its size.

    python3 stubs/web_api.py [folder] [port]      # defaults: host/sample-api 8765, on 127.0.0.1
"""
import email
import functools
import http.server
import sys
import urllib.parse


class Handler(http.server.SimpleHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        kind = self.headers.get("Content-Type", "")
        if kind.startswith("multipart/"):
            message = email.message_from_bytes(b"Content-Type: " + kind.encode() + b"\r\n\r\n" + body)
            fields = []
            for part in message.get_payload():
                data = part.get_payload(decode=True) or b""
                shown = "<%d bytes>" % len(data) if part.get_filename() else data.decode("utf-8", "replace")
                fields.append((part.get_param("name", header="content-disposition"), shown))
        else:
            fields = urllib.parse.parse_qsl(body.decode("utf-8", "replace"), keep_blank_values=True)
        print("[post] %s %s" % (self.path, " ".join("%s=%s" % f for f in fields)), flush=True)
        self.do_GET()


folder = sys.argv[1] if len(sys.argv) > 1 else "host/sample-api"
port = int(sys.argv[2]) if len(sys.argv) > 2 else 8765
http.server.ThreadingHTTPServer(("127.0.0.1", port), functools.partial(Handler, directory=folder)).serve_forever()
