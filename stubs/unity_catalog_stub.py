#!/usr/bin/env python3
"""A small stand-in for the Databricks Unity Catalog REST API (2.1), serving only the calls
UnityCatalogService makes: GET catalogs/{catalog}, GET schemas/{catalog}.{schema} and
GET tables?catalog_name=..&schema_name=..&include_browse=true, for the catalogs, schemas and
tables read from a JSON data file at start, to callers with the right bearer token.

Data file:
  {"catalogs": [{"name": "main", "comment": "...", "schemas": [{"name": "sales", "comment": "...",
    "tables": [{"name": "orders", "comment": "...", "columns": [
      {"name": "id", "type_text": "int", "nullable": false, "comment": "...", "primary_key": true,
       "position": 0}]}]}]}]}
  A column's type_name is derived from type_text (e.g. "decimal(10,2)" -> "DECIMAL"); position
  defaults to the column's index in the list, nullable to true.

Usage: python3 unity_catalog_stub.py --port 8090 --data uc.json --token TOKEN
"""
import argparse
import json
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit

PREFIX = "/api/2.1/unity-catalog/"
# type_text names whose type_name differs from the upper-cased name (Unity Catalog's ColumnTypeName)
TYPE_NAMES = {"bigint": "LONG", "smallint": "SHORT", "tinyint": "BYTE", "integer": "INT", "dec": "DECIMAL", "numeric": "DECIMAL"}


def type_name(type_text):
    base = type_text.strip().lower()
    for stop in "(<":
        base = base.split(stop)[0]
    return TYPE_NAMES.get(base.strip(), base.strip().upper())


class Catalog:
    def __init__(self, data):
        self.catalogs = {c["name"]: c for c in data.get("catalogs", [])}

    def catalog(self, name):
        return self.catalogs.get(name)

    def schema(self, catalog_name, schema_name):
        catalog = self.catalog(catalog_name)
        if catalog is None:
            return None
        return next((s for s in catalog.get("schemas", []) if s["name"] == schema_name), None)


def catalog_info(catalog):
    return {k: v for k, v in {"name": catalog["name"], "full_name": catalog["name"],
                              "comment": catalog.get("comment")}.items() if v is not None}


def schema_info(catalog_name, schema):
    return {k: v for k, v in {"name": schema["name"], "catalog_name": catalog_name,
                              "full_name": f"{catalog_name}.{schema['name']}",
                              "comment": schema.get("comment")}.items() if v is not None}


def column_info(index, column):
    info = {"name": column["name"], "type_text": column["type_text"], "type_name": type_name(column["type_text"]),
            "position": column.get("position", index), "nullable": column.get("nullable", True)}
    if column.get("comment") is not None:
        info["comment"] = column["comment"]
    if column.get("primary_key"):
        info["primary_key"] = True
    return info


def table_info(catalog_name, schema_name, table):
    info = {"name": table["name"], "catalog_name": catalog_name, "schema_name": schema_name,
            "full_name": f"{catalog_name}.{schema_name}.{table['name']}",
            "table_type": table.get("table_type", "MANAGED"),
            "columns": [column_info(i, c) for i, c in enumerate(table.get("columns", []))]}
    if table.get("comment") is not None:
        info["comment"] = table["comment"]
    return info


def make_handler(store, token):
    class Handler(BaseHTTPRequestHandler):
        def reply(self, status, body):
            data = json.dumps(body).encode()
            self.send_response(status)
            self.send_header("Content-Type", "application/json")
            self.send_header("Content-Length", str(len(data)))
            self.end_headers()
            self.wfile.write(data)

        def error(self, status, code, message):
            self.reply(status, {"error_code": code, "message": message})

        def do_GET(self):
            if self.headers.get("Authorization") != f"Bearer {token}":
                return self.error(401, "UNAUTHENTICATED", "Invalid access token.")
            url = urlsplit(self.path)
            if not url.path.startswith(PREFIX):
                return self.error(404, "ENDPOINT_NOT_FOUND", f"No API found for 'GET {url.path}'")
            kind, _, name = url.path[len(PREFIX):].partition("/")
            name = unquote(name)
            if kind == "catalogs" and name and "/" not in name:
                catalog = store.catalog(name)
                if catalog is None:
                    return self.error(404, "CATALOG_DOES_NOT_EXIST", f"Catalog '{name}' does not exist.")
                return self.reply(200, catalog_info(catalog))
            if kind == "schemas" and name.count(".") == 1:
                catalog_name, schema_name = name.split(".")
                schema = store.schema(catalog_name, schema_name)
                if schema is None:
                    return self.error(404, "SCHEMA_DOES_NOT_EXIST", f"Schema '{name}' does not exist.")
                return self.reply(200, schema_info(catalog_name, schema))
            if kind == "tables" and not name:
                query = parse_qs(url.query)
                catalog_name = query.get("catalog_name", [""])[0]
                schema_name = query.get("schema_name", [""])[0]
                if not catalog_name or not schema_name:
                    return self.error(400, "INVALID_PARAMETER_VALUE", "catalog_name and schema_name are required.")
                schema = store.schema(catalog_name, schema_name)
                if schema is None:
                    return self.error(404, "SCHEMA_DOES_NOT_EXIST", f"Schema '{catalog_name}.{schema_name}' does not exist.")
                tables = [table_info(catalog_name, schema_name, t) for t in schema.get("tables", [])]
                # Like the real API, an empty list is left out: a schema without tables gives {}.
                return self.reply(200, {"tables": tables} if tables else {})
            return self.error(404, "ENDPOINT_NOT_FOUND", f"No API found for 'GET {url.path}'")

        def log_message(self, fmt, *args):
            pass

    return Handler


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8090)
    parser.add_argument("--data", required=True, help="JSON file with catalogs, schemas and tables")
    parser.add_argument("--token", required=True, help="the personal access token callers must send")
    args = parser.parse_args()
    with open(args.data, encoding="utf-8") as f:
        store = Catalog(json.load(f))
    server = ThreadingHTTPServer(("127.0.0.1", args.port), make_handler(store, args.token))
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
