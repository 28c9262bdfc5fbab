#!/usr/bin/env bash
# On a clean checkout: installs what is missing, builds the program and its tests, starts the
# stand-ins (and a virtual display when there is none) and runs every test.
set -euo pipefail
. "$(dirname "$0")/kb-env.sh"
install_packages
build
dotnet build "$ROOT/tests/KnowledgeBase.Tests/KnowledgeBase.Tests.csproj" -c "$CONFIGURATION" -nologo -v q
KB_SQL_DATA=$(mktemp -d)
start_stand_ins
trap '[ -n "${SQL_SERVER_PID:-}" ] && kill $SQL_SERVER_PID; [ -n "${XVFB_PID:-}" ] && kill $XVFB_PID; true' EXIT
if [ -z "${DISPLAY:-}" ]; then
	Xvfb :97 -screen 0 1024x768x24 >/dev/null 2>&1 &
	XVFB_PID=$!
	export DISPLAY=:97
	sleep 1
fi

packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
results="$KB_SQL_DATA/results.xml"
cd "$ROOT/tests/KnowledgeBase.Tests/bin/$CONFIGURATION/net48"
status=0
mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" KnowledgeBase.Tests.dll -noshadow -xml "$results" || status=$?
passed=$(grep -o 'passed="[0-9]*"' "$results" | head -1 | tr -dc 0-9 || true)
failed=$(grep -o 'failed="[0-9]*"' "$results" | head -1 | tr -dc 0-9 || true)
echo "${passed:-0} passed, ${failed:-0} failed"
exit $status
