#!/usr/bin/env bash
# Builds, starts the program (scripts/start.sh) and runs the tests against it, then stops it.
set -euo pipefail
cd "$(dirname "$0")/.."
export PORT=${PORT:-8090}
export PRIVATO_URL=${PRIVATO_URL:-http://127.0.0.1:$PORT/}
bash scripts/start.sh
trap 'bash scripts/stop.sh' EXIT
rm -rf .run/test-results
status=0
dotnet test tests/PrivaTo.Tests.csproj -nologo --logger trx --results-directory .run/test-results "$@" || status=$?
python3 - <<'PY'
import glob, xml.etree.ElementTree as ET
passed = failed = 0
for path in glob.glob('.run/test-results/*.trx'):
    counters = ET.parse(path).getroot().find('.//{*}Counters')
    if counters is not None:
        passed += int(counters.get('passed', 0))
        failed += int(counters.get('failed', 0))
print(f"{passed} passed, {failed} failed")
PY
exit $status
