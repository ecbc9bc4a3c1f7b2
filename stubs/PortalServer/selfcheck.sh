#!/usr/bin/env bash
# Stands in for the portal back end: a quick curl walk-through of the local portal server.
# Start the server first (stubs/PortalServer/start.sh), then: stubs/PortalServer/selfcheck.sh [base-url]
B=${1:-http://127.0.0.1:5080}
j() { python3 -c 'import json,sys; d=json.load(sys.stdin); print(eval(sys.argv[1]))' "$1"; }
show() { echo; echo "\$ $*"; }
call() { show "curl $*"; curl -s -w ' [%{http_code}]' "$@" | cut -c1-600; echo; }
JSON=(-H 'content-type: application/json')

# Extension sign-in with SIP credentials, refresh, a wrong password
call -X POST "$B/api/v1/auth/token" "${JSON[@]}" -d '{"authName":"100","domain":"pbx.example.test","password":"wrong"}'
LOGIN=$(curl -s -X POST "$B/api/v1/auth/token" "${JSON[@]}" -d '{"authName":"100","domain":"pbx.example.test","password":"secret100"}')
REFRESH=$(echo "$LOGIN" | j "d['refreshToken']")
call -X POST "$B/api/v1/auth/refresh" "${JSON[@]}" -d "{\"refreshToken\":\"$REFRESH\"}"
call -X POST "$B/api/v1/auth/refresh" "${JSON[@]}" -d "{\"refreshToken\":\"$REFRESH\"}"
T=$(curl -s -X POST "$B/api/v1/auth/token" "${JSON[@]}" -d '{"authName":"100","domain":"pbx.example.test","password":"secret100"}' | j "d['accessToken']")
A=(-H "Authorization: Bearer $T")
call "$B/api/v1/extensions/me" "${A[@]}"
call "$B/api/v1/extensions/me" -H "Authorization: Bearer not-a-token"

# Call history, detail, transcript, recording
call "$B/api/v1/voice/callhistory/history?startDate=2020-01-01T00:00:00Z&page=1&pageSize=2" "${A[@]}"
CALL=77777777-0000-0000-0000-000000000001
call "$B/api/v1/voice/callhistory/$CALL" "${A[@]}"
call "$B/api/v1/voice/callhistory/$CALL/transcript?includeUtterances=true" "${A[@]}"
call "$B/api/v1/voice/callhistory/$CALL/recording/info" "${A[@]}"
show "curl -D - $B/api/v1/voice/callhistory/$CALL/recording  (302 to a signed link, then fetch it)"
LOC=$(curl -s -o /dev/null -w '%{redirect_url}' "$B/api/v1/voice/callhistory/$CALL/recording" "${A[@]}")
echo "Location: $LOC"; curl -s -o /dev/null -w 'signed link: %{http_code} %{content_type} %{size_download} bytes\n' "$LOC"

# Contacts, directories, shared address book edits
call "$B/api/v1/contacts/search?q=patel" "${A[@]}"
call "$B/api/v1/contacts/search?q=" "${A[@]}"
call "$B/api/directories" "${A[@]}"
BOOK=55555555-0000-0000-0000-000000000001
call -X POST "$B/api/directories/$BOOK/contacts" "${A[@]}" "${JSON[@]}" -d '{"name":"Zed Plumbing","number":"01632960555"}'
call "$B/api/directories/$BOOK/entries?search=zed&sortBy=name&sortOrder=asc&page=1&pageSize=50" "${A[@]}"
call "$B/api/directories/$BOOK/entries?search=&sortBy=colour&sortOrder=asc&page=1&pageSize=50" "${A[@]}"

# Voicemail: boxes, items, read state, delete, settings, greeting, audio library
BOX=88888888-0000-0000-0000-000000000100
VM=99999999-0000-0000-0000-000000000001
call "$B/api/v1/voice/voicemail/boxes" "${A[@]}"
call "$B/api/v1/voice/voicemail/boxes/$BOX/items?pageSize=50" "${A[@]}"
call -X POST "$B/api/v1/voice/voicemail/items/$VM/mark-listened" "${A[@]}"
call "$B/api/v1/voice/voicemail/items/$VM" "${A[@]}"
show "curl $B/api/v1/voice/voicemail/items/$VM/audio"
curl -s -o /dev/null -w 'audio: %{http_code} %{content_type} %{size_download} bytes\n' "$B/api/v1/voice/voicemail/items/$VM/audio" "${A[@]}"
call -X DELETE "$B/api/v1/voice/voicemail/items/$VM" "${A[@]}"
call "$B/api/v1/voice/voicemail/items/$VM" "${A[@]}"
call -X PATCH "$B/api/v1/voice/extensions/voicemail" "${A[@]}" "${JSON[@]}" -d '{"transcribeVoicemails":false,"notificationEmail":"desk@example.test","answerTimeoutSeconds":45}'
call -X PATCH "$B/api/v1/voice/extensions/voicemail" "${A[@]}" "${JSON[@]}" -d '{"answerTimeoutSeconds":2}'
ART=66666666-0000-0000-0000-000000000001
call -X POST "$B/api/v1/voice/audio/save" "${A[@]}" "${JSON[@]}" -d "{\"name\":\"Holiday greeting\",\"simpleScript\":\"We are closed for the holiday\",\"artistId\":\"$ART\"}"
AUDIO=$(curl -s "$B/api/v1/voice/audio/library" "${A[@]}" | j "[i['id'] for i in d['items'] if i['name']=='Holiday greeting'][0]")
call -X PATCH "$B/api/v1/voice/extensions/voicemail" "${A[@]}" "${JSON[@]}" -d "{\"greetingAudioId\":\"$AUDIO\"}"
printf 'RIFF fake' > /tmp/portal-upload.wav
call -X POST "$B/api/v1/voice/audio/upload" "${A[@]}" -F name=Uploaded -F "file=@/tmp/portal-upload.wav;type=audio/wav"
call "$B/api/v1/voice/audio/artists" "${A[@]}"

# CRM: Alice (101) is connected in the seed; reception connects through the CRM stand-in
TA=$(curl -s -X POST "$B/api/v1/auth/token" "${JSON[@]}" -d '{"authName":"101","domain":"pbx.example.test","password":"secret101"}' | j "d['accessToken']")
call "$B/api/crm/contacts/search?phone=%2B447700900123" -H "Authorization: Bearer $TA"
call "$B/api/crm/config" "${A[@]}"
AUTHURL=$(curl -s "$B/api/crm/oauth/authorize-url?provider=hubspot" "${A[@]}" | j "d['authUrl']")
show "curl -L $AUTHURL"; curl -s -L "$AUTHURL"; echo
call "$B/api/crm/config" "${A[@]}"
call -X POST "$B/api/crm/test-connection" "${A[@]}"
call -X DELETE "$B/api/crm/disconnect" "${A[@]}"
call -X POST "$B/api/crm/test-connection" "${A[@]}"

# Provisioning, SIP domain lookup, TURN
call "$B/api/voice/provisioning/tokens/PROV-DEMO-102-7F3K9Q2M"
call -X POST "$B/api/voice/provisioning/tokens/PROV-DEMO-102-7F3K9Q2M/redeem" "${JSON[@]}" -d '{"clientId":"c1","deviceId":"d1","platform":"macOS","appVersion":"1.0"}'
call -X POST "$B/api/voice/provisioning/tokens/PROV-DEMO-102-7F3K9Q2M/redeem" "${JSON[@]}" -d '{"clientId":"c1","deviceId":"d1","platform":"macOS","appVersion":"1.0"}'
LOOKUP=$(curl -s "$B/api/v1/voice/sip-domain-lookup?domain=pbx.example.test")
call "$B/api/v1/voice/sip-domain-lookup?domain=pbx.example.test"
call "$B/api/v1/voice/sip-domain-lookup?domain=elsewhere.example"
call "$(echo "$LOOKUP" | j "d['mediaServices']['turnCredentialEndpoint']")"

# Portal sign-in: authorize (stand-in consents at once) -> code -> token -> userinfo -> refresh
VERIFIER=local-verifier-0123456789-0123456789-0123456789
CHALLENGE=$(printf %s "$VERIFIER" | openssl dgst -binary -sha256 | openssl base64 | tr '+/' '-_' | tr -d '=')
show "curl -D - '$B/connect/authorize?...redirect_uri=beacon://oauth/callback...'"
REDIRECT=$(curl -s -o /dev/null -w '%{redirect_url}' "$B/connect/authorize?response_type=code&client_id=beacon-desktop&redirect_uri=beacon%3A%2F%2Foauth%2Fcallback&scope=openid%20email%20profile%20roles%20offline_access&state=s1&code_challenge=$CHALLENGE&code_challenge_method=S256")
echo "Location: $REDIRECT"
CODE=$(python3 -c 'import sys,urllib.parse as u; print(u.parse_qs(u.urlparse(sys.argv[1]).query)["code"][0])' "$REDIRECT")
call -X POST "$B/connect/token" -d grant_type=authorization_code -d client_id=beacon-desktop -d "code=$CODE" -d redirect_uri=beacon://oauth/callback -d code_verifier=wrong
REDIRECT=$(curl -s -o /dev/null -w '%{redirect_url}' "$B/connect/authorize?response_type=code&client_id=beacon-desktop&redirect_uri=beacon%3A%2F%2Foauth%2Fcallback&scope=openid&state=s2&code_challenge=$CHALLENGE&code_challenge_method=S256")
CODE=$(python3 -c 'import sys,urllib.parse as u; print(u.parse_qs(u.urlparse(sys.argv[1]).query)["code"][0])' "$REDIRECT")
TOKENS=$(curl -s -X POST "$B/connect/token" -d grant_type=authorization_code -d client_id=beacon-desktop -d "code=$CODE" -d redirect_uri=beacon://oauth/callback -d "code_verifier=$VERIFIER")
show "curl -X POST $B/connect/token (authorization_code)"; echo "$TOKENS" | cut -c1-300
U=(-H "Authorization: Bearer $(echo "$TOKENS" | j "d['access_token']")")
call "$B/connect/userinfo" "${U[@]}"
call -X POST "$B/connect/token" -d grant_type=refresh_token -d client_id=beacon-desktop -d "refresh_token=$(echo "$TOKENS" | j "d['refresh_token']")"

# Operator console: phone systems, context, state, directory, actions, realtime feed, call events
PS=11111111-1111-1111-1111-111111111111
call "$B/api/v1/console/phone-systems" "${U[@]}"
call "$B/api/v1/console/$PS/context" "${U[@]}"
show "curl -N $B/api/v1/console/$PS/events  (in the background)"
curl -s -N "$B/api/v1/console/$PS/events" "${U[@]}" > /tmp/portal-events.txt &
FEED=$!
sleep 1
call "$B/api/v1/console/$PS/directory?q=bob" "${U[@]}"
call "$B/api/v1/console/$PS/directory?q=" "${U[@]}"
call -X POST "$B/api/v1/call-events" -H 'X-Agent-Key: local-agent-key' "${JSON[@]}" -d "{\"systemCallId\":\"aaaaaaaa-0000-0000-0000-000000000001\",\"phoneSystemId\":\"$PS\",\"eventType\":\"CallRinging\",\"direction\":\"Inbound\",\"callerNumber\":\"07700900123\",\"calledNumber\":\"101\",\"extensionNumber\":\"101\"}"
call "$B/api/v1/console/$PS/state" "${U[@]}"
call -X POST "$B/api/v1/console/$PS/actions/pickup" "${U[@]}" "${JSON[@]}" -d '{"systemCallId":"aaaaaaaa-0000-0000-0000-000000000001","idempotencyKey":"k1"}'
call -X POST "$B/api/v1/console/$PS/actions/monitor" "${U[@]}" "${JSON[@]}" -d '{"systemCallId":"aaaaaaaa-0000-0000-0000-000000000001","mode":0,"idempotencyKey":"k3"}'
call -X POST "$B/api/v1/console/$PS/actions/transfer" "${U[@]}" "${JSON[@]}" -d '{"systemCallId":"aaaaaaaa-0000-0000-0000-000000000001","destination":"102","idempotencyKey":"k2"}'
call -X POST "$B/api/v1/console/$PS/actions/monitor" "${U[@]}" "${JSON[@]}" -d '{"systemCallId":"aaaaaaaa-0000-0000-0000-000000000001","mode":0,"idempotencyKey":"k3b"}'
call -X POST "$B/api/v1/console/$PS/actions/hangup" "${U[@]}" "${JSON[@]}" -d '{"systemCallId":"aaaaaaaa-0000-0000-0000-000000000001","idempotencyKey":"k4"}'
call -X POST "$B/api/v1/console/$PS/actions/hangup" "${U[@]}" "${JSON[@]}" -d '{"systemCallId":"aaaaaaaa-0000-0000-0000-000000000001","idempotencyKey":"k5"}'
call -X POST "$B/api/v1/console/$PS/actions/originate" "${U[@]}" "${JSON[@]}" -d '{"destination":"abc","idempotencyKey":"k6"}'
sleep 1; kill $FEED 2>/dev/null
echo; echo "realtime feed received:"; cat /tmp/portal-events.txt
call "$B/api/v1/voice/callhistory/history?page=1&pageSize=1" "${A[@]}"

# Remote log intake
CODE=$(curl -s -X POST "$B/api/v1/logs/sessions" "${JSON[@]}" -d '{"deviceId":"d1","appVersion":"1.0","platform":"macOS"}' | j "d['referenceCode']")
call -X POST "$B/api/v1/logs/$CODE" "${JSON[@]}" -d '{"entries":[{"timestamp":"2026-01-01T00:00:00Z","level":"Information","category":"Test","message":"hello from the app"}]}'
call "$B/api/v1/logs/$CODE"
call -X POST "$B/api/v1/logs/NOSUCH" "${JSON[@]}" -d '[]'
