#!/usr/bin/env bash
# Installs what is missing (Debian), starts MariaDB with the fixture and the SQL Server stand-in,
# builds, runs the tests under a virtual display, and stops what it started.
set -euo pipefail
cd "$(dirname "$0")"
missing=""
for p in mono-devel libmono-sqlite4.0-cil xvfb xauth mariadb-server; do
  dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
started="" standin=""
trap '[ -z "$standin" ] || kill $standin; [ -z "$started" ] || service mariadb stop' EXIT
if ! mariadb-admin ping >/dev/null 2>&1; then
  service mariadb start
  started=1
fi
mariadb < tests/Student.sql
dotnet build stubs/SqlServer
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll &
standin=$!
for i in $(seq 100); do
  (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && break
  sleep 0.2
done
timeout 1800 xvfb-run -a dotnet test tests
