#!/usr/bin/env bash
# Starts the program, building it first: ./start.sh [file]
set -euo pipefail
args=()
for arg in "$@"; do args+=("$(realpath -m "$arg")"); done
cd "$(dirname "$0")"
./prereqs.sh
dotnet build ZalriRia.csproj -nologo -v q
# The code builds Windows paths (backslashes); Mono maps them.
export MONO_IOMAP=all
exe=bin/Debug/net48/ZalriRia.exe
if [ -n "${DISPLAY:-}" ]; then
  exec mono "$exe" "${args[@]}"
else
  exec xvfb-run -a -s "-screen 0 1280x900x24" mono "$exe" "${args[@]}"
fi
