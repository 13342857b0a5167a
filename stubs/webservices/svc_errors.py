"""Stand-in for the bug tracker's Scout page that error reports and feedback go to (BugReport):
POST /errors with ScoutUserName, ScoutProject, ScoutArea, Description, Extra, Email and ForceNewBug.
A report with the description of an open case is added to that case unless ForceNewBug=1; else it
opens a new case. Cases are kept in DATA/errors/cases.json. The answer is <Success>..</Success>, or
<Error>..</Error> when the user, project or description is missing.

GET /errors/cases lists the cases (JSON).
"""
import json, os
from xml.sax.saxutils import escape
from server import route, DATA

ROOT = os.path.join(DATA, 'errors')
CASES = os.path.join(ROOT, 'cases.json')


def load():
    if os.path.exists(CASES):
        with open(CASES) as f:
            return json.load(f)
    return []


@route('POST', '/errors')
def report(request):
    user, project = request.arg('ScoutUserName', ''), request.arg('ScoutProject', '')
    description = request.arg('Description', '')
    if not user or not project or not description:
        return 200, 'text/xml', '<Error>ScoutUserName, ScoutProject and Description are needed</Error>'
    occurrence = {'extra': request.arg('Extra', ''), 'email': request.arg('Email', '')}
    cases = load()
    case = None
    if request.arg('ForceNewBug', '0') != '1':
        case = next((c for c in cases if c['description'] == description and c['project'] == project), None)
    if case is None:
        case = {'id': len(cases) + 1, 'user': user, 'project': project, 'area': request.arg('ScoutArea', ''),
                'description': description, 'occurrences': []}
        cases.append(case)
    case['occurrences'].append(occurrence)
    os.makedirs(ROOT, exist_ok=True)
    with open(CASES, 'w') as f:
        json.dump(cases, f, indent=1)
    return 200, 'text/xml', '<Success>%s</Success>' % escape('Thank you. Your report is case %d.' % case['id'])


@route('GET', '/errors/cases')
def list_cases(request):
    return 200, 'application/json', json.dumps(load())
