#!/usr/bin/env bash
# Starts the web app on 127.0.0.1: builds the solution, (re)creates the databases (scripts/db.sh),
# starts the knowledge-base stand-in (stubs/KbService), fastcgi-mono-server4 with the app (src/)
# and nginx in front of it on port API_PORT (default 8080), then waits until the API answers.
# Logs, pid files, the nginx config and the KB store (kb-articles.jsonl) go into RUN_DIR
# (default ${TMPDIR:-/tmp}/backend-run).
# Stop everything it started with: scripts/start.sh stop
set -euo pipefail
cd "$(dirname "$0")/.."
ROOT=$(pwd)
API_PORT=${API_PORT:-8080}
FCGI_PORT=${FCGI_PORT:-55490}
KB_PORT=55480   # appSettings "KB" in src/Web.config
RUN_DIR=${RUN_DIR:-${TMPDIR:-/tmp}/backend-run}

# stop_pid NAME WORD: stops the process in RUN_DIR/NAME.pid if its command line still has WORD.
stop_pid() {
  local pidfile="$RUN_DIR/$1.pid" pid
  if [ -f "$pidfile" ]; then
    pid=$(cat "$pidfile")
    if ps -p "$pid" -o args= | grep -q "$2" && kill "$pid"; then
      for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
    fi
    rm -f "$pidfile"
  fi
}
stop_all() { stop_pid nginx nginx; stop_pid fastcgi fastcgi-mono-server4; stop_pid kb KbService; }

if [ "${1:-}" = stop ]; then
  stop_all
  # The database is stopped only if this script started it (it was not running before).
  if [ -f "$RUN_DIR/db-started" ]; then
    bash scripts/db.sh stop
    rm -f "$RUN_DIR/db-started"
  fi
  exit 0
fi

stop_all
mkdir -p "$RUN_DIR/nginx-temp"

dotnet build Backend.sln -nologo -v quiet
pg_isready -q -h 127.0.0.1 -p "${PGPORT:-55432}" || touch "$RUN_DIR/db-started"
bash scripts/db.sh

nohup mono stubs/KbService/bin/Debug/net48/KbService.exe "$KB_PORT" "$RUN_DIR/kb-articles.jsonl" \
  >"$RUN_DIR/kb.log" 2>&1 &
echo $! >"$RUN_DIR/kb.pid"

MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:"$FCGI_PORT" \
  >"$RUN_DIR/fastcgi.log" 2>&1 &
echo $! >"$RUN_DIR/fastcgi.pid"

cat >"$RUN_DIR/nginx.conf" <<EOF
worker_processes 1;
daemon off;
pid $RUN_DIR/nginx-master.pid;
error_log $RUN_DIR/nginx-error.log;
events { worker_connections 64; }
http {
  access_log $RUN_DIR/nginx-access.log;
  client_body_temp_path $RUN_DIR/nginx-temp/body;
  fastcgi_temp_path $RUN_DIR/nginx-temp/fastcgi;
  proxy_temp_path $RUN_DIR/nginx-temp/proxy;
  uwsgi_temp_path $RUN_DIR/nginx-temp/uwsgi;
  scgi_temp_path $RUN_DIR/nginx-temp/scgi;
  client_max_body_size 50m;
  server {
    listen 127.0.0.1:$API_PORT;
    root $ROOT/src;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
EOF
nohup nginx -p "$RUN_DIR" -e "$RUN_DIR/nginx-error.log" -c "$RUN_DIR/nginx.conf" \
  >"$RUN_DIR/nginx.log" 2>&1 &
echo $! >"$RUN_DIR/nginx.pid"

# The first request starts the ASP.NET application; 502/503/504 mean it is not there yet.
URL="http://127.0.0.1:$API_PORT/"
for _ in $(seq 120); do
  for name in kb fastcgi nginx; do
    kill -0 "$(cat "$RUN_DIR/$name.pid")" 2>/dev/null || { echo "$name exited; see the logs in $RUN_DIR" >&2; stop_all; exit 1; }
  done
  code=$(curl -s -o /dev/null -w '%{http_code}' "${URL}api/Model/Models" || true)
  case "$code" in 000|502|503|504) sleep 1 ;; *) echo "API on $URL (e.g. ${URL}api/Ticket/GetBasicInfo); logs in $RUN_DIR"; exit 0 ;; esac
done
echo "The API did not answer on $URL; see the logs in $RUN_DIR" >&2
stop_all
exit 1
