#!/usr/bin/env bash
# Starts a private PostgreSQL 15 cluster on 127.0.0.1 (port PGPORT, default 55432) and loads the
# ticketing database (db/ticketing.sql) and the ERP database stand-in (stubs/erp.sql) afresh,
# removing the web app's attachments (src/Uploads) of the tickets it drops.
# Stop it with: scripts/db.sh stop
set -euo pipefail
cd "$(dirname "$0")/.."
PGPORT=${PGPORT:-55432}
PGBIN=${PGBIN:-/usr/lib/postgresql/15/bin}
PGDIR=${PGDIR:-${TMPDIR:-/tmp}/backend-pg-$PGPORT}
as_postgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

if [ "${1:-}" = stop ]; then
  as_postgres "$PGBIN/pg_ctl" -D "$PGDIR/data" -m fast stop || true
  exit 0
fi

if ! as_postgres "$PGBIN/pg_ctl" -D "$PGDIR/data" status >/dev/null 2>&1; then
  rm -rf "$PGDIR"
  mkdir -p "$PGDIR"
  [ "$(id -u)" = 0 ] && chown postgres "$PGDIR"
  as_postgres "$PGBIN/initdb" -D "$PGDIR/data" -A trust -U postgres >/dev/null
  as_postgres "$PGBIN/pg_ctl" -D "$PGDIR/data" -w -l "$PGDIR/log" \
    -o "-p $PGPORT -k $PGDIR -c listen_addresses=127.0.0.1" start >/dev/null
fi

psql_do() { PGOPTIONS="-c client_min_messages=warning" psql -h 127.0.0.1 -p "$PGPORT" -U postgres -v ON_ERROR_STOP=1 -q "$@"; }
for db in Ralteto_Database Intutive; do
  psql_do -d postgres -c "DROP DATABASE IF EXISTS \"$db\" WITH (FORCE)" -c "CREATE DATABASE \"$db\""
done
rm -rf src/Uploads   # the attachments of the dropped tickets; new ticket ids start over at 1
psql_do -d Ralteto_Database -f db/ticketing.sql
psql_do -d Intutive -f stubs/erp.sql
echo "PostgreSQL on 127.0.0.1:$PGPORT with databases Ralteto_Database and Intutive"
