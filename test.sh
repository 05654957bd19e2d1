#!/usr/bin/env bash
# Installs what is missing (Debian), builds, and runs the tests under a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
missing=""
for p in mono-devel libmono-sqlite4.0-cil xvfb xauth; do
  dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
xvfb-run -a dotnet test tests
