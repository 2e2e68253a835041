#!/usr/bin/env bash
# Builds the three parts and the stand-ins, and runs all tests under Mono on a virtual display,
# with a registry and saved settings of the run's own. Ends with one line: "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build CodecInstaller.slnx -nologo -v q || exit 1
out=tests/bin/Debug/net48
bash stubs/place.sh "$out" || exit 1
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
cp "$packages"/xunit.runner.console/2.9.3/tools/net472/* "$out"/
export MONO_REGISTRY_PATH=$(mktemp -d) MONO_IOMAP=all XDG_DATA_HOME=$(mktemp -d)
results=$(mktemp --suffix=.xml)
run=(mono "$out"/xunit.console.exe "$out"/Tests.dll -noshadow -xml "$results")
if [ -z "${DISPLAY:-}" ]; then run=(xvfb-run -a -s "-screen 0 1280x1024x24" "${run[@]}"); fi
"${run[@]}"
code=$?
passed=$(grep -o 'passed="[0-9]*"' "$results" | head -1 | grep -o '[0-9]*')
failed=$(grep -o 'failed="[0-9]*"' "$results" | head -1 | grep -o '[0-9]*')
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$code" -eq 0 ] && [ "${failed:-1}" -eq 0 ]
