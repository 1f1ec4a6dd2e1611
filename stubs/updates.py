#!/usr/bin/env python3
# Stand-in for the update host, through http_proxy: updates.py PORT DIR
# answers each GET with the file of that name in DIR.
import http.server, os, sys


class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        return os.path.basename(path)


os.chdir(sys.argv[2])
http.server.HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
