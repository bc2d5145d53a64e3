#!/usr/bin/env bash
# Installs what the app, its build and its backend need on a new machine: PostgreSQL + PostGIS,
# aapt with the Android framework's resources (R is made from the head's resources), and the
# Parse Server's packages (npm ci in server/).
set -euo pipefail
cd "$(dirname "$0")/.."

need=()
command -v aapt >/dev/null || need+=(aapt)
[ -f /usr/share/android-framework-res/framework-res.apk ] || need+=(android-framework-res)
command -v pg_ctlcluster >/dev/null || need+=(postgresql)
ls /usr/share/postgresql/*/extension/postgis.control >/dev/null 2>&1 || need+=(postgresql-15-postgis-3)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

if [ ! -d server/node_modules ]; then
  (cd server && npm ci --no-audit --no-fund --loglevel=error)
fi
