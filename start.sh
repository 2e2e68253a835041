#!/usr/bin/env bash
# Builds and starts one of the programs with what it needs from stubs/ (see README):
#   ./start.sh codecinstaller [args...]   CodecInstaller.exe, on $DISPLAY or, without one, under Xvfb
#   ./start.sh setuphelper args...        setupHelper.exe
#   ./start.sh ini-example file.ini       the BrinoNor Ini library's example
set -euo pipefail
# Paths given are taken from the folder the command is run in.
root=$(cd "$(dirname "$0")" && pwd)
prog=${1:-codecinstaller}
shift || true
dotnet build "$root"/CodecInstaller.slnx -nologo -v q >/dev/null
gui=()
if [ -z "${DISPLAY:-}" ]; then gui=(xvfb-run -a -s "-screen 0 1280x1024x24"); fi
case $prog in
codecinstaller)
	out=$root/CodecInstaller/bin/Debug/net48
	bash "$root"/stubs/place.sh "$out"
	# A registry of this program's own, with the sample filters registered on the first start.
	data=${CODECINSTALLER_HOME:-$HOME/.codecinstaller}
	export MONO_IOMAP=all MONO_REGISTRY_PATH=$data/registry
	if [ ! -d "$data/filters" ]; then
		mkdir -p "$data/filters"
		cp "$root"/stubs/regsvr32/samples/*.ax "$data/filters/"
		for f in "$data"/filters/*.ax; do mono "$root"/stubs/regsvr32/bin/Debug/net48/regsvr32.exe /s "$f"; done
	fi
	# The update check asks the stand-in server on this machine (stubs/place.sh points it there).
	mono "$root"/stubs/versionchecker/bin/Debug/net48/versionchecker.exe 8731 >/dev/null &
	server=$!
	trap 'kill $server 2>/dev/null' EXIT
	"${gui[@]}" mono "$out"/CodecInstaller.exe "$@"
	;;
setuphelper)
	"${gui[@]}" mono "$root"/setupHelper/bin/Debug/net48/setupHelper.exe "$@"
	;;
ini-example)
	mono "$root"/BrinoNor/example/bin/Debug/net48/IniExample.exe "$@"
	;;
*)
	echo "usage: $0 codecinstaller|setuphelper|ini-example [args...]" >&2
	exit 2
	;;
esac
