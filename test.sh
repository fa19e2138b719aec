#!/usr/bin/env bash
# Builds the whole product, the native stand-ins in stubs/ too, and runs the tests under Xvfb with
# the USB stand-in first on LD_LIBRARY_PATH.
set -euo pipefail
cd "$(dirname "$0")"
make -C stubs -s
dotnet build Gartavia.slnx -v q -nologo
export LD_LIBRARY_PATH="$PWD/stubs/build${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" MONO_IOMAP=all
xvfb-run -a dotnet test Gartavia.slnx --no-build
