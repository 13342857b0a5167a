"""Stand-in for the report server that takes the install metric (UpdateMetricManager):
POST /metric with anonymous_id, version and build_type; each is kept in DATA/metric/installs.json.
GET /metric/installs lists them (JSON).
"""
import json, os
from server import route, DATA

ROOT = os.path.join(DATA, 'metric')
INSTALLS = os.path.join(ROOT, 'installs.json')


def load():
    if os.path.exists(INSTALLS):
        with open(INSTALLS) as f:
            return json.load(f)
    return []


@route('POST', '/metric')
def install(request):
    if not request.arg('version'):
        return 400, 'text/plain', 'version is needed'
    installs = load()
    installs.append({name: request.arg(name, '') for name in ('anonymous_id', 'version', 'build_type')})
    os.makedirs(ROOT, exist_ok=True)
    with open(INSTALLS, 'w') as f:
        json.dump(installs, f, indent=1)
    return 200, 'text/plain', 'taken'


@route('GET', '/metric/installs')
def installs(request):
    return 200, 'application/json', json.dumps(load())
