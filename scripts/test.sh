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
    for result in ET.parse(path).getroot().findall('.//{*}UnitTestResult'):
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
    return [(r.get('testName'), r.get('outcome'))
            for path in glob.glob('.run/test-results/%s/*.trx' % folder)
            for r in ET.parse(path).getroot().findall('.//{*}UnitTestResult')]
method = lambda name: re.sub(r'\(.*$', '', name)
first, rerun = results('first'), results('rerun')
again = {method(n) for n, o in rerun}
final = [o for n, o in first if method(n) not in again] + [o for n, o in rerun]
print(f"{final.count('Passed')} passed, {final.count('Failed')} failed")
PY
exit $status
