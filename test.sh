#!/usr/bin/env bash
# Builds the project and the stand-ins for Windows-only parts, then runs every test on Mono under
# Xvfb. Extra arguments go to dotnet test (e.g. --filter).
set -euo pipefail
cd "$(dirname "$0")"
make -s -C stubs/native
export LD_LIBRARY_PATH="$PWD/stubs/native/out${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export MONO_IOMAP=all
exec xvfb-run -a dotnet test Garvanex.slnx "$@"
