#!/usr/bin/env bash
# Stands in for the portal back end: starts the local portal server (default http://127.0.0.1:5080),
# its phone system on the local SIP server's domain and wss port (stubs/sip-server/server.env).
# Usage: stubs/PortalServer/start.sh [--urls http://127.0.0.1:PORT] [other --Key=Value settings]
cd "$(dirname "$0")/../.." || exit 1
source stubs/sip-server/server.env
args=("$@")
[[ " $* " == *" --urls "* ]] || args=(--urls http://127.0.0.1:5080 "${args[@]}")
exec dotnet run --project stubs/PortalServer -- --Seed:SipDomain="$SIP_DOMAIN" --Sip:WssHost="$SIP_HOST" \
  --Sip:WssPort="$WSS_PORT" --Sip:WssPath=/ "${args[@]}"
