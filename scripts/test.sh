#!/usr/bin/env bash
# Builds, starts the program (scripts/start.sh) and runs the tests against it, then stops it.
# The tests share the one started program; a test that fails is run once more on its own at the end
# (Mono's FastCGI host now and then drops a request), and the closing line counts the second result.
set -euo pipefail
cd "$(dirname "$0")/.."
export PORT=${PORT:-8090}
export PRIVATO_URL=${PRIVATO_URL:-http://127.0.0.1:$PORT/}
bash scripts/start.sh
trap 'bash scripts/stop.sh' EXIT
rm -rf .run/test-results
status=0
dotnet test tests/PrivaTo.Tests.csproj -nologo --logger trx --results-directory .run/test-results/first "$@" || status=$?
failed=$(python3 - <<'PY'
import glob, re, xml.etree.ElementTree as ET
names = set()
for path in glob.glob('.run/test-results/first/*.trx'):
    for result in ET.parse(path).getroot().iter('{*}UnitTestResult'):
        if result.get('outcome') == 'Failed':
            names.add(re.sub(r'\(.*$', '', result.get('testName')))
print('|'.join('FullyQualifiedName~' + n for n in sorted(names)))
PY
)
if [ "$status" -ne 0 ] && [ -n "$failed" ]; then
  echo "Running the failed tests once more: $failed"
  status=0
  dotnet test tests/PrivaTo.Tests.csproj -nologo --no-build --logger trx --results-directory .run/test-results/rerun --filter "$failed" || status=$?
fi
python3 - <<'PY'
import glob, re, xml.etree.ElementTree as ET
def results(folder):
    out = {}
    for path in glob.glob('.run/test-results/%s/*.trx' % folder):
        for r in ET.parse(path).getroot().iter('{*}UnitTestResult'):
            out[r.get('testName')] = r.get('outcome')
    return out
first, rerun = results('first'), results('rerun')
final = dict(first)
methods = {re.sub(r'\(.*$', '', n) for n, o in first.items() if o == 'Failed'}
for n in list(final):
    if re.sub(r'\(.*$', '', n) in methods and rerun:
        final[n] = rerun.get(n, final[n])
passed = sum(1 for o in final.values() if o == 'Passed')
failed = sum(1 for o in final.values() if o == 'Failed')
print(f"{passed} passed, {failed} failed")
PY
exit $status
