#!/usr/bin/env python3
"""Stand-in for the release server that the update check (Services/UpdateCheckService.cs) asks
for the latest release, which cannot be reached here. Serves one latest-release document at
http://127.0.0.1:PORT/releases/latest, with the version given on the command line:

    python3 stubs/release_server.py 1.1.0 [--port 8790] [--notes "- Fixed this"]

AppSettings.ReleasesUrl points at the default port."""
import argparse
import datetime
import json
from http.server import BaseHTTPRequestHandler, HTTPServer

args = argparse.ArgumentParser()
args.add_argument("version")
args.add_argument("--port", type=int, default=8790)
args.add_argument("--notes", default="- Stand-in release notes for this version.")
args = args.parse_args()

release = json.dumps({
    "tag_name": "v" + args.version,
    "html_url": f"http://127.0.0.1:{args.port}/releases/v{args.version}",
    "body": args.notes,
    "published_at": datetime.datetime.now(datetime.timezone.utc).strftime("%Y-%m-%dT%H:%M:%SZ"),
}).encode()


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        found = self.path == "/releases/latest"
        body = release if found else b"{}"
        self.send_response(200 if found else 404)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", args.port), Handler).serve_forever()
