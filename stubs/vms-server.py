#!/usr/bin/env python3
"""Stand-in for the VMS server's update service, on 127.0.0.1.

The updater sends GET requests with a Message-Type header (and Result, Progress, Message-Text).
Message 7 (GET_UPDATER_URL) is answered with a Url header pointing at --updater, message 1
(GET_INSTALL_URL) with one pointing at --installer, message 3 (DOWNLOAD_COMPLETE) with
Action: ACTION_INSTALL; --cancel N answers message type N with Action: ACTION_CANCEL instead.
Files come with Content-Disposition: inline; filename="...", Original-Filename, MD5 (lower-case
hex, or --md5's value) and Content-Length, and honour Range: bytes=N-. With --break the first
transfer of each file stops half way. Every message is appended to --record as
"type<TAB>Result<TAB>Progress<TAB>Message-Text" (empty where the header is absent), every file
transfer as "file<TAB>name<TAB>offset". --port 0 takes a free port; the port is printed first.
"""
import argparse
import hashlib
import http.server
import os
import sys
import threading

parser = argparse.ArgumentParser()
parser.add_argument("--port", type=int, default=8080)
parser.add_argument("--updater", required=True)
parser.add_argument("--installer", required=True)
parser.add_argument("--record", required=True)
parser.add_argument("--cancel", type=int)
parser.add_argument("--break", dest="break_first", action="store_true")
parser.add_argument("--md5")
options = parser.parse_args()

lock = threading.Lock()
broken = set()
files = {"/files/updater": options.updater, "/files/installer": options.installer}


def record(*fields):
    with lock, open(options.record, "a", encoding="utf-8") as f:
        f.write("\t".join(fields) + "\n")


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path in files:
            self.send_file(files[self.path])
            return
        kind = int(self.headers.get("Message-Type", "0"))
        record(str(kind), *(self.headers.get(h, "") for h in ("Result", "Progress", "Message-Text")))
        self.send_response(200)
        if kind == options.cancel:
            self.send_header("Action", "ACTION_CANCEL")
        elif kind == 7:
            self.send_header("Url", "/files/updater")
        elif kind == 1:
            self.send_header("Url", "/files/installer")
        elif kind == 3:
            self.send_header("Action", "ACTION_INSTALL")
        self.send_header("Content-Length", "0")
        self.end_headers()

    def send_file(self, path):
        with open(path, "rb") as f:
            data = f.read()
        name = os.path.basename(path)
        offset = 0
        if self.headers.get("Range", "").startswith("bytes="):
            offset = int(self.headers["Range"][6:].split("-")[0])
        record("file", name, str(offset))
        self.send_response(206 if offset else 200)
        self.send_header("Content-Disposition", f'inline; filename="{name}"')
        self.send_header("Original-Filename", name)
        self.send_header("MD5", options.md5 or hashlib.md5(data).hexdigest())
        self.send_header("Content-Length", str(len(data) - offset))
        if offset:
            self.send_header("Content-Range", f"bytes {offset}-{len(data) - 1}/{len(data)}")
        self.end_headers()
        body = data[offset:]
        with lock:
            cut = options.break_first and path not in broken
            broken.add(path)
        self.wfile.write(body[: len(body) // 2] if cut else body)
        if cut:
            self.wfile.flush()
            self.close_connection = True

    def log_message(self, format, *args):
        pass


server = http.server.ThreadingHTTPServer(("127.0.0.1", options.port), Handler)
print(server.server_address[1], flush=True)
server.serve_forever()
