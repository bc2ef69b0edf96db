#!/usr/bin/env bash
# Starts the dictionary server stand-in (stubs/G9Server) on this machine and the example with the
# engine script. The script's requests to dictionary.example reach the stand-in through
# http_proxy. PORT sets the server's port (5099).
set -euo pipefail
cd "$(dirname "$0")"
PORT=${PORT:-5099}
dotnet build stubs/G9Server -v q -nologo >/dev/null
dotnet build example -v q -nologo >/dev/null
dotnet stubs/G9Server/bin/Debug/net10.0/G9Server.dll --urls "http://127.0.0.1:$PORT" >/dev/null &
server=$!
trap 'kill $server' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; do sleep 0.2; done
http_proxy="http://127.0.0.1:$PORT" dotnet example/bin/Debug/net10.0/Example.dll "$@"
