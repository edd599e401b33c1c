#!/usr/bin/env bash
# Starts the stand-in jackpot API, the MQTT broker (mosquitto) and the player.
# Usage: bash start.sh [--testing MAC]
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mosquitto >/dev/null; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mosquitto mosquitto-clients
fi
grep -q "emqx.broker.example" /etc/hosts || echo "127.0.0.1 emqx.broker.example" >> /etc/hosts
dotnet build player --nologo -v q
dotnet build stubs/ApiServer --nologo -v q
mkdir -p .run

dotnet stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll --data stubs/ApiServer/data.json --urls http://127.0.0.1:5080 > .run/api.log 2>&1 &
api=$!
trap 'kill $api ${broker:-} 2>/dev/null || true' EXIT
until (echo > /dev/tcp/127.0.0.1/5080) 2>/dev/null; do sleep 0.2; done

port=$(grep -o '"mqttServerPort": *[0-9]*' stubs/ApiServer/data.json | grep -o '[0-9]*$')
printf 'listener %s 127.0.0.1\nallow_anonymous true\n' "$port" > .run/mosquitto.conf
mosquitto -c .run/mosquitto.conf > .run/mosquitto.log 2>&1 &
broker=$!

cd player/bin/Debug/net10.0
dotnet Player.dll "$@"
