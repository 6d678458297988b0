#!/usr/bin/env bash
# Starts the service stand-ins (services/services.py). Needs root: it installs a throwaway CA,
# maps the names the code fixes to 127.0.0.1 in /etc/hosts and listens on port 443.
# The CA, the server certificate and the client certificate (client.pfx, for certificate
# sign-in) are made anew in $STUBS_DIR; no key is committed.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir=${STUBS_DIR:-/tmp/backend-stubs}
names="login.microsoftonline.com login.salesforce.com people.googleapis.com"
[ -f "$dir/services.pid" ] && bash "$here/stop.sh"
rm -rf "$dir" && mkdir -p "$dir" && cd "$dir"

openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj "/CN=Back end stand-in CA" \
  -keyout ca.key -out ca.pem 2>/dev/null
san=$(for n in $names; do printf 'DNS:%s,' "$n"; done)IP:127.0.0.1
openssl req -newkey rsa:2048 -nodes -subj "/CN=login.microsoftonline.com" \
  -keyout server.key -out server.csr 2>/dev/null
printf 'subjectAltName=%s\n' "$san" > server.ext
openssl x509 -req -in server.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 2 \
  -extfile server.ext -out server.pem 2>/dev/null
# Mono's certificate store loses a private key one of whose values is a byte short (its leading
# byte zero, about one key in twenty): the client key is made again until none is.
full_length='import re, sys
text = sys.stdin.read()
size = lambda name: len(bytes.fromhex(re.sub(r"[^0-9a-f]", "", re.search(name + r":\s*\n((?:\s+[0-9a-f:]+\n)+)", text).group(1))).lstrip(b"\0"))
sys.exit([size(n) for n in ("privateExponent", "prime1", "prime2", "exponent1", "exponent2", "coefficient")] != [256] + [128] * 5)'
until openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj "/CN=GraphTokenTest" \
    -keyout client.key -out client.pem 2>/dev/null &&
  openssl rsa -in client.key -noout -text 2>/dev/null | python3 -c "$full_length"; do :; done
openssl pkcs12 -export -in client.pem -inkey client.key -passout pass: -out client.pfx \
  -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1

cp ca.pem /usr/local/share/ca-certificates/backend-stubs-ca.crt
update-ca-certificates >/dev/null 2>&1
# Mono keeps its own store: take the new CA in even where the hook saw no change
command -v cert-sync >/dev/null && cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
for n in $names; do
  grep -qE "^127\.0\.0\.1[[:space:]]+$n\$" /etc/hosts || echo "127.0.0.1 $n" >> /etc/hosts
done

nohup python3 "$here/services/services.py" server.pem server.key "$dir" > services.log 2>&1 &
echo $! > services.pid
for _ in $(seq 50); do
  grep -q serving services.log 2>/dev/null && { echo "stand-ins up (log: $dir/services.log)"; exit 0; }
  sleep 0.2
done
cat services.log; exit 1
