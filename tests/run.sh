#!/usr/bin/env bash
# Builds both parts and the tests, then runs the tests under Mono with the stand-ins of stubs/ (stubs/mono.sh).
# Prints the runner's closing line as "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build ReportMax.sln -c Release -nologo -v q
runner="$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472" -name xunit.console.exe | head -n 1)"
out="tests/ReportMax.Tests/bin/Release/net48"
status=0
rm -f "$out/results.xml"
bash stubs/mono.sh "$out" "$runner" "$out/ReportMax.Tests.dll" -noshadow -xml "$out/results.xml" "$@" || status=$?
python3 - "$out/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
exit $status
