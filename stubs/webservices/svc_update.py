"""Stand-in for the product's update check (UpdateManager): GET /update?version=<installed>&build_type=
<build>&lang=<culture>&proc_type=<x86|x64>. The releases it knows are kept in DATA/update/releases.json,
one list a build type; the answer is the newest release of the asker's build type and language (or of
any language) as <versioninfo><versioncurrent><number/><description/><url/><lang/></versioncurrent>
</versioninfo>, or the asker's own version when there is none.

A release is published with   POST /update/release   build_type=..&number=1.2.0.0&description=..&url=..[&lang=..]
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
                                           'url': request.arg('url', ''), 'lang': request.arg('lang', '')})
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
        '<%s>%s</%s>' % (tag, escape(newest[tag]), tag) for tag in ('number', 'description', 'url', 'lang'))
    return 200, 'text/xml', body
