#!/usr/bin/env bash
# Builds the library, the example and the tests, then runs the tests with xunit's console
# runner under Mono (inside Xvfb, for the WinForms control).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build example/Example.csproj -nologo -v q
dotnet build tests/Garlelio.Tests.csproj -nologo -v q
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Garlelio.Tests.dll -noshadow "$@"
