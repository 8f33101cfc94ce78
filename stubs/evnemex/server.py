#!/usr/bin/env python3
"""Stand-in for the Evnemex HR-data-sync API server, for running TelraVex on a machine without it.

Written from the calls the ZalteLio SDK makes, not from the real server: it checks the api key (HTTP basic auth,
user 'api-key'), answers the internet check and the connection test, serves the two XSDs kept beside it, and stores
each uploaded feed under received/. Usage: server.py [--port 18080] [--api-key KEY]"""
import argparse
import base64
import email.parser
import email.policy
import json
import os
import time
import xml.etree.ElementTree as ElementTree
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
API = "/admin/api/v2/"
FEEDS = {"employee": "employees", "position": "positions"}  # upload resource: root element of its file


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, status, body=b"", content_type="application/json"):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def answer(self, status, **fields):
        self.reply(status, json.dumps(fields).encode())

    def authorized(self):
        credentials = base64.b64encode(f"api-key:{self.server.api_key}".encode()).decode()
        if self.headers.get("Authorization") == f"Basic {credentials}":
            return True
        self.answer(401, success=False, error="The api key is not valid for this subdomain.")
        return False

    def do_GET(self):
        if self.path == "/generate_204":
            return self.reply(204)
        if not self.authorized():
            return
        if self.path == API + "test":
            return self.answer(200, success=True, message="The api key is valid.")
        if self.path in (API + "hrdatasync/employees.xsd", API + "hrdatasync/positions.xsd"):
            with open(os.path.join(HERE, os.path.basename(self.path)), "rb") as schema:
                return self.reply(200, schema.read(), "application/xml")
        self.answer(404, success=False, error=f"No resource {self.path}.")

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if not self.authorized():
            return
        feed = self.path[len(API + "hrdatasync/"):] if self.path.startswith(API + "hrdatasync/") else None
        if feed not in FEEDS:
            return self.answer(404, success=False, error=f"No resource {self.path}.")
        form = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(
            f"Content-Type: {self.headers.get('Content-Type', '')}\r\n\r\n".encode() + body)
        files = [part.get_payload(decode=True) for part in form.iter_parts()
                 if part.get_param("name", header="content-disposition") == "file"] if form.is_multipart() else []
        if not files:
            return self.answer(400, success=False, error="The request has no 'file' field.")
        try:
            root = ElementTree.fromstring(files[0])
        except ElementTree.ParseError as error:
            return self.answer(400, success=False, error=f"The file is not XML: {error}.")
        if root.tag != FEEDS[feed]:
            return self.answer(400, success=False, error=f"The root element is '{root.tag}', not '{FEEDS[feed]}'.")
        os.makedirs(os.path.join(HERE, "received"), exist_ok=True)
        with open(os.path.join(HERE, "received", f"{time.time_ns()}-{FEEDS[feed]}.xml"), "wb") as received:
            received.write(files[0])
        self.answer(200, success=True, message=f"{len(root)} {FEEDS[feed]} records received.")


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description="Evnemex API stand-in")
    parser.add_argument("--port", type=int, default=18080)
    parser.add_argument("--api-key", default="sample-api-key")
    arguments = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", arguments.port), Handler)
    server.api_key = arguments.api_key
    server.serve_forever()
