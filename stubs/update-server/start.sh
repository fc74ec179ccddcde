#!/bin/sh
# Starts the stand-in update server (server.py) for https://updates.example/, serving FOLDER.
# Run as root: maps updates.example to 127.0.0.1 in /etc/hosts, makes a self-signed certificate
# for it once (kept in ~/.cache/updates-example) and adds it to the trusted roots of Mono's TLS
# (BoringSSL, which reads ~/.config/.mono/new-certs/Trust, one file per certificate by hash).
# Usage: start.sh FOLDER
set -e
dir=$(dirname "$0")
state="$HOME/.cache/updates-example"
grep -q '[[:space:]]updates\.example$' /etc/hosts || echo "127.0.0.1 updates.example" >> /etc/hosts
if [ ! -f "$state/cert.pem" ]; then
  mkdir -p "$state"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=updates.example" \
    -addext "subjectAltName=DNS:updates.example" -keyout "$state/key.pem" -out "$state/cert.pem" 2>/dev/null
fi
trust="$HOME/.config/.mono/new-certs/Trust"
mkdir -p "$trust"
cp "$state/cert.pem" "$trust/$(openssl x509 -hash -noout -in "$state/cert.pem").0"
exec python3 "$dir/server.py" "$1" "$state/cert.pem" "$state/key.pem"
