#!/usr/bin/env bash
# Builds PritaRo and runs its tests under Mono, with Xvfb as the display when none is set.
# The last line printed is "N passed, N failed"; the exit code is non-zero when anything fails.
set -u
cd "$(dirname "$0")"

if ! command -v mono >/dev/null || ! command -v Xvfb >/dev/null \
	|| [ ! -e /usr/lib/mono/4.5/System.Windows.Forms.dll ]; then
	apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y \
		mono-devel libmono-system-windows-forms4.0-cil xvfb || exit 1
fi

dotnet build tests/Tests.csproj || { echo "0 passed, 1 failed"; exit 1; }

xvfb_pid=
if [ -z "${DISPLAY:-}" ]; then
	display=99
	while [ -e /tmp/.X$display-lock ]; do display=$((display + 1)); done
	Xvfb :$display -screen 0 1024x768x24 -nolisten tcp >/dev/null 2>&1 &
	xvfb_pid=$!
	export DISPLAY=:$display
	sleep 2
fi

runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
log=$(mktemp)
timeout 1200 mono "$runner" tests/bin/Debug/net48/Tests.dll -parallel none -noshadow 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
[ -n "$xvfb_pid" ] && kill "$xvfb_pid"

summary=$(grep -E 'Total: [0-9]+' "$log" | tail -n 1)
rm -f "$log"
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
if [ -z "$summary" ]; then total=0; failed=1; errors=0; skipped=0; fi
failed=$((failed + errors))
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$total" -gt 0 ]
