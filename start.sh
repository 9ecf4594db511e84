#!/usr/bin/env bash
# Starts the backend stand-in on 127.0.0.1 and the app on the device stand-in (README.md).
# PORT picks the server's port; NO_SERVER=1 starts the device alone (the app then runs offline);
# arguments go to the device (--data DIR: the device's data folder, default .device/phone).
set -e
cd "$(dirname "$0")"
port=${PORT:-5080}
dotnet build PelriMex.sln -v q --nologo -clp:NoSummary >&2
if [ -z "$NO_SERVER" ]; then
  dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls "http://127.0.0.1:$port" >&2 &
  trap "kill $! 2>/dev/null" EXIT
fi
PELRIMEX_BASE_URL="http://127.0.0.1:$port/" dotnet stubs/Device/bin/Debug/net10.0/Device.dll "$@"
