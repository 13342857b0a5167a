"""Stand-in for the product's online backup service (the API HttpConnect calls, under /api/1.0/)
and for the S3 store it hands out signed addresses to (/s3/). Accounts, OAuth consumers and
tokens, backup plans, the files of each plan and the stored objects are kept under
DATA/online/ (state.json and objects/).

Sign-in is OAuth 1.0 (HMAC-SHA1) as the client does it: POST /client gives a consumer key,
/oauth/request_token a request token, /oauth/authorize ties it to a user whose password hash
matches, /oauth/access_token trades it for an access token. Every other call must be signed
with the consumer and access token.

Licence keys and subscriptions are always refused. The storage quota of an account can only be
changed by a test: POST /api/admin/quota user_name=<name>&max_storage=<bytes>. /account answers
max_storage in MB and available_storage in bytes, as the client reads them.
The usage reports LogPlanInformationManager posts are kept under DATA/online/planinfo/.
The WebDAV upload folder (GARTELIX_WEBDAV_URL, default http://127.0.0.1:8752/dav, its files in
GARTELIX_WEBDAV_FILES, default DATA/webdav/dav) lets in the holder of an access token: its user
file (GARTELIX_WEBDAV_USERS, default DATA/online/webdav.users) is written here when a token is
issued. A file put there joins a share with POST /file/metadata and is fetched back from
/file/download/<file id>.
Share plans (Sharing Circles): POST/PUT /shareplan creates or updates one with its invitations
(recipients), GET /shareplan?share_name= gives its details, GET /shareplan/list_my_shares lists them.
"""
import base64, fnmatch, hashlib, hmac, json, os, re, secrets, time
from urllib.parse import quote
import server
from server import route, DATA

ROOT = os.path.join(DATA, 'online')
STATE = os.path.join(ROOT, 'state.json')
OBJECTS = os.path.join(ROOT, 'objects')
WEBDAV_URL = os.environ.get('GARTELIX_WEBDAV_URL', 'http://127.0.0.1:8752/dav')
WEBDAV_USERS = os.environ.get('GARTELIX_WEBDAV_USERS', os.path.join(ROOT, 'webdav.users'))
WEBDAV_FILES = os.environ.get('GARTELIX_WEBDAV_FILES', os.path.join(DATA, 'webdav', 'dav'))
API = '/api/1.0'
S3_SECRET = secrets.token_bytes(32)
DEFAULT_QUOTA = 2 * 1024 ** 3
# The S3 store answers in HTTP/1.1, and the client reads its status line ("HTTP/1.1 200 OK").
server.Handler.protocol_version = 'HTTP/1.1'


def load():
    if os.path.exists(STATE):
        with open(STATE) as f:
            return json.load(f)
    return {'consumers': {}, 'tokens': {}, 'users': {}}


def save(state):
    os.makedirs(ROOT, exist_ok=True)
    with open(STATE, 'w') as f:
        json.dump(state, f, indent=1)


def ok(**fields):
    return (200, 'application/json', json.dumps(dict(stat='ok', **fields)))


def fail(code, msg, **fields):
    return (200, 'application/json', json.dumps(dict(stat='fail', code=str(code), msg=msg, **fields)))


def enc(s):
    return quote(s, safe='-_.~')


def signature_ok(request, state, token_kind):
    """Checks the OAuth 1.0 HMAC-SHA1 signature over the oauth_* arguments; returns the token
    record (or {} when no token was needed), None when the request is not signed rightly."""
    q = request.query
    consumer = state['consumers'].get(q.get('oauth_consumer_key', ''))
    if consumer is None or 'oauth_signature' not in q:
        return None
    token = {}
    # A request that needs no token may still come signed with the one the client holds.
    if token_kind or q.get('oauth_token'):
        token = state['tokens'].get(q.get('oauth_token', ''))
        if token is None or token_kind and token['kind'] != token_kind:
            return None
    params = sorted((k, v) for k, v in q.items() if k.startswith('oauth_') and k != 'oauth_signature')
    url = 'http://%s%s' % (request.headers.get('Host'), request.path)
    base = '&'.join([request.method, enc(url), enc('&'.join('%s=%s' % (enc(k), enc(v)) for k, v in params))])
    key = '%s&%s' % (enc(consumer), enc(token.get('secret', '')))
    expected = base64.b64encode(hmac.new(key.encode(), base.encode(), hashlib.sha1).digest()).decode()
    return token if hmac.compare_digest(expected, q['oauth_signature']) else None


def signed_user(request, state):
    """The user of a request signed with an access token, or None."""
    token = signature_ok(request, state, 'access')
    return state['users'].get(token['user']) if token else None


def not_signed():
    return fail(202, 'Authentication is required')


# ---- S3 side -------------------------------------------------------------------------------
def s3_url(request, method, key, seconds=3600):
    expires = str(int(time.time()) + seconds)
    sig = hmac.new(S3_SECRET, ('%s\n%s\n%s' % (method, key, expires)).encode(), hashlib.sha256).hexdigest()
    return 'http://%s/s3/%s?Expires=%s&Signature=%s' % (request.headers.get('Host'), key, expires, sig)


def s3_check(request, method):
    key = request.path[len('/s3/'):]
    expires, sig = request.query.get('Expires', '0'), request.query.get('Signature', '')
    good = hmac.new(S3_SECRET, ('%s\n%s\n%s' % (method, key, expires)).encode(), hashlib.sha256).hexdigest()
    if not hmac.compare_digest(good, sig) or int(expires) < time.time() or not re.fullmatch(r'[0-9a-f]{32}', key):
        return None
    return os.path.join(OBJECTS, key)


def s3_error(status, code):
    return (status, 'application/xml', '<?xml version="1.0" encoding="UTF-8"?><Error><Code>%s</Code></Error>' % code)


@route('PUT', '/s3/')
def s3_put(request):
    path = s3_check(request, 'PUT')
    if path is None:
        return s3_error(403, 'SignatureDoesNotMatch')
    if request.headers.get('x-amz-acl') not in ('private', 'public-read'):
        return s3_error(400, 'InvalidArgument')
    os.makedirs(OBJECTS, exist_ok=True)
    with open(path, 'wb') as f:
        f.write(request.body)
    return (200, 'text/plain', '', {'ETag': '"%s"' % hashlib.md5(request.body).hexdigest()})


@route('GET', '/s3/')
def s3_get(request):
    path = s3_check(request, 'GET')
    if path is None:
        return s3_error(403, 'SignatureDoesNotMatch')
    if not os.path.exists(path):
        return s3_error(404, 'NoSuchKey')
    with open(path, 'rb') as f:
        return (200, 'application/octet-stream', f.read())


def object_key(user, plan, path, kind):
    return hashlib.md5(('%s\n%s\n%s\n%s' % (user, plan, path, kind)).encode()).hexdigest()


def remove_object(key):
    path = os.path.join(OBJECTS, key)
    if os.path.exists(path):
        os.remove(path)


def used_storage(user):
    total = 0
    for plan in user.get('plans', {}).values():
        total += sum(f['file_size'] + f['metadata_length'] for f in plan['files'].values())
    return total


# ---- sign-in -------------------------------------------------------------------------------
@route('POST', API + '/client')
def register_client(request):
    state = load()
    key, secret = secrets.token_hex(16), secrets.token_hex(16)
    state['consumers'][key] = secret
    save(state)
    return ok(consumer_key=key, consumer_secret=secret)


@route('POST', API + '/oauth/request_token')
def request_token(request):
    state = load()
    if signature_ok(request, state, None) is None:
        return (401, 'text/plain', 'oauth_problem=signature_invalid')
    token, secret = secrets.token_hex(16), secrets.token_hex(16)
    state['tokens'][token] = {'kind': 'request', 'secret': secret, 'user': None}
    save(state)
    return (200, 'text/plain', 'oauth_token=%s&oauth_token_secret=%s' % (token, secret))


@route('POST', API + '/oauth/authorize')
def authorize(request):
    state = load()
    token = state['tokens'].get(request.arg('data[oauth][token]', ''))
    name = request.arg('data[oauth][name]', '')
    user = state['users'].get(name)
    if token is None:
        return fail(219, 'Unknown token')
    if user is None:
        return fail(200, 'Unknown user name %s' % name)
    if user['password'].lower() != request.arg('data[oauth][password]', '').lower():
        return fail(201, 'Incorrect password')
    if token['kind'] == 'access' and token['user'] != name:
        return fail(219, 'The token belongs to another user')
    token['user'] = name
    save(state)
    return ok(user_name=name)


@route('POST', API + '/oauth/access_token')
def access_token(request):
    state = load()
    request_record = signature_ok(request, state, 'request')
    if request_record is None or not request_record['user']:
        return (401, 'text/plain', 'oauth_problem=token_rejected')
    del state['tokens'][request.query['oauth_token']]
    token, secret = secrets.token_hex(16), secrets.token_hex(16)
    state['tokens'][token] = {'kind': 'access', 'secret': secret, 'user': request_record['user']}
    save(state)
    write_webdav_users(state)
    return (200, 'text/plain', 'oauth_token=%s&oauth_token_secret=%s' % (token, secret))


def write_webdav_users(state):
    """The WebDAV folder lets in md5(token) with password md5(token + secret), as the client
    sends them (Encryptor.HashFromString, lower case)."""
    md5 = lambda s: hashlib.md5(s.encode('utf-8')).hexdigest()
    lines = ['%s:%s' % (md5(t), md5(t + r['secret'])) for t, r in state['tokens'].items() if r['kind'] == 'access']
    os.makedirs(os.path.dirname(WEBDAV_USERS), exist_ok=True)
    with open(WEBDAV_USERS, 'w') as f:
        f.write('\n'.join(lines) + '\n')


@route('POST', API + '/user/login')
def login(request):
    state = load()
    if signature_ok(request, state, None) is None:
        return not_signed()
    user = state['users'].get(request.arg('user_name', ''))
    if user is None or user['password'].lower() != request.arg('password', '').lower():
        return fail(201, 'Incorrect user name or password')
    return ok(user_name=request.arg('user_name'))


@route('POST', API + '/user/email/preferences')
def email_preferences(request):
    state = load()
    user = signed_user(request, state)
    if user is None:
        return not_signed()
    user['keep_updated'] = request.arg('keep_updated') == '1'
    save(state)
    return ok()


@route('POST', API + '/user')
def create_user(request):
    state = load()
    if signature_ok(request, state, None) is None:
        return not_signed()
    name, email = request.arg('user_name', ''), request.arg('email', '')
    if not re.fullmatch(r'[A-Za-z0-9_.@-]{4,255}', name):
        return fail(217, ''.join(sorted(set(re.sub(r'[A-Za-z0-9_.@-]', '', name)))) or 'too short')
    if name in state['users']:
        return fail(204, 'User name not available', suggested_name=name + str(len(state['users'])))
    if any(u['email'].lower() == email.lower() for u in state['users'].values()):
        return fail(211, 'Email address already registered')
    state['users'][name] = {'user_name': name, 'password': request.arg('password', ''), 'email': email,
                            'first_name': request.arg('first_name', ''), 'last_name': request.arg('last_name', ''),
                            'max_storage': DEFAULT_QUOTA, 'plans': {}}
    save(state)
    return ok(user_name=name)


@route('GET', API + '/user')
def user_info(request):
    state = load()
    user = signed_user(request, state)
    if user is None:
        return not_signed()
    name = request.arg('user_name', '')
    if state['users'].get(name) is not user:
        return fail(202, 'Not your account')
    return ok(user_name=name, first_name=user['first_name'], last_name=user['last_name'], emails=[user['email']])


@route('GET', API + '/util/echo')
def echo(request):
    return ok()


@route('GET', API + '/util/get_conf')
def get_conf(request):
    host = 'http://%s' % request.headers.get('Host')
    return ok(conf=[{'name': 'api_base_url', 'value': host + '/api'},
                    {'name': 'file_upload_url', 'value': WEBDAV_URL},
                    {'name': 'web_domain', 'value': host},
                    {'name': 'gallery_base_url', 'value': host + '/share'}])


@route('*', API + '/account')
def account(request):
    state = load()
    user = signed_user(request, state)
    if user is None:
        return not_signed()
    if request.method != 'GET':
        return fail(401, 'Licence keys are not accepted')
    return ok(max_storage=str(user['max_storage'] // 1024 ** 2), available_storage=str(max(0, user['max_storage'] - used_storage(user))))


@route('POST', '/api/admin/quota')
def set_quota(request):
    state = load()
    state['users'][request.arg('user_name')]['max_storage'] = int(request.arg('max_storage'))
    save(state)
    return ok()


# ---- shared files (uploaded over WebDAV) ---------------------------------------------------
@route('*', API + '/file/metadata')
def share_file_metadata(request):
    state = load()
    user = signed_user(request, state)
    if user is None:
        return not_signed()
    file_id = request.arg('file_id', '')
    if not re.fullmatch(r'[0-9a-f]{32}', file_id) or not os.path.exists(os.path.join(WEBDAV_FILES, file_id)):
        return fail(501, 'The file has not been uploaded')
    share = user.setdefault('shares', {}).setdefault(request.arg('share_name', ''), {})
    share[file_id] = {k: request.arg(k, '') for k in ('file_name', 'file_size', 'mime_type', 'metadata', 'modify_date')}
    save(state)
    return ok(id=file_id)


@route('GET', API + '/file/download/')
def share_file_download(request):
    state = load()
    user = signed_user(request, state)
    if user is None:
        return not_signed()
    file_id = request.path.rsplit('/', 1)[-1]
    record = next((s[file_id] for s in user.get('shares', {}).values() if file_id in s), None)
    if record is None:
        return (404, 'text/plain', 'No such shared file')
    with open(os.path.join(WEBDAV_FILES, file_id), 'rb') as f:
        return (200, record['mime_type'] or 'application/octet-stream', f.read())


# ---- backup plans --------------------------------------------------------------------------
def plan_call(request, need_plan=True):
    """(state, user, plan or None, error response or None) of a signed plan call."""
    state = load()
    user = signed_user(request, state)
    if user is None:
        return state, None, None, not_signed()
    plan = user['plans'].get(request.arg('backup_name', ''))
    if need_plan and plan is None:
        return state, user, None, fail(311, 'No such backup plan')
    return state, user, plan, None


PLAN_FIELDS = ('plan_id', 'secure', 'plan_rules', 'plan_jim', 'plan_readme', 'destination_type', 'email')


@route('POST', API + '/backupplan/create')
def plan_create(request):
    state, user, plan, error = plan_call(request, False)
    if error:
        return error
    name = request.arg('backup_name', '')
    if not name.strip() or '/' in name or '\\' in name:
        return fail(313, 'Illegal backup plan name')
    if plan is not None:
        return fail(312, 'A backup plan of that name exists')
    user['plans'][name] = dict({k: request.arg(k, '') for k in PLAN_FIELDS}, active=True, files={}, information={})
    save(state)
    return ok(backup_name=name)


@route('POST', API + '/backupplan/modify')
def plan_modify(request):
    state, user, plan, error = plan_call(request)
    if error:
        return error
    for k in PLAN_FIELDS:
        if request.arg(k):
            plan[k] = request.arg(k)
    save(state)
    return ok()


@route('POST', API + '/backupplan/reactivate')
def plan_reactivate(request):
    state, user, plan, error = plan_call(request)
    if error:
        return error
    plan['active'] = True
    save(state)
    return ok()


@route('POST', API + '/backupplan/status')
@route('POST', API + '/backupplan/information')
def plan_information(request):
    state, user, plan, error = plan_call(request)
    if error:
        return error
    plan['information'].update({k: v for k, v in request.form.items() if k != 'backup_name'})
    if plan['information'].get('status') == 'Removed':
        plan['active'] = False
    save(state)
    return ok()


@route('DELETE', API + '/backupplan')
def plan_remove(request):
    state, user, plan, error = plan_call(request)
    if error:
        return error
    for f in plan['files'].values():
        remove_object(f['file_key'])
        remove_object(f['meta_key'])
    remove_object(manifest_key(user, request))
    del user['plans'][request.arg('backup_name')]
    save(state)
    return ok()


@route('GET', API + '/backupplan/list')
def plan_list(request):
    state, user, plan, error = plan_call(request, False)
    if error:
        return error
    everything = request.arg('include_inactive') == '1'
    return ok(backups=[{'backup_name': n} for n, p in sorted(user['plans'].items()) if p['active'] or everything])


def summary(plan):
    return dict(plan_readme=plan['plan_readme'], plan_rules=plan['plan_rules'], plan_jim=plan['plan_jim'],
                total_count=str(len(plan['files'])))


@route('GET', API + '/backupplan/summary')
def plan_summary(request):
    state, user, plan, error = plan_call(request)
    return error or ok(**summary(plan))


def manifest_key(user, request):
    return object_key(user['user_name'], request.arg('backup_name'), '', 'manifest')


@route('GET', API + '/backupplan/details')
def plan_details(request):
    state, user, plan, error = plan_call(request)
    if error:
        return error
    if not plan.get('manifest'):
        return fail(314, 'The plan has no manifest yet')
    return ok(s3_sqlite_url=s3_url(request, 'GET', manifest_key(user, request)), **summary(plan))


@route('POST', API + '/backupplan/manifest')
def plan_manifest(request):
    state, user, plan, error = plan_call(request)
    if error:
        return error
    plan['manifest'] = {'length': request.arg('length'), 'checksum': request.arg('checksum')}
    save(state)
    return ok(s3_sqlite_url=s3_url(request, 'PUT', manifest_key(user, request)), x_amz_acl='private')


# ---- files of a plan -----------------------------------------------------------------------
def store_urls(request, record, method, meta=True, data=True):
    urls = {}
    if data:
        urls['s3_file_url'] = s3_url(request, method, record['file_key'])
    if meta:
        urls['s3_meta_url'] = s3_url(request, method, record['meta_key'])
    return urls


@route('POST', API + '/backupfile/create')
def file_create(request):
    state, user, plan, error = plan_call(request)
    if error:
        return error
    path = request.arg('file_full_path', '')
    old = plan['files'].get(path, {'file_size': 0, 'metadata_length': 0})
    size, meta_length = int(request.arg('file_size', '0')), int(request.arg('metadata_length', '0'))
    if used_storage(user) - old['file_size'] - old['metadata_length'] + size + meta_length > user['max_storage']:
        return fail(2003, 'The account has no room for this file')
    user_key = user['user_name'] + '\n' + request.arg('backup_name')
    # Objects of its own: an older version the client renamed away keeps its content.
    created = secrets.token_hex(8)
    plan['files'][path] = {'file_size': size, 'metadata_length': meta_length,
                           'metadata_checksum': request.arg('metadata_checksum', ''),
                           'store_location': request.arg('store_location', ''),
                           'encrypted': request.arg('encrypted') == '1', 'uploaded': False,
                           'file_key': object_key(user_key, path, created, 'file'),
                           'meta_key': object_key(user_key, path, created, 'meta')}
    save(state)
    return ok(x_amz_acl='private', **store_urls(request, plan['files'][path], 'PUT'))


@route('POST', API + '/backupfile/update')
def file_update(request):
    state, user, plan, error = plan_call(request)
    if error:
        return error
    record = plan['files'].get(request.arg('file_full_path', ''))
    if record is None:
        return fail(301, 'No such file in the plan')
    record['metadata_length'] = int(request.arg('metadata_length', '0'))
    record['metadata_checksum'] = request.arg('metadata_checksum', '')
    record['deleted'] = request.arg('deleted') == '1'
    save(state)
    return ok(x_amz_acl='private', **store_urls(request, record, 'PUT', data=False))


@route('GET', API + '/backupfile/metadata')
def file_metadata(request):
    state, user, plan, error = plan_call(request)
    if error:
        return error
    record = plan['files'].get(request.arg('file_full_path', ''))
    if record is None or not os.path.exists(os.path.join(OBJECTS, record['meta_key'])):
        return fail(301, 'No such file in the plan')
    return ok(**store_urls(request, record, 'GET'))


@route('POST', API + '/backupfile/notify')
def file_notify(request):
    state, user, plan, error = plan_call(request)
    if error:
        return error
    record = plan['files'].get(request.arg('file_full_path', ''))
    if record is None:
        return fail(301, 'No such file in the plan')
    if request.arg('successful') != '1':
        remove_object(record['file_key'])
        del plan['files'][request.arg('file_full_path')]
        save(state)
        return ok()
    if not os.path.exists(os.path.join(OBJECTS, record['file_key'])):
        return fail(301, 'The file never arrived in the store')
    record['uploaded'] = True
    save(state)
    return ok()


@route('POST', API + '/backupfile/rename')
def file_rename(request):
    state, user, plan, error = plan_call(request)
    if error:
        return error
    record = plan['files'].pop(request.arg('file_full_path', ''), None)
    if record is None:
        return fail(301, 'No such file in the plan')
    plan['files'][request.arg('new_file_full_path')] = record
    save(state)
    return ok()


@route('DELETE', API + '/backupfile')
def file_delete(request):
    state, user, plan, error = plan_call(request)
    if error:
        return error
    path = request.arg('file_full_path', '')
    record = plan['files'].get(path)
    if record is None:
        return fail(301, 'No such file in the plan')
    remove_object(record['file_key'])
    record['file_size'] = 0
    if request.arg('delete_metadata') == '1':
        remove_object(record['meta_key'])
        del plan['files'][path]
    save(state)
    return ok()


@route('GET', API + '/backupfile/list')
def file_list(request):
    """Pages of 100 names after start_index (an index into the sorted matches)."""
    state, user, plan, error = plan_call(request)
    if error:
        return error
    search = request.arg('search', '')
    names = sorted(p for p in plan['files'] if not search or fnmatch.fnmatchcase(p, search))
    start = int(request.arg('start_index') or 0)
    page = names[start:start + 100]
    return ok(file_list=[{'file_full_path': p} for p in page], file_count=str(len(page)),
              start_index=str(start + len(page)))


# ---- usage reports (LogPlanInformationManager) ----------------------------------------------
@route('POST', '/planinfo')
def plan_information_report(request):
    """Keeps the report (XML fragments, values as the client wrote them) per user id and
    answers how many records it holds: the install and each Plan."""
    report = request.arg('planInformation', '')
    match = re.search(r'<UserID>([^<]*)</UserID>', report)
    if match is None:
        return (400, 'text/plain', 'No UserID in the report')
    user_id = re.sub(r'[^A-Za-z0-9-]', '_', match.group(1)) or 'anonymous'
    folder = os.path.join(ROOT, 'planinfo')
    os.makedirs(folder, exist_ok=True)
    with open(os.path.join(folder, user_id + '.xml'), 'w') as f:
        f.write(report)
    return (200, 'text/plain', 'Success queries: %d' % (1 + len(re.findall(r'<Plan\b', report))))


# ---- share plans (Sharing Circles) ---------------------------------------------------------
# A share plan is created with its invitations (POST/PUT /shareplan: share_name, recipients,
# share_subject, share_message); its owner lists and reads it back.
def share_call(request):
    state = load()
    user = signed_user(request, state)
    return state, user, (None if user is None else user.setdefault('shares', {}))


@route('*', API + '/shareplan')
def share_plan(request):
    state, user, shares = share_call(request)
    if user is None:
        return not_signed()
    name = request.arg('share_name', '')
    if request.method == 'GET':
        share = shares.get(name)
        return ok(share_details=share) if share else fail(404, 'No such share')
    if request.method not in ('POST', 'PUT') or (request.method == 'POST') == (name in shares):
        return fail(409, 'Share exists' if name in shares else 'No such share')
    share = shares.setdefault(name, {'recipients': []})
    share.update({k: request.arg(k, share.get(k, '')) for k in ('share_subject', 'share_message', 'description', 'is_public', 'share_perm')})
    share['recipients'] += [r for r in request.arg('recipients', '').split(',') if r and r not in share['recipients']]
    save(state)
    return ok()


@route('GET', API + '/shareplan/list_my_shares')
def list_my_shares(request):
    state, user, shares = share_call(request)
    if user is None:
        return not_signed()
    created = request.arg('created') == 'true'
    return ok(shares=[{'share_name': n, 'share_owner': user['user_name']} for n in sorted(shares) if created])

