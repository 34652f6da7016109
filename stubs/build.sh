#!/bin/sh
# Builds the native stand-ins (see the comment at the top of each .c file) into the directory
# given as the first argument (default: the directory of this script). Put them next to
# valvilio.exe; valvilio.exe.config (from App.config) maps the Windows library names to them.
# Needs gcc and the packages libgl-dev, libx11-dev.
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here}
mkdir -p "$out"
CFLAGS="-shared -fPIC -O2 -Wall"
gcc $CFLAGS -o "$out/libwgl2glx.so" "$here/wgl2glx.c" -lGL -lX11
gcc $CFLAGS -o "$out/libcpstub.so" "$here/cpstub.c"
gcc $CFLAGS -o "$out/libkernel32stub.so" "$here/kernel32stub.c" -ldl
