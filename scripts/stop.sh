#!/bin/bash
# Stops what start.sh started.
cd "$(dirname "$0")/.."
RUN=${HK_RUN:-/tmp/hk-run}
nginx -p "$RUN" -c "$PWD/conf/nginx.conf" -s stop 2>/dev/null
for p in fastcgi smtp sqlserver; do [ -f "$RUN/$p.pid" ] && kill $(cat "$RUN/$p.pid") 2>/dev/null; rm -f "$RUN/$p.pid"; done
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | tail -1)
su postgres -c "$PGBIN/pg_ctl -D $RUN/pg -m fast stop" >/dev/null 2>&1
true
