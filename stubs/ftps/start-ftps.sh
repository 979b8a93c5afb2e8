#!/usr/bin/env bash
# Starts Debian's proftpd (stubs/ftps/proftpd.conf.in) on 127.0.0.1:2121 with explicit TLS for
# runs and tests, unless it already answers. Makes, under DIR (default .servers/ftps), a
# self-signed certificate and the test user "rentarel" (password "rentarel") whose home is
# DIR/home.
set -e
HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
DIR="${1:-$HERE/../../.servers/ftps}"
mkdir -p "$DIR/home"
DIR="$(cd "$DIR" && pwd)"
if (exec 3<>/dev/tcp/127.0.0.1/2121) 2>/dev/null; then exit 0; fi
[ -f "$DIR/server.crt" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=127.0.0.1/O=RentaRel Test/C=GB/L=Test" \
  -keyout "$DIR/server.key" -out "$DIR/server.crt" 2>/dev/null
echo "rentarel:$(openssl passwd -1 rentarel):0:0::$DIR/home:/bin/sh" > "$DIR/passwd"
echo "rentarel:x:0:" > "$DIR/group"
chmod 600 "$DIR/passwd" "$DIR/group" "$DIR/server.key"
sed "s#@DIR@#$DIR#g" "$HERE/proftpd.conf.in" > "$DIR/proftpd.conf"
PROFTPD=$(command -v proftpd || echo /usr/sbin/proftpd)
"$PROFTPD" -c "$DIR/proftpd.conf"
for i in $(seq 1 50); do (exec 3<>/dev/tcp/127.0.0.1/2121) 2>/dev/null && exit 0; sleep 0.2; done
echo "proftpd did not start; see $DIR/proftpd.log" >&2
exit 1
