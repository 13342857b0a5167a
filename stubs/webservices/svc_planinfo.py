"""Stand-in for the product's plan-information log (LogPlanInformationManager): POST /planinfo with the form
field planInformation, a run of XML elements without a root (<UserID/><OS/>..<PlanCount/> then one <Plan .../>
a plan, its figures in attributes). The last report of each UserID is kept in DATA/planinfo/reports.json,
its fields and each plan's attributes; the answer is "Success queries: <n>" with n the plans stored, or an <Error>
when the XML does not read or has no UserID.

GET /planinfo lists the reports (JSON).
"""
import json, os
import xml.etree.ElementTree as ET
from server import route, DATA

ROOT = os.path.join(DATA, 'planinfo')
REPORTS = os.path.join(ROOT, 'reports.json')


def load():
    if os.path.exists(REPORTS):
        with open(REPORTS) as f:
            return json.load(f)
    return {}


def fields(element):
    return {child.tag: (child.text or '') for child in element if child.tag != 'Plan'}


@route('POST', '/planinfo')
def log_plans(request):
    try:
        root = ET.fromstring('<report>%s</report>' % request.arg('planInformation', ''))
    except ET.ParseError as e:
        return 200, 'text/plain', '<Error>%s</Error>' % e
    report = fields(root)
    if not report.get('UserID'):
        return 200, 'text/plain', '<Error>UserID is needed</Error>'
    report['Plans'] = [dict(plan.attrib) for plan in root.iter('Plan')]
    reports = load()
    reports[report['UserID']] = report
    os.makedirs(ROOT, exist_ok=True)
    with open(REPORTS, 'w') as f:
        json.dump(reports, f, indent=1)
    return 200, 'text/plain', 'Success queries: %d' % len(report['Plans'])


@route('GET', '/planinfo')
def list_reports(request):
    return 200, 'application/json', json.dumps(load())
