#!/usr/bin/env python3
"""Azure Data Lake Storage Gen2 stand-in for the discovery tests (Python 3 standard library only).

An HTTP server on this machine that serves one local folder (--root) as one Data Lake file system
(--filesystem) of one account (--account), addressed path-style as
http://127.0.0.1:PORT/ACCOUNT/FILESYSTEM/..., to the Azure SDK calls that
DataLakeFileSystemClientAdapter makes, and nothing else:
  - GET  /ACCOUNT/FILESYSTEM?resource=filesystem&directory=D&recursive=true|false  list paths
  - HEAD /ACCOUNT/FILESYSTEM/PATH                                               path exists / properties
  - GET  /ACCOUNT/FILESYSTEM/PATH  (x-ms-range / Range)                         read a file
Every answer is made from the served folder. Requests must carry a SharedKey Authorization header
for the account; its signature is checked against --key. Anything else gets an error.
"""
import argparse
import base64
import email.utils
import hashlib
import hmac
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, unquote, urlsplit

ARGS = None
MESSAGES = {
    "AuthenticationFailed": "Server failed to authenticate the request.",
    "FilesystemNotFound": "The specified filesystem does not exist.",
    "PathNotFound": "The specified path does not exist.",
    "BlobNotFound": "The specified blob does not exist.",
    "ContainerNotFound": "The specified container does not exist.",
    "InvalidRange": "The range specified is invalid for the current size of the resource.",
    "InvalidResourceName": "The specifed resource name contains invalid characters.",
}


def http_date(timestamp):
    return email.utils.formatdate(timestamp, usegmt=True)


def file_time(timestamp):
    # Windows file time (100 ns ticks since 1601-01-01), as the service gives creationTime.
    return str(int(timestamp * 10_000_000) + 116444736000000000)


def path_headers(stat, is_dir):
    # The properties the service sends for a path, on HEAD and on a read.
    return {
        "Last-Modified": http_date(stat.st_mtime),
        "ETag": '"0x%X"' % stat.st_mtime_ns,
        "x-ms-creation-time": http_date(stat.st_ctime),
        "x-ms-blob-type": "BlockBlob",
        "x-ms-resource-type": "directory" if is_dir else "file",
        "Content-Type": "application/octet-stream",
    }


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, fmt, *args):
        if ARGS.verbose:
            sys.stderr.write("%s %s\n" % (self.command, self.path))

    # --- helpers -------------------------------------------------------------------------------
    def send(self, status, headers=None, body=b"", error_code=None):
        self.send_response(status)
        headers = dict(headers or {})
        if error_code:
            headers["x-ms-error-code"] = error_code
            if self.command != "HEAD" and not body:
                body = json.dumps({"error": {"code": error_code, "message": MESSAGES[error_code]}}).encode()
                headers["Content-Type"] = "application/json"
        headers.setdefault("Content-Length", str(len(body)))
        headers["x-ms-version"] = self.headers.get("x-ms-version", "")
        headers["x-ms-request-id"] = self.headers.get("x-ms-client-request-id", "")
        for name, value in headers.items():
            self.send_header(name, value)
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def signature_ok(self, raw_path, query):
        auth = self.headers.get("Authorization", "")
        if not auth.startswith("SharedKey ") or ":" not in auth:
            return False
        account, signature = auth[len("SharedKey "):].split(":", 1)
        if account != ARGS.account:
            return False
        h = self.headers
        length = h.get("Content-Length", "")
        x_ms = sorted((k.lower(), v.strip()) for k, v in h.items() if k.lower().startswith("x-ms-"))
        params = {}
        for k, v in query:
            params.setdefault(k.lower(), []).append(v)
        resource = "/" + account + (raw_path or "/")
        resource += "".join("\n%s:%s" % (k, ",".join(sorted(params[k]))) for k in sorted(params))
        to_sign = "\n".join([
            self.command, h.get("Content-Encoding", ""), h.get("Content-Language", ""),
            "" if length == "0" else length, h.get("Content-MD5", ""), h.get("Content-Type", ""),
            h.get("Date", ""), h.get("If-Modified-Since", ""), h.get("If-Match", ""),
            h.get("If-None-Match", ""), h.get("If-Unmodified-Since", ""), h.get("Range", ""),
        ]) + "\n" + "".join("%s:%s\n" % kv for kv in x_ms) + resource
        expected = base64.b64encode(hmac.new(base64.b64decode(ARGS.key), to_sign.encode("utf-8"),
                                             hashlib.sha256).digest()).decode()
        return hmac.compare_digest(expected, signature)

    def resolve(self):
        """Checks the caller and splits the URL; gives (local path, relative path, query) or None."""
        parts = urlsplit(self.path)
        query = parse_qsl(parts.query, keep_blank_values=True)
        if not self.signature_ok(parts.path, query):
            self.send(403, error_code="AuthenticationFailed")
            return None
        segments = parts.path.lstrip("/").split("/", 2)
        if segments[0] != ARGS.account:
            self.send(403, error_code="AuthenticationFailed")
            return None
        if len(segments) < 2 or segments[1] != ARGS.filesystem:
            self.send(404, error_code="FilesystemNotFound" if dict(query).get("resource") else "ContainerNotFound")
            return None
        relative = unquote(segments[2]) if len(segments) > 2 else ""
        local = os.path.realpath(os.path.join(ARGS.root, relative))
        if local != ARGS.root and not local.startswith(ARGS.root + os.sep):
            self.send(400, error_code="InvalidResourceName")
            return None
        return local, relative.strip("/"), dict(query)

    # --- operations ----------------------------------------------------------------------------
    def do_HEAD(self):
        resolved = self.resolve()
        if resolved is None:
            return
        local, _, _ = resolved
        if not os.path.exists(local):
            self.send(404, error_code="BlobNotFound")
            return
        stat = os.stat(local)
        is_dir = os.path.isdir(local)
        headers = path_headers(stat, is_dir)
        headers["Content-Length"] = "0" if is_dir else str(stat.st_size)
        if is_dir:
            headers["x-ms-meta-hdi_isfolder"] = "true"
        self.send(200, headers)

    def do_GET(self):
        resolved = self.resolve()
        if resolved is None:
            return
        local, relative, query = resolved
        if query.get("resource") == "filesystem" and relative == "":
            self.list_paths(query)
        elif os.path.isfile(local):
            self.read_file(local)
        else:
            self.send(404, error_code="BlobNotFound")

    def list_paths(self, query):
        directory = query.get("directory", "").strip("/")
        start = os.path.realpath(os.path.join(ARGS.root, directory))
        if not os.path.isdir(start) or not (start == ARGS.root or start.startswith(ARGS.root + os.sep)):
            self.send(404, error_code="PathNotFound")
            return
        recursive = query.get("recursive", "false").lower() == "true"
        paths = []
        for current, dirs, files in os.walk(start):
            dirs.sort()
            for name in sorted(dirs) + sorted(files):
                full = os.path.join(current, name)
                stat = os.stat(full)
                is_dir = os.path.isdir(full)
                entry = {
                    "name": os.path.relpath(full, ARGS.root).replace(os.sep, "/"),
                    "lastModified": http_date(stat.st_mtime),
                    "creationTime": file_time(stat.st_ctime),
                    "etag": "0x%X" % stat.st_mtime_ns,
                    "contentLength": "0" if is_dir else str(stat.st_size),
                }
                if is_dir:
                    entry["isDirectory"] = "true"
                paths.append(entry)
            if not recursive:
                break
        paths.sort(key=lambda p: p["name"])
        body = json.dumps({"paths": paths}).encode()
        self.send(200, {"Content-Type": "application/json;charset=utf-8"}, body)

    def read_file(self, local):
        stat = os.stat(local)
        size = stat.st_size
        headers = path_headers(stat, False)
        headers["Accept-Ranges"] = "bytes"
        wanted = self.headers.get("x-ms-range") or self.headers.get("Range")
        with open(local, "rb") as f:
            if not wanted:
                self.send(200, headers, f.read())
                return
            first, _, last = wanted.split("=", 1)[1].partition("-")
            first = int(first)
            last = min(int(last) if last else size - 1, size - 1)
            if first >= size:
                headers["Content-Range"] = "bytes */%d" % size
                self.send(416, headers, error_code="InvalidRange")
                return
            f.seek(first)
            data = f.read(last - first + 1)
        headers["Content-Range"] = "bytes %d-%d/%d" % (first, last, size)
        self.send(206, headers, data)


def main():
    global ARGS
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--root", required=True)
    parser.add_argument("--account", required=True)
    parser.add_argument("--key", required=True, help="the account key, base64")
    parser.add_argument("--filesystem", required=True)
    parser.add_argument("--verbose", action="store_true", help="log each request to stderr")
    ARGS = parser.parse_args()
    ARGS.root = os.path.realpath(ARGS.root)
    ThreadingHTTPServer(("127.0.0.1", ARGS.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
