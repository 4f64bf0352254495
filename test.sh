#!/usr/bin/env bash
# Installs what a new machine lacks, builds the solution and runs the xunit tests under Mono.
set -e
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete xvfb xauth >/dev/null
fi
dotnet build Monitoring.sln -c Release -nologo -v q
RUNNER=$(find ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48 -name xunit.console.exe | head -1)
mono "$RUNNER" tests/bin/Release/Tests.dll -parallel none
