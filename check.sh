#!/bin/sh
# Builds both programs and the tests, then runs the tests under Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj
xvfb-run -a mono tests/bin/Debug/net48/Tests.exe -noColor
