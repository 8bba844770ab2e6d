#!/usr/bin/env bash
# Starts the server stand-in and the console host together; the server stops when the host quits.
# The app gets a home of its own (LAUNCHPAD_HOME, default .run/home), kept between runs.
set -e
cd "$(dirname "$0")/.."
dotnet build Launchpad.slnx -v q -nologo > /dev/null
port="${LAUNCHPAD_PORT:-5080}"
dotnet stubs/LaunchpadServer/bin/Debug/net10.0/LaunchpadServer.dll --urls "http://127.0.0.1:$port" > /dev/null &
server=$!; disown
trap 'kill $server 2> /dev/null' EXIT
for i in $(seq 100); do (exec 3<> "/dev/tcp/127.0.0.1/$port") 2> /dev/null && break; sleep 0.2; done
export HOME="${LAUNCHPAD_HOME:-$PWD/.run/home}"
mkdir -p "$HOME/Documents"
dotnet example/bin/Debug/net10.0/Launchpad.GALVADOR.Host.dll "http://127.0.0.1:$port/"
