"""Stand-in for the product's update check (UpdateManager): GET /update?version=<installed>&build_type=
<build>&lang=<culture>&proc_type=<x86|x64>. The releases it knows are kept in DATA/update/releases.json,
one list a build type; the answer is the newest release of the asker's build type and language (or of
any language) as <versioninfo><versioncurrent><number/><description/><url/><lang/></versioncurrent>
</versioninfo>, or the asker's own version when there is none.

A release is published with   POST /update/release   build_type=..&number=1.2.0.0&description=..&url=..[&lang=..]
[&direct_download=True] (the updater then downloads url itself). Installers are kept as files under
DATA/update/files: PUT /update/files/<name> stores the body, GET /update/files/<name> downloads it.
"""
import json, os
from xml.sax.saxutils import escape
from server import route, DATA

ROOT = os.path.join(DATA, 'update')
RELEASES = os.path.join(ROOT, 'releases.json')


def load():
    if os.path.exists(RELEASES):
        with open(RELEASES) as f:
            return json.load(f)
    return {}


def version_key(number):
    return tuple(int(part) for part in number.split('.'))


@route('POST', '/update/release')
def publish(request):
    build = request.arg('build_type', '').lower()
    number = request.arg('number', '')
    if not build or not number:
        return 400, 'text/plain', 'build_type and number are needed'
    version_key(number)
    releases = load()
    releases.setdefault(build, []).append({'number': number, 'description': request.arg('description', ''),
                                           'url': request.arg('url', ''), 'lang': request.arg('lang', ''),
                                           'direct_download': request.arg('direct_download', '')})
    os.makedirs(ROOT, exist_ok=True)
    with open(RELEASES, 'w') as f:
        json.dump(releases, f, indent=1)
    return 200, 'text/plain', 'published %s %s' % (build, number)


@route('GET', '/update')
def check(request):
    installed = request.arg('version', '0.0.0.0')
    lang = request.arg('lang', '')
    candidates = [r for r in load().get(request.arg('build_type', '').lower(), []) if r['lang'] in ('', lang)]
    newest = max(candidates, key=lambda r: version_key(r['number']), default=None)
    if newest is None or version_key(newest['number']) < version_key(installed):
        newest = {'number': installed, 'description': '', 'url': '', 'lang': lang}
    body = '<versioninfo><versioncurrent>%s</versioncurrent></versioninfo>' % ''.join(
        '<%s>%s</%s>' % (tag, escape(newest.get(tag, '')), tag) for tag in ('number', 'description', 'url', 'lang', 'direct_download'))
    return 200, 'text/xml', body


FILES = os.path.join(ROOT, 'files')


def file_path(request):
    name = os.path.basename(request.path[len('/update/files/'):])
    return os.path.join(FILES, name) if name else None


@route('PUT', '/update/files/')
def put_file(request):
    path = file_path(request)
    if not path:
        return 400, 'text/plain', 'a file name is needed'
    os.makedirs(FILES, exist_ok=True)
    with open(path, 'wb') as f:
        f.write(request.body)
    return 200, 'text/plain', 'stored %s' % os.path.basename(path)


@route('GET', '/update/files/')
def get_file(request):
    path = file_path(request)
    if not path or not os.path.isfile(path):
        return 404, 'text/plain', 'no such file'
    with open(path, 'rb') as f:
        return 200, 'application/octet-stream', f.read()
