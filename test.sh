#!/usr/bin/env bash
# Builds every part of CalsaLio and runs all tests under Mono (a display from Xvfb).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build CalsaLio.slnx -nologo -v q
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$runner" tests/CalsaLio.Tests/bin/Debug/net48/CalsaLio.Tests.dll -parallel none "$@"
