#!/bin/sh
# Builds the stand-ins for the native engines TwinWater.dll, TwinSWMM.dll and TwinMSX.dll as
# Linux shared objects under the names the program loads (AppHome/Bin/<name>.dll), each with its
# own name as soname, so that the DllImport("<name>.dll") calls resolve to the loaded library.
# Usage: build.sh <output folder>   (default: ./Bin next to this script)
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here/Bin}
mkdir -p "$out"
flags="-shared -fPIC -O2 -Wall -Wno-format-truncation -fvisibility=hidden"
gcc $flags -o "$out/TwinWater.dll" "$here/twinwater.c" -Wl,-soname,TwinWater.dll -lm
gcc $flags -o "$out/TwinSWMM.dll" "$here/twinswmm.c" -Wl,-soname,TwinSWMM.dll
gcc $flags -o "$out/TwinMSX.dll" "$here/twinmsx.c" -Wl,-soname,TwinMSX.dll -L"$out" -l:TwinWater.dll -Wl,-rpath,'$ORIGIN'
echo "Engine stand-ins built in $out"
