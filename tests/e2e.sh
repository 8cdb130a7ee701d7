#!/usr/bin/env bash
# What the unit tests can't reach: the installed copy's own start, as a user runs it. Publish 1.0.0 and
# 1.1.0, serve 1.1.0 with stubs/game-server, run 1.0.0 until the installed copy says 1.1.0 is up to date,
# then have it refuse a bad checksum.
set -euo pipefail
cd "$(dirname "$0")/.."
t=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$t"' EXIT
dotnet publish src -c Release --ucr -o "$t/v1" -v q
dotnet publish src -c Release --ucr -o "$t/v2" -v q -p:Version=1.1.0
mkdir -p "$t/home/.config" "$t/home/Desktop"
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
export HOME="$t/home" LORRERIO_ROOT="$t/root" LORRERIO_BASE="http://127.0.0.1:$port/" PATH="$PWD/stubs:$PATH"
installed="$t/root/Launcher/Lorrerio Launcher.exe"
fail() { echo "e2e: $1" >&2; exit 1; }
wait_for() { for _ in $(seq 100); do eval "$1" && return 0; sleep 0.2; done; fail "timed out: $1"; }

stubs/game-server "$t/v2/Lorrerio.Launcher" 1.1.0 "$port" &>/dev/null &
wait_for 'curl -sf "${LORRERIO_BASE}live/manifest.json" >/dev/null'
"$t/v1/Lorrerio.Launcher" > "$t/log"
wait_for 'grep -q "1.1.0 is up to date" "$t/log"'
cmp "$t/v2/Lorrerio.Launcher" "$installed" || fail "the installed launcher isn't 1.1.0"
[[ -z $(find "$t/root/Launcher" -name 'Lorrerio Launcher *.exe') ]] || fail "a versioned copy was left"

kill %1
mkdir -p "$t/bad/live"
echo '{"launcher":{"version":"1.2.0","url":"x.exe","sha256":"00"}}' > "$t/bad/live/manifest.json"
cp "$t/v2/Lorrerio.Launcher" "$t/bad/x.exe"
python3 -m http.server "$port" --bind 127.0.0.1 --directory "$t/bad" &>/dev/null &
wait_for 'curl -sf "${LORRERIO_BASE}x.exe" >/dev/null'
if "$installed" 2> "$t/err"; then fail "a wrong checksum was accepted"; fi
grep -qx "The new launcher didn't match its checksum, so it wasn't installed." "$t/err" || fail "stderr: $(cat "$t/err")"
[[ ! -e "$t/root/Launcher/Lorrerio Launcher 1.2.0.exe" ]] || fail "a refused file was written"
echo "e2e: passed"
