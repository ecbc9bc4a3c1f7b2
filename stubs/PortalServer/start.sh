#!/usr/bin/env bash
# Stands in for the portal back end: starts the local portal server (default http://127.0.0.1:5080).
# Usage: stubs/PortalServer/start.sh [--urls http://127.0.0.1:PORT] [other --Key=Value settings]
cd "$(dirname "$0")/../.." || exit 1
args=("$@")
[[ " $* " == *" --urls "* ]] || args=(--urls http://127.0.0.1:5080 "${args[@]}")
exec dotnet run --project stubs/PortalServer -- "${args[@]}"
