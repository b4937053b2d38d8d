#!/bin/bash
# Starts what the project needs on this machine (see README): PostgreSQL, the SQL Server stand-in
# (stubs/SqlServer), the catalogs, an SMTP sink, and the web API under fastcgi-mono-server4 behind nginx.
set -e
cd "$(dirname "$0")/.."
ROOT=$PWD
RUN=${HK_RUN:-/tmp/hk-run}
export MONO_IOMAP=all
mkdir -p "$RUN/tmp"
chmod 777 "$RUN"
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | tail -1)
if [ ! -d "$RUN/pg" ]; then
    mkdir -p "$RUN/pg" && chown postgres "$RUN/pg"
    su postgres -c "$PGBIN/initdb -D $RUN/pg -U postgres --auth=trust --encoding=UTF8 --locale=C.UTF-8" >/dev/null
fi
(echo > /dev/tcp/127.0.0.1/5432) 2>/dev/null ||
    su postgres -c "$PGBIN/pg_ctl -D $RUN/pg -l $RUN/pg.log -o '-h 127.0.0.1 -p 5432 -k $RUN' -w start" >/dev/null
nohup dotnet stubs/SqlServer/bin/SqlServer.dll > "$RUN/sqlserver.log" 2>&1 &
echo $! > "$RUN/sqlserver.pid"
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 0.2; done
[ scripts/runsql.cs -nt "$RUN/runsql.exe" ] && mcs -r:System.Data.dll -out:"$RUN/runsql.exe" scripts/runsql.cs >/dev/null
if ! su postgres -c "psql -h 127.0.0.1 -Atc \"select 1 from pg_database where datname='fennenor'\"" | grep -q 1; then
    mono "$RUN/runsql.exe" master <(echo "CREATE DATABASE FENNENOR")
    for f in FENNENOR FENNENOR.Procedures FENNENOR.Data; do mono "$RUN/runsql.exe" FENNENOR 001_BRILEVIO/Database/$f.sql; done
fi
if ! su postgres -c "psql -h 127.0.0.1 -Atc \"select 1 from pg_database where datname='pckassa'\"" | grep -q 1; then
    mono "$RUN/runsql.exe" master <(echo "CREATE DATABASE PCKassa")
    mono "$RUN/runsql.exe" PCKassa stubs/PCKassa/PCKassa.sql
fi
# The till services' settings folders under Mono's CommonApplicationData.
mkdir -p /usr/share/PCKassaHKService /usr/share/PrireRia /usr/share/ZalroRix
grep -q 'smtp.mailhost.example' /etc/hosts || echo '127.0.0.1 smtp.mailhost.example' >> /etc/hosts
nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox "$RUN/mail" > "$RUN/smtp.log" 2>&1 &
echo $! > "$RUN/smtp.pid"
# The web app's working directory: Mono resolves a path such as c:\x.xls below it, in a folder "c:".
mkdir -p "$RUN/c:"
(cd "$RUN" && exec nohup fastcgi-mono-server4 /applications=/:"$ROOT/001_BRILEVIO" /socket=tcp:127.0.0.1:9000 > fastcgi.log 2>&1) &
echo $! > "$RUN/fastcgi.pid"
nginx -p "$RUN" -c "$ROOT/conf/nginx.conf"
# nginx answers 502 until fastcgi-mono-server4 has loaded the application.
for i in $(seq 200); do
    code=$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/api/ServerTime)
    [ "$code" != 000 ] && [ "$code" != 502 ] && break
    sleep 0.3
done
echo "web API at http://127.0.0.1:8080/api/"
