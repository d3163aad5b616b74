#!/usr/bin/env bash
# Builds and starts the service on http://127.0.0.1:8080/ : PostgreSQL with the schema applied (database,
# user and password newpms), the LINE Notify stand-in on 127.0.0.1:8081 (it knows the tokens in
# LINE_NOTIFY_TOKENS, default demo-token, and records what it delivers in run/line-notify.txt),
# Mono's FastCGI host on 127.0.0.1:9000 and nginx in front of it. Run again to restart.
set -e
cd "$(dirname "$0")"
root=$PWD
mkdir -p run
for pid in run/*.pid; do [ -e "$pid" ] && kill "$(cat "$pid")" 2>/dev/null || true; rm -f "$pid"; done

dotnet build src -nologo -v q
dotnet build stubs/LineNotify -nologo -v q

pg_lsclusters -h | grep -q '^15 *main' || pg_createcluster 15 main
pg_ctlcluster 15 main start 2>/dev/null || pg_ctlcluster 15 main status >/dev/null
su postgres -c "psql -qtc \"SELECT 1 FROM pg_roles WHERE rolname = 'newpms'\"" | grep -q 1 ||
    su postgres -c "psql -qc \"CREATE ROLE newpms LOGIN PASSWORD 'newpms'\""
su postgres -c "psql -qtc \"SELECT 1 FROM pg_database WHERE datname = 'newpms'\"" | grep -q 1 ||
    su postgres -c "createdb -O newpms newpms"
PGPASSWORD=newpms PGOPTIONS="-c client_min_messages=warning" psql -q -h 127.0.0.1 -U newpms -d newpms -f src/schema.sql

nohup dotnet stubs/LineNotify/bin/Debug/net10.0/LineNotify.dll 8081 "$root/run/line-notify.txt" \
    ${LINE_NOTIFY_TOKENS:-demo-token} > run/line-notify.log 2>&1 &
echo $! > run/line-notify.pid
nohup fastcgi-mono-server4 /applications=/:"$root/src/" /socket=tcp:127.0.0.1:9000 > run/fastcgi.log 2>&1 &
echo $! > run/fastcgi.pid

cat > run/nginx.conf <<CONF
pid $root/run/nginx.pid;
error_log $root/run/nginx-error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        root $root/src;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
nginx -c "$root/run/nginx.conf"

for i in $(seq 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' -X POST -H 'Content-Type: application/json' -d '{"FileName":""}' \
        http://127.0.0.1:8080/qryTransactionDatalog || true)
    [ "$code" = 200 ] && echo "Back end is up on http://127.0.0.1:8080/" && exit 0
    sleep 1
done
echo "Back end did not start; see run/*.log" >&2
exit 1
