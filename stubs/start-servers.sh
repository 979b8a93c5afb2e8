#!/usr/bin/env bash
# Starts the servers that runs and tests use, on 127.0.0.1, unless they already answer:
#   the S3 server (npm package s3rver, through stubs/s3-server.js) on port 4568;
#   proftpd with explicit TLS (stubs/ftps/start-ftps.sh) on port 2121, test user's home in
#   RENTAREL_FTPS_HOME.
# Source it (". stubs/start-servers.sh") to get the settings that point the packages at them.
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
mkdir -p "$ROOT/.servers"

if ! (exec 3<>/dev/tcp/127.0.0.1/4568) 2>/dev/null; then
  mkdir -p "$ROOT/.servers/s3"
  nohup node "$ROOT/stubs/s3-server.js" 4568 "$ROOT/.servers/s3" > "$ROOT/.servers/s3.log" 2>&1 &
  for i in $(seq 1 50); do (exec 3<>/dev/tcp/127.0.0.1/4568) 2>/dev/null && break; sleep 0.2; done
fi
export AWS_ENDPOINT_URL_S3=http://127.0.0.1:4568

bash "$ROOT/stubs/ftps/start-ftps.sh" "$ROOT/.servers/ftps"
export RENTAREL_FTPS_HOME="$ROOT/.servers/ftps/home"
