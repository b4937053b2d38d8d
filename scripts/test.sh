#!/bin/bash
# Builds, starts what the tests need (scripts/start.sh), runs the xunit tests under Mono and stops
# what it started. Last line: "N passed, N failed".
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build HK.slnx -nologo -v q -clp:NoSummary || exit 1
scripts/start.sh || { scripts/stop.sh; exit 1; }
RUNNER=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
OUT=$(mktemp)
mono "$RUNNER" tests/*/bin/*.Tests.dll -noshadow -parallel none | tee "$OUT"
rc=${PIPESTATUS[0]}
scripts/stop.sh
python3 - "$OUT" <<'PY'
import re, sys
t = f = 0
for m in re.finditer(r"Total:\s+(\d+),\s+Errors:\s+(\d+),\s+Failed:\s+(\d+)", open(sys.argv[1]).read()):
    t += int(m.group(1)); f += int(m.group(2)) + int(m.group(3))
print(f"{t - f} passed, {f} failed")
PY
rm -f "$OUT"
exit $rc
