#!/usr/bin/env bash
# Builds the solution, starts it all on 127.0.0.1 (scripts/start.sh: a fresh private PostgreSQL,
# the knowledge-base stand-in and the web app) and runs the tests under Mono; stops it afterwards.
set -euo pipefail
cd "$(dirname "$0")/.."
export RUN_DIR=${RUN_DIR:-${TMPDIR:-/tmp}/backend-run} MONO_IOMAP=all
export API_URL=http://127.0.0.1:${API_PORT:-8080}/
trap 'bash scripts/start.sh stop' EXIT
bash scripts/start.sh
dotnet test tests/Backend.Tests.csproj --no-build
