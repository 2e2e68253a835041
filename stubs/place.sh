#!/usr/bin/env bash
# Puts the stand-ins of stubs/ beside a built CodecInstaller.exe (folder given as $1), as the
# program finds them on Windows: TrID.exe with TrIDDefs.TRD and libshlwapi.so (for shlwapi.dll)
# beside the exe, and the regsvr32.exe stand-in where SpecialFolder.System + "\regsvr32.exe"
# points under Mono (the root folder); and points the exe's update check at the update server
# stand-in on this machine (127.0.0.1:8731).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dest=$1
cp "$here"/TrID/bin/Debug/net48/TrID.exe "$here"/TrID/bin/Debug/net48/TrIDDefs.TRD "$dest"/
gcc -shared -fPIC -o "$dest"/libshlwapi.so "$here"/shlwapi/shlwapi.c
cp "$here"/regsvr32/bin/Debug/net48/regsvr32.exe "$dest"/
cp "$here"/regsvr32/bin/Debug/net48/regsvr32.exe / 2>/dev/null \
	|| echo "note: / is not writable, so unregistering a filter from the program can't find regsvr32.exe" >&2
sed -i 's#<value>https\?://[^<]*checker[^<]*</value>#<value>http://127.0.0.1:8731/</value>#' "$dest"/CodecInstaller.exe.config
