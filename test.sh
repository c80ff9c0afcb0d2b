#!/bin/sh
# Builds everything and runs all tests on Mono; needs a display (xvfb-run gives one).
set -e
cd "$(dirname "$0")"
dotnet build CarDemo.sln
cd tests/bin/Debug
MONO_IOMAP=all mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" Tests.dll -parallel none -noshadow
