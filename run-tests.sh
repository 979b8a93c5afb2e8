#!/usr/bin/env bash
# Builds everything, starts the servers the tests need and runs all tests under Mono.
set -e
cd "$(dirname "$0")"
dotnet build RentaRel.slnx -nologo -v q
. stubs/start-servers.sh
cd tests/bin/Debug/net48
set +e
mono runner/xunit.console.exe RentaRel.Tests.dll -noshadow -xml "$OLDPWD/.servers/tests.xml"
rc=$?
set -e
total=$(grep -o 'total="[0-9]*"' "$OLDPWD/.servers/tests.xml" | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$OLDPWD/.servers/tests.xml" | head -1 | tr -dc 0-9)
echo "$((total - failed)) passed, $failed failed"
exit $rc
