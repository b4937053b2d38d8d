#!/usr/bin/env python3
"""Stand-in for the update server that HKServiceUpdater asks (outside this code base).

Serves the newest *.zip of a folder:
  GET CheckVersion/GetMonitoring/?updateTime=<time>  200 when the newest zip is newer than <time>
                                                     (the body is the zip's time), 404 when not
  GET Monitoring/                                    the newest zip itself
<time> is a DateTime as the updater formats it in its culture (unencoded); the usual .NET
short forms are read. Times are the machine's local time, as the updater sends them.

usage: update_server.py [--port 8091] [--dir FOLDER]
"""
import argparse
import glob
import os
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

FORMATS = [
    "%m/%d/%Y %H:%M:%S",      # invariant culture
    "%Y-%m-%d %H:%M:%S",      # sv-SE
    "%m/%d/%Y %I:%M:%S %p",   # en-US
    "%d/%m/%Y %H:%M:%S",      # en-GB, fr-FR
    "%d.%m.%Y %H:%M:%S",      # de-DE, nb-NO
    "%Y-%m-%dT%H:%M:%S",
]


def parse_time(text):
    text = " ".join(text.split())
    for fmt in FORMATS:
        try:
            return datetime.strptime(text, fmt)
        except ValueError:
            pass
    return None


class Handler(BaseHTTPRequestHandler):
    folder = "."

    def newest(self):
        zips = glob.glob(os.path.join(self.folder, "*.zip"))
        return max(zips, key=os.path.getmtime) if zips else None

    def answer(self, status, body, ctype="text/plain; charset=utf-8"):
        if isinstance(body, str):
            body = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlsplit(self.path)
        path = url.path.strip("/").lower()
        newest = self.newest()
        if path == "checkversion/getmonitoring":
            values = parse_qs(url.query, keep_blank_values=True).get("updateTime", [""])
            since = parse_time(values[0])
            if since is None:
                return self.answer(400, "updateTime could not be read: " + values[0])
            if newest is None:
                return self.answer(404, "")
            stamp = datetime.fromtimestamp(int(os.path.getmtime(newest)))
            return self.answer(200 if stamp > since else 404, stamp.strftime("%Y-%m-%d %H:%M:%S"))
        if path == "monitoring":
            if newest is None:
                return self.answer(404, "")
            with open(newest, "rb") as f:
                return self.answer(200, f.read(), "application/zip")
        return self.answer(404, "")


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8091)
    parser.add_argument("--dir", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "packages"))
    args = parser.parse_args()
    Handler.folder = args.dir
    os.makedirs(args.dir, exist_ok=True)
    print("update server on 127.0.0.1:%d serving %s" % (args.port, args.dir), flush=True)
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
