#!/usr/bin/env bash
# Builds everything and runs the tests: installs what they need, starts the backend, runs them.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/setup.sh
DORRIDEX_FRESH=1 bash scripts/backend.sh
trap 'bash scripts/backend.sh stop' EXIT
dotnet build example/Example.csproj -nologo -v q
dotnet test tests/Dorridex.Tests.csproj -nologo --blame-hang-timeout 5m --logger "console;verbosity=normal"
