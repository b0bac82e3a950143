#!/usr/bin/env bash
# Builds the program and its tests and runs the tests (installs what is missing first).
set -euo pipefail
cd "$(dirname "$0")"
./prereqs.sh
# The code builds Windows paths (backslashes); Mono maps them.
export MONO_IOMAP=all
log=$(mktemp)
status=0
timeout 30m xvfb-run -a -s "-screen 0 1280x900x24" dotnet test tests/ZalriRia.Tests.csproj 2>&1 | tee "$log" || status=$?
summary=$(grep -Eo 'Failed: +[0-9]+, Passed: +[0-9]+' "$log" | tail -n 1 || true)
rm -f "$log"
if [ -n "$summary" ]; then
  failed=$(echo "$summary" | sed -E 's/Failed: +([0-9]+).*/\1/')
  passed=$(echo "$summary" | sed -E 's/.*Passed: +([0-9]+)/\1/')
  echo "tests: $passed passed, $failed failed"
fi
exit "$status"
