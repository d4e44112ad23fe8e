#!/bin/bash
# Starts the app on the stand-ins: builds (outside the LAN, which has no route out), then runs
# the heater stand-in at 192.168.43.50:80 and the launcher inside the Wi-Fi LAN namespace.
# The heater's console reads the FIFO /tmp/evrimex-aquecedor and writes /tmp/evrimex-aquecedor.log.
set -e
cd "$(dirname "$0")/.."
dotnet build stubs/Launcher -v q -nologo
dotnet build stubs/Heater -v q -nologo
FIFO=/tmp/evrimex-aquecedor
[ -p $FIFO ] || mkfifo $FIFO
setsid stubs/lan.sh bash -c "while true; do cat $FIFO; done | dotnet stubs/Heater/bin/Debug/net10.0/Heater.dll --listen 192.168.43.50:80" > $FIFO.log 2>&1 &
HEATER=$!
trap 'kill -- -$HEATER 2>/dev/null || true' EXIT
sleep 2
EVRIMEX_AQUECEDOR_IP=192.168.43.50 stubs/lan.sh dotnet stubs/Launcher/bin/Debug/net10.0/Launcher.dll
