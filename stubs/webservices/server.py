#!/usr/bin/env python3
"""Stand-in for the product's own web services (update check, error reports, plan information,
online backup API, photo site, RSS ...). Runs on 127.0.0.1 only; each svc_*.py module beside this
file adds its routes with @route. State lives in memory and under the data folder given.

    python3 server.py [port=8750] [data folder=/tmp/gartelix-web]
"""
import glob, importlib, os, sys, threading
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlparse, parse_qs

ROUTES = []
DATA = sys.argv[2] if len(sys.argv) > 2 else '/tmp/gartelix-web'
LOCK = threading.Lock()


def route(method, prefix):
    """Registers f(request) -> (status, content type, body[, extra headers]) for paths starting with prefix."""
    def register(f):
        ROUTES.append((method, prefix, f))
        return f
    return register


class Request:
    def __init__(self, handler, method):
        url = urlparse(handler.path)
        self.method, self.path, self.headers = method, url.path, handler.headers
        length = int(handler.headers.get('Content-Length') or 0)
        self.body = handler.rfile.read(length) if length else b''
        self.query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        self.form = {}
        if 'application/x-www-form-urlencoded' in (handler.headers.get('Content-Type') or ''):
            self.form = {k: v[0] for k, v in parse_qs(self.body.decode('utf-8', 'replace'), keep_blank_values=True).items()}

    def arg(self, name, default=None):
        return self.form.get(name, self.query.get(name, default))


class Handler(BaseHTTPRequestHandler):
    def answer(self, method):
        request = Request(self, method)
        headers = {}
        for m, prefix, f in sorted(ROUTES, key=lambda r: -len(r[1])):
            if m in (method, '*') and request.path.startswith(prefix):
                with LOCK:
                    status, ctype, body, *more = f(request)
                headers = more[0] if more else {}
                break
        else:
            status, ctype, body = 404, 'text/plain', b'not found'
        if isinstance(body, str):
            body = body.encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(body)))
        for name, value in headers.items():
            self.send_header(name, value)
        self.end_headers()
        if method != 'HEAD':
            self.wfile.write(body)

    def do_GET(self): self.answer('GET')
    def do_POST(self): self.answer('POST')
    def do_PUT(self): self.answer('PUT')
    def do_DELETE(self): self.answer('DELETE')
    def do_HEAD(self): self.answer('HEAD')

    def log_message(self, *args):
        pass


if __name__ == '__main__':
    here = os.path.dirname(os.path.abspath(__file__))
    sys.path.insert(0, here)
    sys.modules.setdefault('server', sys.modules['__main__'])
    os.makedirs(DATA, exist_ok=True)
    for path in sorted(glob.glob(os.path.join(here, 'svc_*.py'))):
        importlib.import_module(os.path.basename(path)[:-3])
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8750
    ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()
