#!/usr/bin/env bash
# Starts the backend in the background: PostgreSQL (database and user dorridex), the Parse Server
# (server/) and the geocoder stand-in (stubs/geocoder); waits until both answer. "stop" ends them.
# Their logs go to .run/. With DORRIDEX_FRESH=1 the database and the files start empty.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p .run

stop() {
  for name in server geocoder; do
    if [ -f .run/$name.pid ]; then
      kill "$(cat .run/$name.pid)" 2>/dev/null || true
      rm -f .run/$name.pid
    fi
  done
}

if [ "${1:-start}" = stop ]; then
  stop
  exit 0
fi
stop

cluster=$(pg_lsclusters -h | awk 'NR==1 {print $1" "$2}')
if [ -z "$cluster" ]; then
  pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -1)" main >/dev/null
  cluster=$(pg_lsclusters -h | awk 'NR==1 {print $1" "$2}')
fi
pg_ctlcluster $cluster start 2>/dev/null || true
for i in $(seq 1 30); do
  su postgres -c "pg_isready -q" && break
  sleep 1
done
if [ "${DORRIDEX_FRESH:-}" = 1 ]; then
  su postgres -c "dropdb --if-exists dorridex"
  rm -rf server/data/files
fi
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='dorridex'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"CREATE ROLE dorridex LOGIN SUPERUSER PASSWORD 'dorridex'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='dorridex'\"" | grep -q 1 ||
  su postgres -c "createdb -O dorridex dorridex"

nohup node server/index.js > .run/server.log 2>&1 &
echo $! > .run/server.pid
nohup node stubs/geocoder/geocoder.js > .run/geocoder.log 2>&1 &
echo $! > .run/geocoder.pid

for i in $(seq 1 60); do
  if grep -q "ready on" .run/server.log && grep -q "ready on" .run/geocoder.log; then
    exit 0
  fi
  if ! kill -0 "$(cat .run/server.pid)" 2>/dev/null; then
    cat .run/server.log
    exit 1
  fi
  sleep 1
done
echo "the backend did not start" >&2
cat .run/server.log .run/geocoder.log >&2
exit 1
