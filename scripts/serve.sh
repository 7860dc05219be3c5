#!/usr/bin/env bash
# Builds and starts (or stops) one instance of the back end with its own ports and state folder:
#   PostgreSQL (Debian's cluster), the SQL Server stand-in (stubs/SqlServer) loaded with db/easypay.sql,
#   fastcgi-mono-server4 serving a copy of the web root, and nginx in front.
# Usage: serve.sh start|stop <state-dir> <http-port> <fastcgi-port> <tds-port> <pg-database>
set -e
cmd=$1 state=$(realpath -m "$2") http=$3 fcgi=$4 tds=$5 pgdb=$6
root=$(cd "$(dirname "$0")/.." && pwd)

stop() {
  [ -f "$state/pids" ] || return 0
  while read -r pid; do kill "$pid" 2>/dev/null || true; done < "$state/pids"
  sleep 1
  while read -r pid; do kill -9 "$pid" 2>/dev/null || true; done < "$state/pids"
  rm -f "$state/pids"
}
stop
[ "$cmd" = stop ] && exit 0
mkdir -p "$state"

# build the application and the stand-in
(cd "$root/src/EasyPayMobile" && dotnet build -nologo -v q -clp:ErrorsOnly) >&2
(cd "$root/stubs/SqlServer" && dotnet build -nologo -v q -clp:ErrorsOnly -o "$state/sqlserver") >&2

# PostgreSQL: a fresh database for this instance
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
su postgres -c "psql -q -c \"DO \\\$\\\$BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname='easypay') THEN CREATE ROLE easypay LOGIN SUPERUSER PASSWORD 'easypay'; END IF; END\\\$\\\$\"" >/dev/null
su postgres -c "dropdb --if-exists --force $pgdb && createdb -O easypay $pgdb"
pgconn="Host=127.0.0.1;Username=easypay;Password=easypay;Database=$pgdb"
dotnet "$state/sqlserver/SqlServer.dll" --load "$pgconn" "$root/db/easypay.sql"
nohup dotnet "$state/sqlserver/SqlServer.dll" "$tds" "$pgconn" > "$state/sqlserver.log" 2>&1 &
echo $! >> "$state/pids"

# web root copy whose settings point at this instance's stand-in
rm -rf "$state/web" && cp -r "$root/src/EasyPayMobile" "$state/web" && rm -rf "$state/web/obj"
sed -i "s/key=\"ServerName\" value=\"[^\"]*\"/key=\"ServerName\" value=\"127.0.0.1,$tds\"/" "$state/web/Web.config"
mkdir -p "$state/web/temp" "$state/web/view/temp"
nohup fastcgi-mono-server4 --applications=/:"$state/web" --socket=tcp:127.0.0.1:$fcgi > "$state/fastcgi.log" 2>&1 &
echo $! >> "$state/pids"

cat > "$state/nginx.conf" <<CONF
pid $state/nginx.pid;
error_log $state/nginx-error.log;
daemon off;
events {}
http {
  access_log off;
  client_max_body_size 100m;
  client_body_temp_path $state/nginx-body;
  fastcgi_temp_path $state/nginx-fastcgi;
  proxy_temp_path $state/nginx-proxy;
  server {
    listen 127.0.0.1:$http;
    root $state/web;
    location ~ ^/(App_Data|bin)/ { return 404; }
    location / {
      index Default.aspx;
      fastcgi_pass 127.0.0.1:$fcgi;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
nohup nginx -c "$state/nginx.conf" > "$state/nginx.log" 2>&1 &
echo $! >> "$state/pids"

# wait until the application answers
for i in $(seq 1 60); do
  curl -sf -o /dev/null "http://127.0.0.1:$http/Services/Login.asmx/HelloWorld" && exit 0
  sleep 1
done
echo "serve.sh: the application did not answer; see $state/*.log" >&2
exit 1
