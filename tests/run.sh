#!/usr/bin/env bash
# Builds both parts and the tests, then runs the tests under Mono inside a virtual X display.
# Prints the runner's closing line as "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build ReportMax.sln -c Release -nologo -v q
runner="$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472" -name xunit.console.exe | head -n 1)"
out="tests/ReportMax.Tests/bin/Release/net48"
status=0
rm -f "$out/results.xml"
# libgdiplus has no GdipTransformPoints: its stand-in from stubs/gdiplus is mapped in through MONO_CONFIG.
bash stubs/gdiplus/build.sh "$out"
# The Windows font table the PDF export reads: its stand-in from stubs/winfonts, through MONO_REGISTRY_PATH and windir.
bash stubs/winfonts/setup.sh "$out"
MONO_REGISTRY_PATH="$PWD/$out/registry" windir="$PWD/$out/windows" MONO_CONFIG="$PWD/$out/mono.config" MONO_IOMAP=all xvfb-run -a mono "$runner" "$out/ReportMax.Tests.dll" -noshadow -xml "$out/results.xml" "$@" || status=$?
python3 - "$out/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
exit $status
