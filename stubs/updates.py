#!/usr/bin/env python3
# Stand-in for the update host, through http_proxy: updates.py PORT DIR
# answers a GET inside CONNECT (TLS, updates.pem beside it) with that file in DIR.
import http.server, os, ssl, sys


class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        return os.path.basename(path) if isinstance(self.request, ssl.SSLSocket) else ""

    def do_CONNECT(self):
        self.send_response(200)
        self.end_headers()
        self.request = context.wrap_socket(self.request, server_side=True)
        self.setup()
        self.handle()


context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(sys.path[0] + "/updates.pem")
os.chdir(sys.argv[2])
http.server.HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
