#!/usr/bin/env python3
# Stands in for the provider's web provisioning service (the HTTPS host behind Provider.Url that
# RemoteAccess.UserAccess asks for the SIP account). It serves only the path the program calls:
#   GET /mobile_request/get.aspx?u=<login>&p=<password>&gs
# A known login with its password gets <Root><BaseSettings><settings .../></BaseSettings></Root>,
# anything else <Root><Errors><error reason="..."/></Errors></Root>. Accounts come from a
# ';'-separated file whose first line names the columns (see accounts.txt beside this script).
#
# Usage: provisioning.py PORT [ACCOUNTS_FILE] [CERT_DIR]
# (defaults: accounts.txt beside this script, <temp dir>/provisioning-cert)
# It listens on 127.0.0.1:PORT over HTTPS. The certificate (CN and SAN localhost) is signed by a
# test CA; both are made with openssl in CERT_DIR when server.crt is not there yet, and the new
# ca.crt is then trusted for Mono with `cert-sync --user`. Once listening it prints one line
# starting with "listening". Web_url (the provider's url in config.xml) is then localhost:PORT.
import csv
import http.server
import os
import shutil
import ssl
import subprocess
import sys
import tempfile
import urllib.parse
import uuid
import xml.etree.ElementTree as ET

HERE = os.path.dirname(os.path.abspath(__file__))
SETTINGS = ("user_name", "proxy_address", "proxy_port", "user_id", "reg_login", "reg_password")


def load_accounts(path):
    with open(path, encoding="utf-8", newline="") as f:
        lines = [line for line in f if line.strip() and not line.startswith("#")]
    return {row["login"]: row for row in csv.DictReader(lines, delimiter=";")}


def make_certificate(folder):
    os.makedirs(folder, exist_ok=True)
    ca_crt, ca_key = os.path.join(folder, "ca.crt"), os.path.join(folder, "ca.key")
    crt, key, csr = (os.path.join(folder, n) for n in ("server.crt", "server.key", "server.csr"))
    ext = os.path.join(folder, "server.ext")
    with open(ext, "w") as f:
        f.write("subjectAltName=DNS:localhost,IP:127.0.0.1\n")
    run = lambda *args: subprocess.run(("openssl",) + args, check=True, capture_output=True)
    run("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "30", "-subj", "/CN=Telephone provisioning test CA " + uuid.uuid4().hex,
        "-keyout", ca_key, "-out", ca_crt)
    run("req", "-newkey", "rsa:2048", "-nodes", "-subj", "/CN=localhost", "-keyout", key, "-out", csr)
    run("x509", "-req", "-days", "30", "-in", csr, "-CA", ca_crt, "-CAkey", ca_key, "-CAcreateserial",
        "-extfile", ext, "-out", crt)
    if shutil.which("cert-sync"):
        subprocess.run(["cert-sync", "--user", ca_crt], check=True, capture_output=True)
    else:
        print("cert-sync not found: trust " + ca_crt + " by hand", file=sys.stderr)


class Handler(http.server.BaseHTTPRequestHandler):
    accounts = {}

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        if url.path != "/mobile_request/get.aspx":
            self.send_error(404)
            return
        query = urllib.parse.parse_qs(url.query, keep_blank_values=True)
        login = query.get("u", [""])[0]
        password = query.get("p", [""])[0]
        account = self.accounts.get(login)
        root = ET.Element("Root")
        if account is not None and account["password"] == password:
            ET.SubElement(ET.SubElement(root, "BaseSettings"), "settings", {n: account[n] for n in SETTINGS})
        else:
            ET.SubElement(ET.SubElement(root, "Errors"), "error", reason="wrong login or password")
        body = ET.tostring(root, encoding="utf-8", xml_declaration=False)
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


def main():
    port = int(sys.argv[1])
    accounts = sys.argv[2] if len(sys.argv) > 2 else os.path.join(HERE, "accounts.txt")
    folder = sys.argv[3] if len(sys.argv) > 3 else os.path.join(tempfile.gettempdir(), "provisioning-cert")
    Handler.accounts = load_accounts(accounts)
    if not os.path.exists(os.path.join(folder, "server.crt")):
        make_certificate(folder)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(os.path.join(folder, "server.crt"), os.path.join(folder, "server.key"))
    server = http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("listening on https://localhost:%d" % port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
