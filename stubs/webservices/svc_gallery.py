"""Stand-in for the photo gallery site that GalleryClient (GalleryUploader, the Gallery backup
provider) talks to: its remote protocol at <base url>gallery_remote2.php, here /gallery/.
Each user has his own albums; uploaded files are saved under DATA/gallery/<user>/<album>/,
users, albums and captions in DATA/gallery/state.json.

A user is made with   POST /gallery/register   uname=<name>&password=<password>
(e.g. curl -d 'uname=ann&password=secret' http://127.0.0.1:8750/gallery/register).
"""
import email.parser, email.policy, json, os, secrets
from http.cookies import SimpleCookie
from server import route, DATA

ROOT = os.path.join(DATA, 'gallery')
STATE = os.path.join(ROOT, 'state.json')
SESSIONS = {}
TYPES = ('.jpg', '.jpeg', '.gif', '.png', '.avi', '.mpg', '.mpeg', '.wmv', '.mov')


def load():
    if os.path.exists(STATE):
        with open(STATE) as f:
            return json.load(f)
    return {'users': {}}


def save(state):
    os.makedirs(ROOT, exist_ok=True)
    with open(STATE, 'w') as f:
        json.dump(state, f, indent=1)


def reply(status, text, pairs=(), headers=None):
    lines = ['#__GR2PROTO__', 'status=%d' % status, 'status_text=' + text]
    lines += ['%s=%s' % (k, str(v).replace('\n', ' ')) for k, v in pairs]
    return (200, 'text/plain', '\n'.join(lines) + '\n', headers or {})


def fields(request):
    """Form fields of a urlencoded or multipart POST; a file field comes as (file name, bytes)."""
    ctype = request.headers.get('Content-Type') or ''
    if not ctype.startswith('multipart/form-data'):
        return dict(request.form)
    message = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(
        b'Content-Type: ' + ctype.encode() + b'\r\n\r\n' + request.body)
    result = {}
    for part in message.iter_parts():
        name = part.get_param('name', header='content-disposition')
        data = part.get_payload(decode=True) or b''
        result[name] = (part.get_filename(), data) if part.get_filename() else data.decode('utf-8')
    return result


def session_user(request):
    cookie = SimpleCookie(request.headers.get('Cookie') or '')
    return SESSIONS.get(cookie['GALLERYSID'].value) if 'GALLERYSID' in cookie else None


def safe(name):
    return bool(name) and name not in ('.', '..') and '/' not in name and '\\' not in name


@route('POST', '/gallery/register')
def register(request):
    state = load()
    name, password = request.arg('uname', ''), request.arg('password', '')
    if not safe(name) or name in state['users']:
        return reply(502, 'User name taken or not valid.')
    state['users'][name] = {'password': password, 'albums': []}
    save(state)
    return reply(0, 'User created.')


@route('POST', '/gallery/gallery_remote2.php')
def remote(request):
    form, state = fields(request), load()
    cmd = form.get('cmd', '')
    if cmd == 'login':
        user = state['users'].get(form.get('uname', ''))
        if user is None or user['password'] != form.get('password'):
            return reply(201, 'Password incorrect.')
        sid = secrets.token_hex(16)
        SESSIONS[sid] = form['uname']
        return reply(0, 'Login successful.', headers={'Set-Cookie': 'GALLERYSID=%s; Path=/' % sid})
    name = session_user(request)
    if name is None:
        return reply(202, 'Login required.')
    albums = state['users'][name]['albums']
    byname = {a['name']: a for a in albums}

    if cmd == 'fetch-albums':
        pairs = []
        for i, a in enumerate(albums, 1):
            pairs += [('album.name.%d' % i, a['name']), ('album.title.%d' % i, a['title']),
                      ('album.summary.%d' % i, a['summary']), ('album.parent.%d' % i, a['parent'])]
        return reply(0, 'Fetch albums successful.', pairs + [('album_count', len(albums))])

    if cmd == 'new-album':
        album, parent = form.get('newAlbumName', ''), form.get('set_albumName', '')
        if not safe(album) or album in byname or (parent and parent not in byname):
            return reply(502, 'Create album failed: name taken, not valid or parent missing.')
        albums.append({'name': album, 'title': form.get('newAlbumTitle') or album,
                       'summary': form.get('newAlbumDesc', ''), 'parent': parent, 'items': []})
        os.makedirs(os.path.join(ROOT, name, album), exist_ok=True)
        save(state)
        return reply(0, 'New album created successfully.', [('album_name', album)])

    album = byname.get(form.get('set_albumName', ''))
    if album is None:
        return reply(404, 'Album not found.')

    if cmd == 'album-properties':
        return reply(0, 'Album properties retrieved.', [
            ('title', album['title']), ('summary', album['summary']), ('parent', album['parent']),
            ('item_count', len(album['items']))])

    if cmd == 'add-item':
        upload = form.get('userfile')
        if not isinstance(upload, tuple):
            return reply(402, 'No file uploaded.')
        base = os.path.basename(form.get('userfile_name') or upload[0])
        if not base.lower().endswith(TYPES):
            return reply(403, 'Upload failed: not a photo or video type.')
        stored = '%04d_%s' % (len(album['items']) + 1, base)
        with open(os.path.join(ROOT, name, album['name'], stored), 'wb') as f:
            f.write(upload[1])
        extra = {k[len('extrafield.'):]: v for k, v in form.items() if k.startswith('extrafield.')}
        album['items'].append({'file': stored, 'caption': form.get('caption', ''), 'extra': extra})
        save(state)
        return reply(0, 'Add photo successful.', [('item_name', stored)])

    return reply(301, 'Unknown command: ' + cmd)
