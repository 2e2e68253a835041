#!/usr/bin/env bash
# Puts the stand-ins of stubs/ beside a built CodecInstaller.exe (folder given as $1), as the
# program finds them on Windows: TrID.exe with TrIDDefs.TRD and libshlwapi.so (for shlwapi.dll)
# beside the exe, and the regsvr32.exe stand-in where SpecialFolder.System + "\regsvr32.exe"
# points under Mono (the root folder).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dest=$1
cp "$here"/TrID/bin/Debug/net48/TrID.exe "$here"/TrID/bin/Debug/net48/TrIDDefs.TRD "$dest"/
gcc -shared -fPIC -o "$dest"/libshlwapi.so "$here"/shlwapi/shlwapi.c
if [ -d "$here"/regsvr32/bin/Debug/net48 ]; then
	cp "$here"/regsvr32/bin/Debug/net48/*.exe "$here"/regsvr32/bin/Debug/net48/*.dll "$dest"/ 2>/dev/null || true
	cp "$here"/regsvr32/bin/Debug/net48/*.exe "$here"/regsvr32/bin/Debug/net48/*.dll / 2>/dev/null \
		|| echo "note: / is not writable, so unregistering a filter from the program can't find regsvr32.exe" >&2
fi
