#!/usr/bin/env python3
"""A small stand-in for the garvoTor API, serving only the two calls GarvotorApiClient makes:
POST /auth/oauth/token (client-credentials sign-in, JSON body, audience = the API base URL) and
POST /api/workspace/datamarketplace/datacontracts?api-version=2.0 (multipart upload of a
discovery file with a bearer token). Tokens are issued only for the --client-id/--client-secret
it was started with and expire after --token-lifetime seconds. Each upload is stored as a new
version of its product in --store DIR as DIR/<ProductName>/<version>.yaml (with <version>.json
holding its description and time); with CheckExisting=true a file equal to the product's latest
version is answered 304, where "equal" leaves out the top-level id: and timestamp: lines that a
discovery file gets anew on every run. Upload errors use the ApiErrorResponseModel JSON shape.

Usage: python3 garvotor_api_stub.py [--port 5080] --client-id ID --client-secret SECRET --store DIR
"""
import argparse
import json
import re
import secrets
import threading
import time
import uuid
from datetime import datetime, timezone
from email.parser import BytesParser
from email.policy import HTTP
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from pathlib import Path
from urllib.parse import parse_qs, urlsplit

TOKEN_PATH = "/auth/oauth/token"
UPLOAD_PATH = "/api/workspace/datamarketplace/datacontracts"
SAFE_NAME = re.compile(r"^[A-Za-z0-9][A-Za-z0-9 ._-]*$")


def contract_content(yaml_bytes):
    # A discovery file without its per-run top-level "id:" and "timestamp:" lines
    return [line for line in yaml_bytes.decode("utf-8", "replace").splitlines()
            if not line.startswith(("id:", "timestamp:"))]


def version_key(version):
    # "2" < "10", "1.2" < "1.10"; non-numeric parts compare as text after numbers
    return [(0, int(p), "") if p.isdigit() else (1, 0, p) for p in version.split(".")]


class Store:
    def __init__(self, root):
        self.root = Path(root)
        self.lock = threading.Lock()

    def versions(self, product):
        folder = self.root / product
        return sorted((f.stem for f in folder.glob("*.yaml")), key=version_key) if folder.is_dir() else []

    def save(self, product, version, description, file_name, content, check_existing):
        """Returns (status, body): 201 with the stored version, 304 or 409."""
        with self.lock:
            versions = self.versions(product)
            folder = self.root / product
            if check_existing and versions and contract_content((folder / f"{versions[-1]}.yaml").read_bytes()) == contract_content(content):
                return 304, None
            if not version:
                version = str(max((int(v) for v in versions if v.isdigit()), default=0) + 1)
            if version in versions:
                return 409, f"Version {version} of {product} already exists."
            folder.mkdir(parents=True, exist_ok=True)
            (folder / f"{version}.yaml").write_bytes(content)
            meta = {"productName": product, "version": version, "description": description, "fileName": file_name,
                    "uploadedAt": datetime.now(timezone.utc).isoformat()}
            (folder / f"{version}.json").write_text(json.dumps(meta, indent=2), encoding="utf-8")
            return 201, meta


def api_error(status, message, exception):
    return {"messages": [message], "source": "garvoTor API stand-in", "exception": exception,
            "errorId": str(uuid.uuid4()), "supportMessage": "See the stand-in's store folder and its arguments.",
            "statusCode": status}


def make_handler(args, store, tokens):
    audience = args.audience or f"http://127.0.0.1:{args.port}/api"

    class Handler(BaseHTTPRequestHandler):
        protocol_version = "HTTP/1.1"

        def reply(self, status, body=None):
            data = json.dumps(body).encode() if body is not None else b""
            self.send_response(status)
            if body is not None:
                self.send_header("Content-Type", "application/json")
            self.send_header("Content-Length", str(len(data)))
            self.end_headers()
            self.wfile.write(data)

        def body(self):
            return self.rfile.read(int(self.headers.get("Content-Length") or 0))

        def do_POST(self):
            url = urlsplit(self.path)
            if url.path == TOKEN_PATH:
                return self.token()
            if url.path == UPLOAD_PATH:
                return self.upload(parse_qs(url.query))
            self.body()
            self.reply(404, api_error(404, f"No endpoint POST {url.path}", "NotFound"))

        def token(self):
            try:
                request = json.loads(self.body() or b"{}")
            except ValueError:
                return self.reply(400, {"error": "invalid_request", "error_description": "The body is not JSON."})
            if request.get("grant_type") != "client_credentials":
                return self.reply(400, {"error": "unsupported_grant_type", "error_description": "Only client_credentials is supported."})
            if request.get("client_id") != args.client_id or request.get("client_secret") != args.client_secret:
                return self.reply(401, {"error": "access_denied", "error_description": "Unauthorized"})
            if request.get("audience") != audience:
                return self.reply(403, {"error": "access_denied", "error_description": f"Service not found: {request.get('audience')}"})
            token = secrets.token_urlsafe(32)
            with store.lock:
                tokens[token] = time.time() + args.token_lifetime
            self.reply(200, {"access_token": token, "token_type": "Bearer", "expires_in": args.token_lifetime})

        def upload(self, query):
            body = self.body()
            auth = self.headers.get("Authorization", "")
            token = auth[len("Bearer "):] if auth.startswith("Bearer ") else None
            with store.lock:
                expiry = tokens.get(token)
            if expiry is None or expiry <= time.time():
                return self.reply(401, api_error(401, "The bearer token is missing, unknown or expired.", "Unauthorized"))
            if query.get("api-version") != ["2.0"]:
                return self.reply(400, api_error(400, "api-version=2.0 is required.", "UnsupportedApiVersion"))
            content_type = self.headers.get("Content-Type", "")
            if not content_type.startswith("multipart/form-data"):
                return self.reply(400, api_error(400, "Expected multipart/form-data.", "BadRequest"))
            message = BytesParser(policy=HTTP).parsebytes(f"Content-Type: {content_type}\r\n\r\n".encode() + body)
            fields, files = {}, {}
            for part in message.iter_parts():
                name = part.get_param("name", header="content-disposition")
                if part.get_filename() is not None:
                    files[name] = (part.get_filename(), part.get_payload(decode=True))
                else:
                    fields[name] = part.get_payload(decode=True).decode("utf-8")
            product = fields.get("ProductName", "")
            if not SAFE_NAME.match(product):
                return self.reply(400, api_error(400, f"ProductName '{product}' is missing or not a valid name.", "ValidationException"))
            version = fields.get("Version", "").strip()
            if version and not SAFE_NAME.match(version):
                return self.reply(400, api_error(400, f"Version '{version}' is not valid.", "ValidationException"))
            if "File" not in files:
                return self.reply(400, api_error(400, "The form has no File.", "ValidationException"))
            file_name, content = files["File"]
            check_existing = fields.get("CheckExisting", "false").lower() == "true"
            status, result = store.save(product, version, fields.get("Description", ""), file_name, content, check_existing)
            if status == 409:
                return self.reply(409, api_error(409, result, "Conflict"))
            self.reply(status, result)

        def log_message(self, fmt, *log_args):
            pass

    return Handler


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=5080)
    parser.add_argument("--client-id", required=True)
    parser.add_argument("--client-secret", required=True)
    parser.add_argument("--store", required=True, help="folder that receives DIR/<ProductName>/<version>.yaml")
    parser.add_argument("--token-lifetime", type=int, default=3600, help="expires_in of issued tokens, in seconds")
    parser.add_argument("--audience", help="expected audience (default: http://127.0.0.1:PORT/api)")
    args = parser.parse_args()
    store = Store(args.store)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), make_handler(args, store, {}))
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
