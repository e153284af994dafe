#!/usr/bin/env bash
# Stops what scripts/start.sh started.
cd "$(dirname "$0")/.."
RUN=${RUNDIR:-$PWD/.run}
for f in nginx fastcgi db; do
  if [ -f "$RUN/$f.pid" ]; then kill "$(cat "$RUN/$f.pid")" 2>/dev/null || true; rm -f "$RUN/$f.pid"; fi
done
sleep 1
