"""Stand-in for the Lanbetra photo site's upload service that LanbetraProtocol (027) talks to:
GET <server>/GetAuthenticationTicket and the multipart POST <server>/UploadImage. The shipped
BackMeUp.xml (section Lanbetra, key URL) points the provider at http://127.0.0.1:8750.
Accounts and tickets are kept in DATA/lanbetra/state.json; uploaded JPEGs are saved under
DATA/lanbetra/<email>/<album>/.

An account is made with   POST /lanbetra/register   email=<address>&password=<password>
"""
import json, os, secrets
from server import route, DATA
from svc_gallery import fields, safe

ROOT = os.path.join(DATA, 'lanbetra')
STATE = os.path.join(ROOT, 'state.json')


def load():
    if os.path.exists(STATE):
        with open(STATE) as f:
            return json.load(f)
    return {'users': {}, 'tickets': {}}


def save(state):
    os.makedirs(ROOT, exist_ok=True)
    with open(STATE, 'w') as f:
        json.dump(state, f, indent=1)


def upload_reply(code, message):
    ok = code == 0
    return (200, 'text/html', 'ErrCode=%d\n<BR>ErrMsg=%s\n<BR>Success=%d\n<BR>Failed=%d\n<BR>Status=%s\n<BR>'
            % (code, message, ok, not ok, 'OK' if ok else 'ERROR'))


@route('POST', '/lanbetra/register')
def register(request):
    state = load()
    email, password = request.arg('email', ''), request.arg('password', '')
    if not safe(email) or email in state['users']:
        return (400, 'text/plain', 'Address taken or not valid.')
    state['users'][email] = {'password': password}
    save(state)
    return (200, 'text/plain', 'Account created.')


@route('GET', '/GetAuthenticationTicket')
def ticket(request):
    state = load()
    user = state['users'].get(request.arg('username', ''))
    if user is None or user['password'] != request.arg('password'):
        return (200, 'text/html', 'Result=Invalid user name or password\n<BR>Ticket=\n<BR>')
    t = secrets.token_hex(16)
    state['tickets'][t] = request.arg('username')
    save(state)
    return (200, 'text/html', 'Result=OK\n<BR>Ticket=%s\n<BR>' % t)


@route('POST', '/UploadImage')
def upload(request):
    form, state = fields(request), load()
    email = state['tickets'].get(form.get('AuthenticationID', ''))
    if email is None:
        return upload_reply(2, 'Not signed in')
    image = form.get('Image.Data')
    if not isinstance(image, tuple) or not image[1].startswith(b'\xff\xd8'):
        return upload_reply(4, 'The file is not a JPEG image')
    album = form.get('Image.AlbumName') or 'Uploads'
    name = os.path.basename((image[0] or 'image.jpg').replace('\\', '/'))
    if not safe(album) or not safe(name):
        return upload_reply(13, 'Album or file name not valid')
    folder = os.path.join(ROOT, email, album)
    os.makedirs(folder, exist_ok=True)
    with open(os.path.join(folder, name), 'wb') as f:
        f.write(image[1])
    return upload_reply(0, 'Upload complete')
