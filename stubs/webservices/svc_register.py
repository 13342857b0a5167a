"""Stand-in for the product's registration and licence servers. Registration and licence checks always
refuse (no registration or licence key is ever given out): GET /register (RegisterExternalDevice: email, hardware keys
hkey[], buildtype ...) and /register/update answer <Result>Failure</Result> with the reason;
/register/wd (WDWebRegistration) answers "Invalid registration key"; /validate (the OEM drive
validation) lists no valid product. Every request is logged in DATA/register/requests.json.

GET /clientsettings (ServerUtilities.GetSettings) answers the client settings kept in
DATA/register/clientsettings.json ({"stat": "ok"} until that file is written).
GET /landing?page=.. is the product's landing page, a plain page naming the page asked for.
"""
import json, os
from xml.sax.saxutils import escape
from server import route, DATA

ROOT = os.path.join(DATA, 'register')


def log(request):
    os.makedirs(ROOT, exist_ok=True)
    path = os.path.join(ROOT, 'requests.json')
    requests = json.load(open(path)) if os.path.exists(path) else []
    requests.append({'path': request.path, 'args': dict(request.query, **request.form)})
    with open(path, 'w') as f:
        json.dump(requests, f, indent=1)


@route('GET', '/register/wd')
def register_wd(request):
    log(request)
    return 200, 'text/plain', 'Invalid registration key'


@route('GET', '/register')
def register(request):
    log(request)
    reason = 'This product cannot be registered here: the registration server refuses every request.'
    return 200, 'text/xml', ('<Response><Result>Failure</Result><Reason>%s</Reason><FailCode>1</FailCode></Response>'
                             % escape(reason))


@route('GET', '/validate')
def validate(request):
    log(request)
    return 200, 'text/xml', '<Response><Result>Failure</Result></Response>'


@route('GET', '/clientsettings')
def client_settings(request):
    path = os.path.join(ROOT, 'clientsettings.json')
    return 200, 'application/json', open(path).read() if os.path.exists(path) else json.dumps({'stat': 'ok'})


@route('GET', '/landing')
def landing(request):
    page = escape(request.arg('page', 'home'))
    return 200, 'text/html', '<html><head><title>Gartelix - %s</title></head><body><h1>%s</h1></body></html>' % (page, page)
