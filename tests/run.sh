#!/usr/bin/env bash
# Builds everything and runs all tests on a clean checkout. It first installs and starts what the
# tests need that a test cannot start itself (MariaDB and PostgreSQL); the tests start moto's S3
# server and the stand-ins in stubs/ on their own.
set -euo pipefail
cd "$(dirname "$0")/.."
# moto_server comes with the image's Python (pyenv); make sure its shims are on PATH.
if [ -d "$HOME/.pyenv/shims" ]; then export PATH="$HOME/.pyenv/shims:$PATH"; fi
bash tests/setup-databases.sh
log=$(mktemp)
set +e
dotnet test garvoTor.Discovery.slnx 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
set -e
# The plain closing line: "N passed, N failed".
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' "$log" | tail -1
exit "$status"
