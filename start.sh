#!/bin/bash
# Starts PF1_FUD on this machine: builds it if needed, starts Xvfb when there is no display,
# starts the PF1 device stand-in (unless --no-pf1) and runs the program inside
# stubs/pf1_namespace.sh, where the stand-in is the PF1 on /dev/ttyACM0.
#
#     ./start.sh [--sn PF1-0042] [--fw V1.02.03] [--no-pf1]
set -euo pipefail
cd "$(dirname "$0")"

sn=PF1-0042 fw=V1.02.03 pf1=yes
while [ $# -gt 0 ]; do
    case "$1" in
        --sn) sn=$2; shift 2 ;;
        --fw) fw=$2; shift 2 ;;
        --no-pf1) pf1=; shift ;;
        *) echo "usage: $0 [--sn S/N] [--fw VERSION] [--no-pf1]" >&2; exit 2 ;;
    esac
done

pids=
trap 'kill $pids 2>/dev/null || true' EXIT

exe=src/PF1_FUD/bin/Release/net48/PF1_FUD.exe
dotnet build -c Release -nologo -v q -clp:ErrorsOnly src/PF1_FUD/PF1_FUD.csproj
mkdir -p stubs/build
[ -f stubs/build/pty_modem_lines.so ] || gcc -shared -fPIC -O2 -o stubs/build/pty_modem_lines.so stubs/pty_modem_lines.c -ldl

if [ -z "${DISPLAY:-}" ]; then
    Xvfb :98 -screen 0 1024x768x24 -nolisten tcp >/dev/null 2>&1 &
    pids="$pids $!"
    export DISPLAY=:98
    sleep 2
fi

export PF1_PTY=
if [ -n "$pf1" ]; then
    rm -f stubs/build/pf1_device.log
    python3 -u stubs/pf1_device.py --sn "$sn" --fw "$fw" > stubs/build/pf1_device.log &
    pids="$pids $!"
    until [ -s stubs/build/pf1_device.log ]; do sleep 0.1; done
    PF1_PTY=$(head -n 1 stubs/build/pf1_device.log)
    echo "PF1 stand-in S/N $sn, firmware $fw; what it receives goes to stubs/build/pf1_device.log"
fi

MONO_IOMAP=all LD_PRELOAD="$PWD/stubs/build/pty_modem_lines.so" stubs/pf1_namespace.sh mono "$exe"
