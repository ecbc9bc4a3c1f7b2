#!/usr/bin/env bash
# Stops the SIP test server started by start.sh.
here="$(cd "$(dirname "$0")" && pwd)"
source "$here/server.env"
[ -f "$RUN_DIR/kamailio.pid" ] && kill "$(cat "$RUN_DIR/kamailio.pid")" 2>/dev/null
rm -f "$RUN_DIR/kamailio.pid"
