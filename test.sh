#!/usr/bin/env bash
# Installs what a new machine lacks, builds the solution and runs the xunit tests under Mono.
set -e
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete xvfb xauth >/dev/null
fi
dotnet build Monitoring.sln -c Release -nologo -v q
gcc -shared -fPIC -o BraviRa/bin/Release/libwinmm.so stubs/winmm/winmm.c # sound-device stand-in
RUNNER=$(find ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48 -name xunit.console.exe | head -1)
rc=0; mkdir -p tests/out
mono "$RUNNER" tests/bin/Release/Tests.dll -parallel none -xml tests/out/results.xml || rc=$?
sed -n 's/.* passed="\([0-9]*\)" failed="\([0-9]*\)".*/Tests: \1 passed, \2 failed/p' tests/out/results.xml | head -1
exit $rc
