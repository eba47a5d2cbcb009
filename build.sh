#!/usr/bin/env bash
# Builds the native stand-ins and every project; "./build.sh test" then runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p build/native
gcc -shared -fPIC -O2 -Wall -o build/native/libUSBBulk.so stubs/USBBulk/usbbulk.c
gcc -shared -fPIC -O2 -Wall -o build/native/libptyshim.so stubs/ptyshim/ptyshim.c -ldl
dotnet build ObleTia.slnx -nologo -v q
# Mono finds the driver stand-in beside each Renrozo.dll.
find . -path '*/bin/*' -name Renrozo.dll -execdir cp "$PWD/build/native/libUSBBulk.so" . \;
if [ "${1:-}" = test ]; then
  packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
  xvfb-run -a -s "-screen 0 1280x1024x24" env LD_PRELOAD="$PWD/build/native/libptyshim.so" \
    mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -noshadow
fi
