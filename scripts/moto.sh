#!/usr/bin/env bash
# Starts moto_server (the local stand-in for S3 and DynamoDB) on 127.0.0.1 over HTTPS, unless it
# already answers. S3 presigned URLs are always https, so moto gets a certificate for 127.0.0.1
# that this machine trusts. Callers point the AWS SDK at it with AWS_ENDPOINT_URL.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
port=${MOTO_PORT:-5075}
# One certificate per machine, so every checkout trusts the moto_server that is already running.
tls="${XDG_CACHE_HOME:-$HOME/.cache}/hunttag-moto"
if ! command -v moto_server >/dev/null; then
    pip install --quiet 'moto[server]'
fi
if [ ! -f "$tls/moto.crt" ]; then
    mkdir -p "$tls"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=127.0.0.1" \
        -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" \
        -keyout "$tls/moto.key" -out "$tls/moto.crt" 2>/dev/null
fi
if ! cmp -s "$tls/moto.crt" /usr/local/share/ca-certificates/hunttag-moto.crt; then
    cp "$tls/moto.crt" /usr/local/share/ca-certificates/hunttag-moto.crt
    update-ca-certificates >/dev/null 2>&1
fi
if ! curl -sf -o /dev/null "https://127.0.0.1:$port/moto-api/"; then
    # A moto_server serving another certificate (or none) is replaced.
    pkill -f "moto_server -H 127.0.0.1 -p $port" || true
    sleep 0.5
    mkdir -p "$root/.run"
    nohup moto_server -H 127.0.0.1 -p "$port" -c "$tls/moto.crt" -k "$tls/moto.key" > "$root/.run/moto.log" 2>&1 &
    for _ in $(seq 1 50); do
        curl -sf -o /dev/null "https://127.0.0.1:$port/moto-api/" && break
        sleep 0.2
    done
    curl -sf -o /dev/null "https://127.0.0.1:$port/moto-api/" || { cat "$root/.run/moto.log" >&2; exit 1; }
fi
echo "https://127.0.0.1:$port"
