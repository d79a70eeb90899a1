#!/bin/sh
# Builds both programs, the setupapi.dll stand-in and the tests, then runs the tests under Xvfb with the
# stand-ins of stubs/.
set -e
cd "$(dirname "$0")"
mkdir -p stubs/lib
gcc -shared -fPIC -Wall -o stubs/lib/libsetupapi.so stubs/setupapi.c
dotnet build tests/Tests.csproj
stubs/run xvfb-run -a mono tests/bin/Debug/net48/Tests.exe -noColor
