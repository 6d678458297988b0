#!/usr/bin/env bash
# Builds every part, starts the service stand-ins (root: TLS names), runs the tests under Mono
# and stops the stand-ins again.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Backend.slnx -nologo -v q
bash stubs/start.sh
trap 'bash stubs/stop.sh' EXIT
runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
status=0
mono "$runner" Tests/bin/Debug/net48/Tests.dll -parallel none -noshadow > /tmp/backend-tests.log 2>&1 || status=$?
cat /tmp/backend-tests.log
# the plain closing line: N passed, N failed
sed -nE 's/.*Total: ([0-9]+), Errors: ([0-9]+), Failed: ([0-9]+), Skipped: ([0-9]+).*/echo "$((\1-\2-\3-\4)) passed, $((\2+\3)) failed, \4 skipped"/p' /tmp/backend-tests.log | tail -1 | sh
exit $status
