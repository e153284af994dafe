#!/usr/bin/env bash
# Builds, starts the program (scripts/start.sh) and runs the tests against it, then stops it.
set -euo pipefail
cd "$(dirname "$0")/.."
export PORT=${PORT:-8090}
export PRIVATO_URL=${PRIVATO_URL:-http://127.0.0.1:$PORT/}
bash scripts/start.sh
trap 'bash scripts/stop.sh' EXIT
dotnet test tests/PrivaTo.Tests.csproj -nologo "$@"
