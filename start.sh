#!/usr/bin/env bash
# Starts the back end on http://127.0.0.1:8080/ (PORT to change it): builds what changed, then runs
# the SQL Server stand-in on 127.0.0.1:1433 with the schema and the SQL files given (your own
# accounts, say), fastcgi-mono-server4 with Ixririo.Web on 127.0.0.1:9000, and nginx in front.
# Ctrl-C, or any of them ending, stops them all.
# Usage: bash start.sh [accounts.sql ...]
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
port=${PORT:-8080}
app=$root/Ixririo.Web
run=$(mktemp -d)

dotnet build "$app"
dotnet build "$root/stubs/SqlServer"

trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
trap exit INT TERM
dotnet "$root/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" 1433 "$root/Ixririo.Base.Data.Entities/schema.sql" "$@" &
fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:9000 &

cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    server {
        listen 127.0.0.1:$port;
        root $app;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
nginx -c "$run/nginx.conf" -g 'daemon off;' &
echo "Back end on http://127.0.0.1:$port/"
wait -n
