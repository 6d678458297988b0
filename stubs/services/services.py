#!/usr/bin/env python3
"""Stand-ins for the cloud services that the plug-ins call (not the real services; see README).

One process, standard library only. Plain-http services listen on 127.0.0.1 at the ports in
PORTS; the names that the code fixes (login.microsoftonline.com and the others in TLS_NAMES) are
served over TLS on 127.0.0.1:443, chosen by the Host header. Every answer is computed from the
data files in data/ and the request. A request in absolute form (http://host:port/path), as a
forward proxy gets it, is answered by the service at that port.

Usage: services.py CERTFILE KEYFILE WORKDIR   (WORKDIR holds the client certificate, client.pem)
"""
import base64
import gzip
import hashlib
import hmac
import json
import os
import re
import secrets
import ssl
import subprocess
import sys
import tempfile
import threading
import time
import traceback
import urllib.parse
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
DATA = os.path.join(HERE, "data")
WORKDIR = tempfile.gettempdir()
PORTS = {}        # port -> service function, filled by @service
TLS_NAMES = {}    # host name -> service function
TOKENS = {}       # bearer token -> expiry (epoch seconds)


def load(name):
    with open(os.path.join(DATA, name), encoding="utf-8") as f:
        return json.load(f)


def service(port=None, names=()):
    def register(fn):
        if port:
            PORTS[port] = fn
        for n in names:
            TLS_NAMES[n] = fn
        return fn
    return register


class Request:
    def __init__(self, method, target, headers, body):
        url = urllib.parse.urlsplit(target)
        self.method, self.headers, self.body, self.target = method, headers, body, target
        self.path = urllib.parse.unquote(url.path)
        self.query = {k: v[0] for k, v in urllib.parse.parse_qs(url.query, keep_blank_values=True).items()}

    def form(self):
        return {k: v[0] for k, v in urllib.parse.parse_qs(self.body.decode(), keep_blank_values=True).items()}

    def json(self):
        return json.loads(self.body or b"null")

    def bearer(self):
        auth = self.headers.get("Authorization", "")
        token = auth[7:] if auth[:7].lower() == "bearer " else None
        return token is not None and TOKENS.get(token, 0) > time.time()


def next_link(req, skip):
    # the same request from the next record on: an OData next link
    query = dict(req.query, **{"$skiptoken": str(skip)})
    return f"http://{req.headers.get('Host')}{req.path}?{urllib.parse.urlencode(query, safe='$,()*')}"


def reply(status, body, content_type="application/json", headers=None):
    if not isinstance(body, (bytes, str)):
        body = json.dumps(body)
    if isinstance(body, str):
        body = body.encode()
    return status, dict(headers or {}, **{"Content-Type": content_type}), body


def issue_token(lifetime=3600):
    token = "st-" + secrets.token_hex(24)
    TOKENS[token] = time.time() + lifetime
    return token


# --- Microsoft identity platform: client-credentials token endpoint --------------------------

def aad_error(status, error, code, text):
    now = time.strftime("%Y-%m-%d %H:%M:%SZ", time.gmtime())
    trace = secrets.token_hex(16)
    return reply(status, {
        "error": error,
        "error_description": f"AADSTS{code}: {text}\r\nTrace ID: {trace}\r\nCorrelation ID: {trace}\r\nTimestamp: {now}",
        "error_codes": [code], "timestamp": now, "trace_id": trace, "correlation_id": trace,
        "error_uri": f"https://login.microsoftonline.com/error?code={code}"})


def b64url(text):
    return base64.urlsafe_b64decode(text + "=" * (-len(text) % 4))


def assertion_ok(assertion, cert_file, client_id):
    """The JWT's signature checks out against the certificate, and it names the client."""
    try:
        head, payload, sig = assertion.split(".")
        header, claims = json.loads(b64url(head)), json.loads(b64url(payload))
        if claims.get("iss") != client_id or claims.get("sub") != client_id or float(claims.get("exp", 0)) < time.time():
            return False
        with tempfile.TemporaryDirectory() as tmp:
            pub, data, sigf = (os.path.join(tmp, n) for n in ("pub.pem", "data", "sig"))
            subprocess.run(["openssl", "x509", "-in", os.path.join(WORKDIR, cert_file), "-pubkey", "-noout", "-out", pub], check=True)
            open(data, "wb").write(f"{head}.{payload}".encode())
            open(sigf, "wb").write(b64url(sig))
            opts = ["-sigopt", "rsa_padding_mode:pss", "-sigopt", "rsa_pss_saltlen:auto"] if header.get("alg") == "PS256" else []
            return subprocess.run(["openssl", "dgst", "-sha256", "-verify", pub, "-signature", sigf] + opts + [data],
                                  capture_output=True).returncode == 0
    except (ValueError, KeyError, OSError, subprocess.CalledProcessError):
        return False


@service(names=("login.microsoftonline.com",))
def microsoft_login(req):
    parts = req.path.strip("/").split("/")
    if req.method != "POST" or parts[1:] != ["oauth2", "v2.0", "token"]:
        return reply(404, {"error": "not_found"})
    tenant, form = parts[0], req.form()
    apps = [a for a in load("apps.json") if a["tenant"] == tenant]
    if not apps:
        return aad_error(400, "invalid_request", 90002, f"Tenant '{tenant}' not found.")
    app = next((a for a in apps if a["client_id"] == form.get("client_id")), None)
    if app is None:
        return aad_error(400, "unauthorized_client", 700016,
                         f"Application with identifier '{form.get('client_id')}' was not found in the directory '{tenant}'.")
    # client credentials take resource scopes only: each one ends in /.default
    if form.get("grant_type") != "client_credentials" or not all(s.endswith("/.default") for s in form.get("scope", "").split() or [""]):
        return aad_error(400, "invalid_scope", 70011, "The provided value for the input parameter 'scope' is not valid.")
    if "client_assertion" in form:
        if not app.get("certificate") or not assertion_ok(form["client_assertion"], app["certificate"], app["client_id"]):
            return aad_error(401, "invalid_client", 700027, "Client assertion failed signature validation.")
    elif form.get("client_secret") != app.get("secret"):
        return aad_error(401, "invalid_client", 7000215, "Invalid client secret provided. Ensure the secret being sent "
                         f"in the request is the client secret value, not the client secret ID, for a secret added to app '{app['client_id']}'.")
    return reply(200, {"token_type": "Bearer", "expires_in": 3600, "ext_expires_in": 3600,
                       "access_token": issue_token()})


# --- NFON portal API ---------------------------------------------------------------------------

def nfon_signature(secret, req):
    values = [req.method, req.headers.get("Content-MD5", ""), req.headers.get("Content-Type", ""),
              req.headers.get("x-nfon-date", ""), req.target]
    message = "\n".join(v for v in values if v)
    return base64.b64encode(hmac.new(secret.encode(), message.encode(), hashlib.sha1).digest()).decode()


def nfon_page(req, base, items, to_item):
    offset, size = int(req.query.get("_offset", 0)), int(req.query.get("_pagesize", 100))
    links = [{"rel": "self", "href": req.target}]
    if offset + size < len(items):
        links.append({"rel": "next", "href": f"{base}?_offset={offset + size}&_pagesize={size}"})
    return reply(200, {"href": req.target, "offset": offset, "total": len(items), "size": size,
                       "links": links, "items": [to_item(i) for i in items[offset:offset + size]]})


def nfon_item(href, fields):
    return {"href": href, "links": [{"rel": "self", "href": href}],
            "data": [{"name": k, "value": v} for k, v in fields.items()]}


@service(port=8101)
def nfon(req):
    customers = load("nfon.json")
    key, _, signature = req.headers.get("Authorization", "").partition("NFON-API ")[2].partition(":")
    customer_no = next((k for k, c in customers.items() if c["apiKey"] == key), None)
    if customer_no is None:
        return reply(401, {"title": "Unauthorized", "detail": "unknown API key"})
    customer = customers[customer_no]
    if signature != nfon_signature(customer["apiSecret"], req):
        return reply(403, {"title": "Forbidden", "detail": "signature mismatch"})
    parts = req.path.strip("/").split("/")
    if parts[:2] != ["api", "customers"] or len(parts) < 3 or parts[2] != customer_no:
        return reply(404, {"title": "Not Found"})
    base = f"/api/customers/{customer_no}"
    if len(parts) == 3:
        return reply(200, nfon_item(base, {"customerNumber": customer_no, "name": customer["name"]}))
    if parts[3:] == ["phone-books"]:
        return nfon_page(req, base + "/phone-books", customer["phoneBook"],
                         lambda e: nfon_item(f"{base}/phone-books/{e['phonebookEntryId']}", e))
    if parts[3:] == ["targets", "phone-extensions"]:
        return nfon_page(req, base + "/targets/phone-extensions", customer["extensions"],
                         lambda e: nfon_item(f"{base}/targets/phone-extensions/{e['extensionNumber']}", e))
    return reply(404, {"title": "Not Found"})


# --- Domino REST API ---------------------------------------------------------------------------

@service(port=8102)
def domino(req):
    data = load("domino.json")
    path = req.path.rstrip("/")
    if not path.startswith("/api/"):
        return reply(404, {"status": 404, "message": "Not found"})
    path = path[4:]
    if req.method == "POST" and path == "/auth":
        body = req.json() or {}
        if data["users"].get(body.get("username")) != body.get("password") or body.get("password") is None:
            return reply(401, {"status": 401, "message": "Invalid credentials", "errorId": 401})
        return reply(200, {"bearer": issue_token(7200), "expSeconds": 7200, "leeway": 5, "claims": {"sub": body["username"]}})
    if not req.bearer():
        return reply(401, {"status": 401, "message": "Token is not valid", "errorId": 401})
    if req.method == "POST" and path == "/auth/logout":
        TOKENS.pop(req.headers["Authorization"][7:], None)
        return reply(200, {"status": "Logout successful"})
    if path == "/scopes":
        return reply(200, data["scopes"])
    views = data["views"].get(req.query.get("dataSource"))
    if views is None:
        return reply(404, {"status": 404, "message": f"Scope '{req.query.get('dataSource')}' not found"})
    if path == "/lists":
        wanted = [v for v in views if req.query.get("filter") in (None, v["title"])]
        with_columns = req.query.get("columns") == "true"
        return reply(200, [dict({"title": v["title"], "type": "View"}, **({"columns": v["columns"]} if with_columns else {}))
                           for v in wanted])
    view = next((v for v in views if path == "/lists/" + v["title"]), None)
    if view is None:
        return reply(404, {"status": 404, "message": "List not found"})
    start, count = int(req.query.get("start", 0)), int(req.query.get("count", 100))
    records = [dict(r, **{"@index": str(i + 1)}) for i, r in enumerate(view["records"])]
    return reply(200, records[start:start + count], headers={"X-totalcount": str(len(records))})


# --- Microsoft Graph --------------------------------------------------------------------------

GRAPH_PAGE = 3   # page size where the request names no $top (the service chooses it)


def graph_error(status, code, message):
    return reply(status, {"error": {"code": code, "message": message,
                                    "innerError": {"date": time.strftime("%Y-%m-%dT%H:%M:%S"), "request-id": secrets.token_hex(8)}}})


def graph_select(item, select):
    # $select keeps the named properties and id; names the type lacks are passed over
    item = {k: v for k, v in item.items() if not k.startswith("_")}
    if select:
        names = set(select.split(",")) | {"id"}
        item = {k: v for k, v in item.items() if k in names}
    return item


def graph_page(req, context, items):
    # one page of items by $top (or the service's page size) and $skiptoken, with a next link
    top = req.query.get("$top", str(GRAPH_PAGE))
    if not top.isdigit():
        return graph_error(400, "BadRequest", f"Invalid $top query option value '{top}'.")
    top = int(top)
    skip = int(req.query.get("$skiptoken", 0))
    base = f"http://{req.headers.get('Host')}"
    page = {"@odata.context": f"{base}/{req.path.split('/')[1]}/$metadata#{context}",
            "value": [graph_select(i, req.query.get("$select")) for i in items[skip:skip + top]]}
    if skip + top < len(items):
        page["@odata.nextLink"] = next_link(req, skip + top)
    return reply(200, page)


def graph_user(data, key):
    return next((u for u in data["users"] if key.lower() in (u["id"], u["mail"].lower(), u["userPrincipalName"].lower())), None)


def graph_folders(folders):
    for f in folders:
        yield f
        yield from graph_folders(f["_children"])


PHOTO_URL = re.compile(r"^/users\('([^']*)'\)(?:/contactFolders\('[^']*'\))?/contacts/([^/]+)/photo/\$value$")


def graph_photo(data, request):
    # one $batch sub-request for a contact's photo: 200 with the base64 body, or 404
    match = PHOTO_URL.match(request.get("url", ""))
    if request.get("method") != "GET" or not match:
        return {"id": request.get("id"), "status": 400, "body": {"error": {"code": "BadRequest", "message": "Invalid request URL."}}}
    user = graph_user(data, match.group(1)) or {}
    contacts = user.get("_contacts", []) + [c for f in graph_folders(user.get("_folders", [])) for c in f["_contacts"]]
    contact = next((c for c in contacts if c["id"] == match.group(2)), None)
    if contact is None or "_photo" not in contact:
        return {"id": request["id"], "status": 404, "body": {"error": {"code": "ErrorItemNotFound", "message": "The photo wasn't found."}}}
    return {"id": request["id"], "status": 200, "headers": {"Content-Type": "image/jpeg"}, "body": contact["_photo"]}


@service(port=8103)
def graph(req):
    parts = req.path.strip("/").split("/")
    if len(parts) < 2 or parts[0] not in ("v1.0", "beta"):
        return graph_error(400, "BadRequest", "Invalid version.")
    if parts[1:] == ["$metadata"]:
        with open(os.path.join(DATA, "graph-metadata.xml"), "rb") as f:
            return reply(200, f.read(), "application/xml")
    if not req.bearer():
        return graph_error(401, "InvalidAuthenticationToken", "Access token validation failure. Invalid audience.")
    data = load("graph.json")
    if parts[1:] == ["$batch"] and req.method == "POST":
        requests = req.json()["requests"]
        if len(requests) > 20:
            return graph_error(400, "BadRequest", "Maximum number of requests in a batch is 20.")
        return reply(200, {"responses": [graph_photo(data, r) for r in requests]})
    if parts[1:] == ["users"]:
        users = data["users"]
        wanted = {"accountEnabled eq true": True, "accountEnabled eq false": False}.get(req.query.get("$filter"))
        if wanted is not None:
            users = [u for u in users if u["accountEnabled"] == wanted]
        return graph_page(req, "users", users)
    if len(parts) < 4 or parts[1] != "users":
        return graph_error(400, "BadRequest", f"Resource not found for the segment '{parts[-1]}'.")
    user = graph_user(data, parts[2])
    if user is None:
        return graph_error(404, "Request_ResourceNotFound", f"Resource '{parts[2]}' does not exist or one of its queried reference-property objects are not present.")
    rest, context = parts[3:], f"users('{parts[2]}')"
    if rest == ["oauth2PermissionGrants"]:
        return reply(200, {"@odata.context": f"$metadata#oauth2PermissionGrants", "value": user.get("_grants", [])})
    if rest == ["contactFolders"]:
        return graph_page(req, context + "/contactFolders", user.get("_folders", []))
    if rest == ["contacts"]:
        return graph_page(req, context + "/contacts", user.get("_contacts", []))
    if len(rest) == 3 and rest[0] == "contactFolders" and rest[2] in ("childFolders", "contacts"):
        folder = next((f for f in graph_folders(user.get("_folders", [])) if f["id"] == rest[1]), None)
        if folder is None:
            return graph_error(404, "ErrorItemNotFound", "The specified object was not found in the store.")
        items = folder["_children"] if rest[2] == "childFolders" else folder["_contacts"]
        return graph_page(req, f"{context}/contactFolders('{rest[1]}')/{rest[2]}", items)
    return graph_error(400, "BadRequest", f"Resource not found for the segment '{parts[-1]}'.")


# --- Business Central --------------------------------------------------------------------------

def bc_error(status, code, message):
    return reply(status, {"error": {"code": code, "message": message}})


@service(port=8104)
def business_central(req):
    if not req.bearer():
        return bc_error(401, "Authentication_InvalidCredentials", "The server has rejected the client credentials.")
    data = load("bc.json")
    parts = req.path.strip("/").split("/")
    if parts == ["admin", "v2.10", "applications", "businesscentral", "environments"]:
        return reply(200, {"value": data["environments"]})
    # /{platform}/{tenant}/{environment}/api/{version}/companies or /$metadata
    if len(parts) == 6 and parts[3] == "api" and parts[5] in ("companies", "$metadata"):
        companies = data["companies"].get(parts[2])
        if companies is None:
            return bc_error(404, "NoEnvironment", f"Environment '{parts[2]}' does not exist.")
        if parts[5] == "companies":
            return reply(200, {"@odata.context": f"{req.path}/$metadata#companies", "value": companies})
        with open(os.path.join(DATA, "bc-metadata.xml"), "rb") as f:
            return reply(200, f.read(), "application/xml")
    return bc_error(404, "BadRequest_NotFound", f"The request URL '{req.path}' is not valid.")


# --- Dynamics 365 Web API ------------------------------------------------------------------------

def d365_record(data, record, photo, annotations, attributes=None):
    out = {k: v for k, v in record.items() if not k.startswith("_") and (attributes is None or k in attributes or k.endswith("id"))}
    if photo and "_photo" in record:
        out["entityimage"] = record["_photo"]
    if annotations:
        for field, labels in data["optionsets"].items():
            if field in out:
                out[field + "@OData.Community.Display.V1.FormattedValue"] = labels[str(out[field])]
    return out


@service(port=8105)
def dynamics365(req):
    if not req.bearer():
        return reply(401, {"error": {"code": "0x80072560", "message": "The user is not a member of the organization."}})
    parts = req.path.strip("/").split("/")
    data = load("d365.json")
    records = data["entities"].get(parts[3]) if len(parts) == 4 and parts[:2] == ["api", "data"] else None
    if records is None:
        return reply(404, {"error": {"code": "0x80060888", "message": f"Resource not found for the segment '{parts[-1]}'."}})
    prefer = ",".join(req.headers.get_all("Prefer") or [])
    annotations = "odata.include-annotations" in prefer
    context = f"http://{req.headers.get('Host')}/api/data/{parts[2]}/$metadata#{parts[3]}"
    if "fetchXml" in req.query:
        entity = ET.fromstring(req.query["fetchXml"]).find("entity")
        fetch = ET.fromstring(req.query["fetchXml"])
        if entity is None or entity.get("name") + "s" != parts[3]:
            return reply(400, {"error": {"code": "0x80041103", "message": "The entity name in the FetchXml does not match the entity set."}})
        attributes = {a.get("name") for a in entity.findall("attribute")} or None
        page, count = int(fetch.get("page", 1)), int(fetch.get("count", 5000))
        chunk = records[(page - 1) * count:page * count]
        body = {"@odata.context": context, "value": [d365_record(data, r, False, annotations, attributes) for r in chunk]}
        if page * count < len(records):
            body["@Microsoft.Dynamics.CRM.morerecords"] = True
        return reply(200, body, "application/json; odata.metadata=minimal")
    match = re.search(r"odata\.maxpagesize=(\d+)", prefer)
    size, skip = int(match.group(1)) if match else 5000, int(req.query.get("$skiptoken", 0))
    photo = "entityimage" in req.query.get("$select", "").split(",")
    body = {"@odata.context": context, "value": [d365_record(data, r, photo, annotations) for r in records[skip:skip + size]]}
    if skip + size < len(records):
        body["@odata.nextLink"] = next_link(req, skip + size)
    return reply(200, body, "application/json; odata.metadata=minimal")


# --- Salesforce: partner SOAP API and OAuth token ------------------------------------------------

SF_BATCH = 3      # the service may give fewer records a batch than asked; this one gives at most 3
SF_CURSORS = {}   # query locator -> (object, fields, records, position, batch size)
SOAP_NS = {"soap": "http://schemas.xmlsoap.org/soap/envelope/", "p": "urn:partner.soap.sforce.com"}


def soap_reply(req, status, body, default_ns=' xmlns="urn:partner.soap.sforce.com"'):
    text = ('<?xml version="1.0" encoding="UTF-8"?><soapenv:Envelope xmlns:soapenv="http://schemas.xmlsoap.org/soap/envelope/"'
            f'{default_ns} xmlns:sf="urn:sobject.partner.soap.sforce.com"'
            f' xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance"><soapenv:Body>{body}</soapenv:Body></soapenv:Envelope>').encode()
    headers = {}
    if "gzip" in (req.headers.get("Accept-Encoding") or ""):
        text, headers = gzip.compress(text), {"Content-Encoding": "gzip"}
    return reply(status, text, "text/xml; charset=utf-8", headers)


def soap_fault(req, code, message):
    return soap_reply(req, 500, f'<soapenv:Fault><faultcode>sf:{code}</faultcode><faultstring>{code}: {escape(message)}</faultstring>'
                                f'<detail><sf:fault xmlns:sf="urn:fault.partner.soap.sforce.com"><sf:exceptionCode>{code}</sf:exceptionCode>'
                                f'<sf:exceptionMessage>{escape(message)}</sf:exceptionMessage></sf:fault></detail></soapenv:Fault>', "")


def sf_batch(req, cursor_id):
    obj, fields, records, pos, size = SF_CURSORS.pop(cursor_id)
    chunk, pos = records[pos:pos + size], pos + min(size, len(records) - pos)
    done = pos >= len(records)
    locator = "<queryLocator xsi:nil=\"true\"/>"
    if not done:
        cursor_id = f"01g{secrets.token_hex(6)}-{pos}"
        SF_CURSORS[cursor_id] = (obj, fields, records, pos, size)
        locator = f"<queryLocator>{cursor_id}</queryLocator>"
    rows = "".join(f"<records><sf:type>{obj}</sf:type><sf:Id>{escape(r['Id'])}</sf:Id>"
                   + "".join(f"<sf:{f}>{escape(str(r.get(f, '')))}</sf:{f}>" for f in fields) + "</records>" for r in chunk)
    return f"<result><done>{str(done).lower()}</done>{locator}{rows}<size>{len(records)}</size></result>"


@service(port=8106, names=("login.salesforce.com",))
def salesforce(req):
    data = load("sforce.json")
    if req.path == "/services/oauth2/token" and req.method == "POST":
        form = req.form()
        if data["clients"].get(form.get("client_id")) != form.get("client_secret"):
            return reply(400, {"error": "invalid_client_id", "error_description": "client identifier invalid"})
        if form.get("grant_type") != "password" or data["users"].get(form.get("username")) != form.get("password"):
            return reply(400, {"error": "invalid_grant", "error_description": "authentication failure"})
        return reply(200, {"access_token": issue_token(7200), "instance_url": f"https://{req.headers.get('Host', 'login.salesforce.com')}",
                           "id": f"https://login.salesforce.com/id/00D000000000001/{form['username']}", "token_type": "Bearer",
                           "issued_at": str(int(time.time() * 1000)), "signature": secrets.token_hex(16)})
    if not req.path.startswith("/services/Soap/u/") or req.method != "POST":
        return reply(404, [{"errorCode": "NOT_FOUND", "message": "The requested resource does not exist"}])
    body = gzip.decompress(req.body) if req.headers.get("Content-Encoding") == "gzip" else req.body
    envelope = ET.fromstring(body)
    call = envelope.find("soap:Body", SOAP_NS)[0]
    op, arg = call.tag.split("}")[1], lambda name: call.findtext(f"p:{name}", "", SOAP_NS)
    if op == "login":
        if data["users"].get(arg("username")) != arg("password") or not arg("password"):
            return soap_fault(req, "INVALID_LOGIN", "Invalid username, password, security token; or user locked out.")
        version = req.path.split("/")[4]
        return soap_reply(req, 200, f"<loginResponse><result><serverUrl>http://{req.headers.get('Host')}/services/Soap/u/{version}/00D000000000001"
                                    f"</serverUrl><sessionId>{issue_token(7200)}</sessionId><userId>0055g00000Stand01</userId></result></loginResponse>")
    session = envelope.findtext("soap:Header/p:SessionHeader/p:sessionId", "", SOAP_NS)
    if TOKENS.get(session, 0) < time.time():
        return soap_fault(req, "INVALID_SESSION_ID", "Invalid Session ID found in SessionHeader: Illegal Session")
    objects = data["objects"]
    if op == "describeGlobal":
        return soap_reply(req, 200, "<describeGlobalResponse><result><encoding>UTF-8</encoding><maxBatchSize>200</maxBatchSize>" + "".join(
            f"<sobjects><label>{o['label']}</label><name>{n}</name><queryable>true</queryable></sobjects>" for n, o in objects.items())
            + "</result></describeGlobalResponse>")
    if op == "describeSObject":
        obj = objects.get(arg("sObjectType"))
        if obj is None:
            return soap_fault(req, "INVALID_TYPE", f"sObject type '{arg('sObjectType')}' is not supported.")
        return soap_reply(req, 200, "<describeSObjectResponse><result>" + "".join(
            f"<fields><label>{escape(f['label'])}</label><name>{f['name']}</name></fields>" for f in obj["fields"])
            + f"<label>{obj['label']}</label><name>{arg('sObjectType')}</name></result></describeSObjectResponse>")
    if op == "query":
        match = re.fullmatch(r"\s*SELECT\s+(.+?)\s+FROM\s+(\w+)(?:\s+LIMIT\s+(\d+))?\s*", arg("queryString"), re.I | re.S)
        if not match:
            return soap_fault(req, "MALFORMED_QUERY", "unexpected token")
        fields, obj = [f.strip() for f in match.group(1).split(",")], objects.get(match.group(2))
        if obj is None:
            return soap_fault(req, "INVALID_TYPE", f"sObject type '{match.group(2)}' is not supported.")
        unknown = [f for f in fields if f not in {x["name"] for x in obj["fields"]}]
        if unknown:
            return soap_fault(req, "INVALID_FIELD", f"No such column '{unknown[0]}' on entity '{match.group(2)}'.")
        records = obj["records"][:int(match.group(3))] if match.group(3) else obj["records"]
        asked = int(envelope.findtext("soap:Header/p:QueryOptions/p:batchSize", "500", SOAP_NS))
        cursor = f"01g{secrets.token_hex(6)}-0"
        SF_CURSORS[cursor] = (match.group(2), [f for f in fields if f != "Id"], records, 0, min(asked, SF_BATCH))
        return soap_reply(req, 200, f"<queryResponse>{sf_batch(req, cursor)}</queryResponse>")
    if op == "queryMore":
        if arg("queryLocator") not in SF_CURSORS:
            return soap_fault(req, "INVALID_QUERY_LOCATOR", "invalid query locator")
        return soap_reply(req, 200, f"<queryMoreResponse>{sf_batch(req, arg('queryLocator'))}</queryMoreResponse>")
    return soap_fault(req, "UNKNOWN_EXCEPTION", f"unsupported call {op}")


# --- Google People API --------------------------------------------------------------------------

PEOPLE_PAGE = 2   # the API may give fewer persons a page than asked; this one gives at most 2


@service(names=("people.googleapis.com",))
def google_people(req):
    data = load("people.json")
    auth = req.headers.get("Authorization", "")
    if not (req.bearer() or auth[7:] in data["tokens"]):
        return reply(401, {"error": {"code": 401, "status": "UNAUTHENTICATED", "message": "Request had invalid authentication credentials. "
                                     "Expected OAuth 2 access token, login cookie or other valid authentication credential."}})
    if req.path != "/v1/people/me/connections":
        return reply(404, {"error": {"code": 404, "status": "NOT_FOUND", "message": "Requested entity was not found."}})
    if not req.query.get("personFields"):
        return reply(400, {"error": {"code": 400, "status": "INVALID_ARGUMENT", "message": "personFields mask is required."}})
    start = int(req.query.get("pageToken") or 0)
    size = min(int(req.query.get("pageSize", 100)), PEOPLE_PAGE)
    persons = data["persons"]
    page = {"connections": persons[start:start + size], "totalPeople": len(persons), "totalItems": len(persons)}
    if start + size < len(persons):
        page["nextPageToken"] = str(start + size)
    return reply(200, page)


# --- serving ----------------------------------------------------------------------------------

class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def handle_any(self):
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length) if length else b""
        target, fn = self.path, None
        if target.startswith("http://") or target.startswith("https://"):
            url = urllib.parse.urlsplit(target)
            fn = PORTS.get(url.port) or TLS_NAMES.get(url.hostname)
            target = urllib.parse.urlunsplit(("", "", url.path, url.query, ""))
        elif isinstance(self.server, TlsServer):
            fn = TLS_NAMES.get((self.headers.get("Host") or "").split(":")[0])
        else:
            fn = PORTS.get(self.server.server_address[1])
        try:
            status, headers, data = fn(Request(self.command, target, self.headers, body)) if fn else reply(404, {"error": "no such service"})
        except Exception as ex:  # a fault in a stand-in shows as a 500 with its text
            traceback.print_exc()
            status, headers, data = reply(500, {"error": type(ex).__name__, "message": str(ex)})
        self.send_response(status)
        for k, v in headers.items():
            self.send_header(k, v)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    do_GET = do_POST = do_PUT = do_PATCH = do_DELETE = handle_any

    def log_message(self, fmt, *args):
        sys.stderr.write("%s %s\n" % (self.address_string(), fmt % args))


class TlsServer(ThreadingHTTPServer):
    daemon_threads = True


def main():
    global WORKDIR
    cert, key, WORKDIR = sys.argv[1:4]
    servers = [ThreadingHTTPServer(("127.0.0.1", port), Handler) for port in PORTS]
    tls = TlsServer(("127.0.0.1", 443), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    tls.socket = context.wrap_socket(tls.socket, server_side=True)
    for s in servers + [tls]:
        s.daemon_threads = True
        threading.Thread(target=s.serve_forever, daemon=True).start()
    print("serving", sorted(PORTS), sorted(TLS_NAMES), flush=True)
    threading.Event().wait()


if __name__ == "__main__":
    main()
