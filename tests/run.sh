#!/usr/bin/env bash
# Builds VoidPerfAccess and runs it under Mono as a caller does, against stubs/net.exe.
cd "$(dirname "$0")/.." || exit 2
dotnet build src -nologo -v q >/dev/null || { echo "build failed"; exit 1; }
export PATH="$PWD/stubs:$PATH" NET_LOCALGROUPS="$(mktemp -d)"
exe=src/bin/Debug/net48/VoidPerfAccess.exe result="$NET_LOCALGROUPS/result.txt"
group="$NET_LOCALGROUPS/Performance Log Users"
touch "$group"
passed=0 failed=0
check() { # name, condition
    if eval "$2"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; fi
}
run() { rm -f "$result"; mono "$exe" "$@"; rc=$?; out=$(cat "$result" 2>/dev/null); }

run S-1-5-20 "$result"; check "first account added" '[ $rc = 0 ] && [ "$out" = ok ]'
run S-1-5-19 "$result"; check "second account added" '[ $rc = 0 ] && [ "$out" = ok ]'
check "both listed" 'grep -qxF "NT AUTHORITY\NETWORK SERVICE" "$group" && grep -qxF "NT AUTHORITY\LOCAL SERVICE" "$group"'
run S-1-5-20 "$result"; check "already a member is ok" '[ $rc = 0 ] && [ "$out" = ok ]'
check "listed once" '[ $(grep -cxF "NT AUTHORITY\NETWORK SERVICE" "$group") = 1 ]'
run S-1-5-18; check "no result file: exit code only" '[ $rc = 0 ] && [ -z "$out" ] && grep -qxF "NT AUTHORITY\SYSTEM" "$group"'

run S-1-1-0 "$result"; check "missing or non-S-1-5- SID" '[ $rc = 1 ] && [[ "$out" == "error: usage: "* ]]'
run S-1-5-21-1-2-3-1001 "$result"; check "unmapped SID" '[ $rc = 1 ] && [[ "$out" == "error: "* ]]'
rm "$group"
run S-1-5-20 "$result"; check "group missing" '[ $rc = 1 ] && [[ "$out" == "error: System error 1376"* ]]'

echo "$passed passed, $failed failed"
[ $failed = 0 ]
