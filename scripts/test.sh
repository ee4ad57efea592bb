#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono against a fresh private PostgreSQL.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/db.sh
export MONO_IOMAP=all
dotnet build Backend.sln
dotnet test tests/Backend.Tests.csproj --no-build
