"""Stand-in for the share site's RSS feeds, at the address the online service's get_conf hands out
as gallery_base_url (<host>/share; ConfigManager.Gallery_Base_Url): GET /share/rss/<owner>/<share>
lists a share's items as RSS 2.0, each with its enclosure (url, type, length) and the site's own
elements tags (comma separated), ratings (stars), uploaddate and prethumb (thumbnail address),
which RssReader reads. The items are kept in DATA/share/feeds.json.

An item is put in a share with   POST /share/item   owner=..&share=..&name=a.jpg&type=image/jpeg
&length=<bytes>[&tags=family,beach][&ratings=4][&uploaddate=<date, e.g. 2026-12-01T10:00:00>]
"""
import json, os
from urllib.parse import quote, unquote_plus
from xml.sax.saxutils import escape
from server import route, DATA

ROOT = os.path.join(DATA, 'share')
FEEDS = os.path.join(ROOT, 'feeds.json')


def load():
    try:
        with open(FEEDS) as f:
            return json.load(f)
    except FileNotFoundError:
        return {}


@route('POST', '/share/item')
def add_item(request):
    feeds = load()
    item = {k: request.arg(k, '') for k in ('name', 'type', 'length', 'tags', 'ratings', 'uploaddate')}
    feeds.setdefault(request.arg('owner', ''), {}).setdefault(request.arg('share', ''), []).append(item)
    os.makedirs(ROOT, exist_ok=True)
    with open(FEEDS, 'w') as f:
        json.dump(feeds, f, indent=1)
    return (200, 'text/plain', 'ok')


@route('GET', '/share/rss/')
def feed(request):
    parts = [unquote_plus(p) for p in request.path.split('/')[3:]]
    if len(parts) != 2:
        return (404, 'text/plain', 'No such share')
    owner, share = parts
    host = 'http://%s' % request.headers.get('Host')
    items = []
    for item in load().get(owner, {}).get(share, []):
        url = '%s/share/files/%s/%s/%s' % (host, quote(owner), quote(share), quote(item['name']))
        items.append('<item><title>%s</title><link>%s</link>'
                     '<enclosure url="%s" type="%s" length="%s"/>'
                     '<tags>%s</tags><ratings>%s</ratings><uploaddate>%s</uploaddate><prethumb>%s</prethumb></item>'
                     % tuple(escape(v, {'"': '&quot;'}) for v in (item['name'], url, url, item['type'], item['length'],
                                                                   item['tags'], item['ratings'], item['uploaddate'],
                                                                   url + '?thumb=100')))
    body = ('<?xml version="1.0" encoding="utf-8"?><rss version="2.0"><channel><title>%s</title><link>%s</link>%s'
            '</channel></rss>' % (escape(share), escape(host), ''.join(items)))
    return (200, 'application/rss+xml', body)
