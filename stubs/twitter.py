#!/usr/bin/env python3
# Stand-in for Twitter's API (a sign-in service): twitter.py PORT KEY SECRET
# OAuth 1.0a's PIN flow, signatures checked; prints each posted status.
import base64, hashlib, hmac, http.server, re, secrets, sys
from urllib.parse import parse_qsl, quote, unquote

port, key, secret = sys.argv[1:]
issued, pins = {None: ""}, {}  # token: its secret; request token: its PIN


def enc(text):
    return quote(text, safe="")


class Handler(http.server.BaseHTTPRequestHandler):
    def answer(self, code, body):
        self.send_response(code)
        self.end_headers()
        self.wfile.write(body.encode())

    def do_GET(self):  # the authorize page
        pin = pins.get(self.path.partition("oauth_token=")[2])
        self.answer(200 if pin else 401, "PIN: %s" % pin)

    def do_POST(self):
        p = dict(parse_qsl(self.rfile.read(int(self.headers["Content-Length"])).decode()))
        p.update((k, unquote(v)) for k, v in re.findall(r'(\w+)="(.*?)"', self.headers["Authorization"]))
        token, signature, path = p.get("oauth_token"), p.pop("oauth_signature"), self.path
        base = "&".join(map(enc, ("POST", "http://" + self.headers["Host"] + path,
                                  "&".join("%s=%s" % kv for kv in sorted((enc(k), enc(v)) for k, v in p.items())))))
        mac = hmac.new((enc(secret) + "&" + enc(issued.get(token, ""))).encode(), base.encode(), hashlib.sha1)
        if token not in issued or p["oauth_consumer_key"] != key or signature != base64.b64encode(mac.digest()).decode():
            path = None
        if path == "/oauth/request_token" or path == "/oauth/access_token" and pins.get(token) == p.get("oauth_verifier"):
            new = secrets.token_hex(8)
            issued[new] = secrets.token_hex(8)
            if token is None:
                pins[new] = "%07d" % secrets.randbelow(10 ** 7)
            self.answer(200, "oauth_token=%s&oauth_token_secret=%s" % (new, issued[new]))
        elif path == "/1.1/statuses/update.json" and token and token not in pins:
            print(p["status"], flush=True)
            self.answer(200, p["status"])
        else:
            self.answer(401, "refused")


http.server.HTTPServer(("127.0.0.1", int(port)), Handler).serve_forever()
