#!/usr/bin/env bash
# Starts the program: builds the Player and the stand-in server, runs the server on a free local port and the Player against it.
# Usage: stubs/Player/run.sh [SCRIPT] [Player options, e.g. --frames N --fast]
#   OUT (build folder, default /tmp/player) and DATA (the save folder, with the server's state file; default ~/.game_player).
set -e
ROOT=$(cd "$(dirname "$0")/../.." && pwd)
OUT=${OUT:-/tmp/player}
DATA=${DATA:-$HOME/.game_player}
dotnet build "$ROOT/stubs/Player/Player.csproj" -o "$OUT/player" -nologo -v q
dotnet build "$ROOT/stubs/GameServer/GameServer.csproj" -o "$OUT/server" -nologo -v q
ARGS=()
if [ $# -gt 0 ] && [ "${1#--}" = "$1" ]; then ARGS=(--script "$1"); shift; fi
PORT=8765
while (exec 3<>/dev/tcp/127.0.0.1/$PORT) 2>/dev/null; do PORT=$((PORT + 1)); done
mkdir -p "$DATA"
mono "$OUT/server/GameServer.exe" "$PORT" "$DATA/server.json" &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/$PORT) 2>/dev/null && break; sleep 0.1; done
cd "$ROOT"
mono "$OUT/player/Player.exe" --resources "$ROOT/src/Resources" --data "$DATA" --server "http://127.0.0.1:$PORT/" "${ARGS[@]}" "$@"
