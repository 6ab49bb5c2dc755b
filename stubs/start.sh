#!/usr/bin/env bash
# Starts the stand-ins that stand here for what can't be had (see README.md): builds the preload library
# that lets Mono's SerialPort open a pty, opens the virtual serial line /dev/ttyUSB0 <-> /tmp/ttyDevice
# with socat and, given a device kind, model and version, starts the device stand-in on its far end and
# the update-server stand-in on 127.0.0.1:33501, serving stubs/firmware/.
#   bash stubs/start.sh [SmartCharger|Ecu|Dyno|DynoLease|EvDyno MODEL VERSION]
set -e
cd "$(dirname "$0")"
cc -shared -fPIC -o libptyioctl.so ptyioctl.c -ldl
pkill -f 'Stubs.exe (device|server)' || true
pkill -f 'link=/dev/ttyUSB0' || true
while pgrep -f 'link=/dev/ttyUSB0' > /dev/null; do sleep 0.1; done
socat pty,raw,echo=0,link=/dev/ttyUSB0 pty,raw,echo=0,link=/tmp/ttyDevice > /tmp/socat.log 2>&1 &
while [ ! -e /tmp/ttyDevice ]; do sleep 0.1; done
if [ $# -gt 0 ]; then
    dotnet build -v q Stubs.csproj > /tmp/stubs-build.log
    mono bin/Debug/net48/Stubs.exe server firmware > /tmp/server.log 2>&1 &
    mono bin/Debug/net48/Stubs.exe device /tmp/ttyDevice "$1" "$2" "$3" SN0001 DC2412 3f2a9c0e-1b7d-4e55-a0c4-7d2e91b6f803 > /tmp/device.log 2>&1 &
fi
