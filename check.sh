#!/bin/sh
# Builds both programs and the tests, then runs the tests under Xvfb with the stand-ins of stubs/.
set -e
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj
stubs/run xvfb-run -a mono tests/bin/Debug/net48/Tests.exe -noColor
