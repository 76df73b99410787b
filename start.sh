#!/usr/bin/env bash
# Starts the stand-in tournament server on 127.0.0.1, points the app at it (LIVE_SERVER, DATA_SERVER) and runs the
# player with the intent extras given as arguments, e.g.
#   ./start.sh GAME_ID=2018040005 ROUND=1 REPLAY_TYPE=1 GRAPHIC_TYPE=1 CH_CODE=051
# Commands are read from stdin (see README). The server stops when the player ends.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build player/Player.csproj -nologo -v q >&2
dotnet build stubs/server/Server.csproj -nologo -v q >&2
out=$(mktemp)
dotnet stubs/server/bin/Debug/net10.0/Server.dll 0 > "$out" &
server=$!
trap 'kill $server 2>/dev/null; rm -f "$out"' EXIT
until grep -q listening "$out"; do sleep 0.1; done
root=$(grep -o 'http://127.0.0.1:[0-9]*/' "$out")
export LIVE_SERVER="${root}palmgolf/" DATA_SERVER="${root}palmgolfdata/"
dotnet player/bin/Debug/net10.0/Player.dll "$@"
