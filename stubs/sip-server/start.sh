#!/usr/bin/env bash
# Starts the local SIP test server (Debian's kamailio: registrar + proxy, SIP over ws and wss) with
# the accounts in accounts.txt, on the host and ports in server.env. Installs kamailio when missing.
# A self-signed certificate for wss is made here at each start (not committed). Stop: stop.sh.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
source "$here/server.env"

if ! command -v kamailio >/dev/null; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq \
    kamailio kamailio-websocket-modules kamailio-tls-modules openssl >/dev/null
fi

mkdir -p "$RUN_DIR"
pidfile="$RUN_DIR/kamailio.pid"
if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then
  echo "SIP server already running (pid $(cat "$pidfile"))"; exit 0
fi

openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj "/CN=$SIP_DOMAIN" \
  -addext "subjectAltName=DNS:$SIP_DOMAIN,IP:$SIP_HOST" \
  -keyout "$RUN_DIR/key.pem" -out "$RUN_DIR/cert.pem" 2>/dev/null
# The program's WebSocket channel checks the server certificate against the system's trusted
# roots, so (when run as root) the fresh certificate is added to them for wss runs.
if [ -w /usr/local/share/ca-certificates ] && command -v update-ca-certificates >/dev/null; then
  cp "$RUN_DIR/cert.pem" /usr/local/share/ca-certificates/softphone-sip-test.crt
  update-ca-certificates >/dev/null 2>&1 || true
fi
cat > "$RUN_DIR/tls.cfg" <<TLS
[server:default]
method = TLSv1.2+
verify_certificate = no
require_certificate = no
private_key = $RUN_DIR/key.pem
certificate = $RUN_DIR/cert.pem
TLS

{
  echo 'route[PASSWORD] {'
  grep -v '^#' "$here/accounts.txt" | while read -r user pw; do
    [ -n "$user" ] && echo "	if (\$var(user) == \"$user\") \$var(pw) = \"$pw\";"
  done
  echo '}'
} > "$RUN_DIR/accounts.cfg"

sed -e "s|@SIP_HOST@|$SIP_HOST|g" -e "s|@SIP_DOMAIN@|$SIP_DOMAIN|g" -e "s|@WS_PORT@|$WS_PORT|g" \
    -e "s|@WSS_PORT@|$WSS_PORT|g" -e "s|@RUN_DIR@|$RUN_DIR|g" \
    "$here/kamailio.cfg.in" > "$RUN_DIR/kamailio.cfg"

kamailio -f "$RUN_DIR/kamailio.cfg" -P "$pidfile" -w "$RUN_DIR" -m 64 -M 8 >"$RUN_DIR/kamailio.log" 2>&1
for _ in $(seq 50); do
  if (echo >"/dev/tcp/$SIP_HOST/$WS_PORT") 2>/dev/null; then
    echo "SIP server running: ws://$SIP_HOST:$WS_PORT wss://$SIP_HOST:$WSS_PORT domain $SIP_DOMAIN"; exit 0
  fi
  sleep 0.1
done
echo "SIP server did not start; see $RUN_DIR/kamailio.log" >&2; tail -20 "$RUN_DIR/kamailio.log" >&2; exit 1
