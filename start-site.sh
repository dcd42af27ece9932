#!/bin/bash
# Starts the WeltaVex contractor web site (019_WeltaVexContractorSite/web) under Mono:
# nginx on 127.0.0.1:$SITE_PORT in front of fastcgi-mono-server4 on 127.0.0.1:$SITE_FASTCGI_PORT.
#
#   ./start-site.sh          build the site, (re)start it, print its URL
#   ./start-site.sh stop     stop what an earlier run started
#
# Settings (environment):
#   SITE_PORT          port nginx listens on (default 8080)
#   SITE_FASTCGI_PORT  port fastcgi-mono-server4 listens on (default SITE_PORT + 1000)
#   SITE_RUN_DIR       folder for the nginx config, pid files and logs (default /tmp/weltavex-site)
#   SITE_NO_BUILD=1    skip the dotnet build (the site is already built)
#   FLEET_PORT         port of the Fleet server's stand-in (stubs/FleetServer), started beside the
#                      site on 127.0.0.1 (default 8090); the site's FleetAssetServiceAddress points at it
#   SQL_PORT           port of the SQL Server stand-in (stubs/SqlServer), started beside the site on
#                      127.0.0.1 (default 1433); the site's DbConntionString points at it
#   SQL_DATA           folder of its database files (default SITE_RUN_DIR/sql); kept between runs
#   SITE_COMPANY       the site's company (SYSPARAMS CompanyID) when its database is first set up:
#                      a company the Fleet stand-in knows (default WeltaVex)
#   FIC_DB             the FIC database's name (SYSPARAMS FICSysDBName, default WeltaVexFIC)
# Needs: apt-get install -y mono-complete nginx mono-fastcgi-server4 libgdiplus  (and the .NET SDK to build)
set -euo pipefail

ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
WEB="$ROOT/019_WeltaVexContractorSite/web"
SITE_PORT="${SITE_PORT:-8080}"
SITE_FASTCGI_PORT="${SITE_FASTCGI_PORT:-$((SITE_PORT + 1000))}"
RUN="${SITE_RUN_DIR:-/tmp/weltavex-site}"
FLEET_PORT="${FLEET_PORT:-8090}"
FLEET_URL="http://127.0.0.1:$FLEET_PORT/fleet/"
SQL_PORT="${SQL_PORT:-1433}"
SQL_DATA="${SQL_DATA:-$RUN/sql}"
SITE_COMPANY="${SITE_COMPANY:-WeltaVex}"
FIC_DB="${FIC_DB:-WeltaVexFIC}"
SQL_SERVER="Data Source=127.0.0.1,$SQL_PORT;User ID=weltavex;Password=weltavex;Connect Timeout=5"
DB_STRING="$SQL_SERVER;Initial Catalog=WeltaVexContractor"
JRE_DB_STRING="$SQL_SERVER;Initial Catalog=JRE_WeltaVex"

# Ends the process whose id is in pid file $1, if it is still the program named $2.
stop_pid() {
    local file="$1" name="$2" pid i
    [ -f "$file" ] || return 0
    pid="$(cat "$file" 2>/dev/null || true)"
    rm -f "$file"
    [ -n "$pid" ] && [ -r "/proc/$pid/cmdline" ] || return 0
    tr '\0' ' ' < "/proc/$pid/cmdline" | grep -q "$name" || return 0
    kill "$pid" 2>/dev/null || true
    for i in $(seq 1 50); do
        kill -0 "$pid" 2>/dev/null || return 0
        sleep 0.1
    done
    kill -9 "$pid" 2>/dev/null || true
}

stop_site() {
    stop_pid "$RUN/nginx.pid" nginx
    stop_pid "$RUN/fastcgi.pid" fastcgi-mono-server4
    stop_pid "$RUN/fleet.pid" FleetServer.exe
    stop_pid "$RUN/sql.pid" SqlServer.exe
}

case "${1:-start}" in
    stop) stop_site; echo "Site stopped."; exit 0 ;;
    start) ;;
    *) echo "usage: $0 [start|stop]" >&2; exit 2 ;;
esac

stop_site

if [ "${SITE_NO_BUILD:-}" != "1" ]; then
    dotnet build "$ROOT/019_WeltaVexContractorSite/019_WeltaVexContractorSite.csproj"
    dotnet build "$ROOT/stubs/FleetServer/FleetServer.csproj"
    dotnet build "$ROOT/stubs/SqlServer/SqlServer.csproj"
    dotnet build "$ROOT/020_WeltaVexServicesDatabase/example/CreateDatabase.csproj"
fi

mkdir -p "$RUN/temp" "$SQL_DATA"
NGINX_USER=""
if [ "$(id -u)" = "0" ]; then
    # nginx's built-in worker user (nobody:nobody) has no group on Debian; use www-data.
    NGINX_USER="user www-data;"
    chown www-data "$RUN/temp"
fi

cat > "$RUN/nginx.conf" <<EOF
$NGINX_USER
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/temp/body;
    proxy_temp_path $RUN/temp/proxy;
    fastcgi_temp_path $RUN/temp/fastcgi;
    uwsgi_temp_path $RUN/temp/uwsgi;
    scgi_temp_path $RUN/temp/scgi;
    server {
        listen 127.0.0.1:$SITE_PORT;
        root $WEB;
        # The site's own request limit (Web.config's httpRuntime sets no maxRequestLength: ASP.NET's 4096 KB), not nginx's 1 MB.
        client_max_body_size 4m;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$SITE_FASTCGI_PORT;
        }
    }
}
EOF

export MONO_IOMAP=all
nohup mono "$ROOT/stubs/FleetServer/bin/Debug/FleetServer.exe" --url "$FLEET_URL" --contractor-db "$DB_STRING" \
    > "$RUN/fleet.out" 2>&1 < /dev/null &
echo $! > "$RUN/fleet.pid"
nohup mono "$ROOT/stubs/SqlServer/bin/Debug/SqlServer.exe" --port "$SQL_PORT" --data "$SQL_DATA" \
    > "$RUN/sql.out" 2>&1 < /dev/null &
echo $! > "$RUN/sql.pid"
for i in $(seq 1 100); do
    timeout 1 bash -c 'exec 3<>"/dev/tcp/127.0.0.1/$1"' _ "$SQL_PORT" 2>/dev/null && break
    sleep 0.2
done
# The site's databases, set up as an installer would when they don't exist yet: the contractor
# database with its SYSPARAMS CompanyID and FICSysDBName, and the FIC database (empty: the site's
# start creates its objects).
if [ ! -f "$SQL_DATA/weltavexcontractor.db" ]; then
    mono "$ROOT/020_WeltaVexServicesDatabase/example/bin/Debug/CreateDatabase.exe" Empty "$SQL_SERVER;Initial Catalog=$FIC_DB"
    mono "$ROOT/020_WeltaVexServicesDatabase/example/bin/Debug/CreateDatabase.exe" Contractor "$DB_STRING" \
        "CompanyID=$SITE_COMPANY" "FICSysDBName=$FIC_DB"
fi
# FilterQ's machine tasks database (the appSetting JRE_WeltaVexDb, set below), made by 018's script.
if [ ! -f "$SQL_DATA/jre_weltavex.db" ]; then
    mono "$ROOT/020_WeltaVexServicesDatabase/example/bin/Debug/CreateDatabase.exe" Script "$JRE_DB_STRING" \
        "$ROOT/018_WeltaVexContractor/src/FilterQ/machinetasks.sql"
fi
# The site reads the Fleet server's address and its database from the FleetAssetServiceAddress and
# DbConntionString appSettings; this run's values go into site.local.config, which Web.config's
# appSettings take over.
cat > "$WEB/site.local.config" <<EOF
<appSettings>
  <add key="FleetAssetServiceAddress" value="$FLEET_URL" />
  <add key="DbConntionString" value="$DB_STRING" />
  <add key="JRE_WeltaVexDb" value="$JRE_DB_STRING" />
</appSettings>
EOF

nohup fastcgi-mono-server4 "/applications=/:$WEB" "/socket=tcp:127.0.0.1:$SITE_FASTCGI_PORT" \
    /printlog "/logfile=$RUN/fastcgi.log" > "$RUN/fastcgi.out" 2>&1 < /dev/null &
echo $! > "$RUN/fastcgi.pid"

if ! nginx -e "$RUN/nginx-error.log" -c "$RUN/nginx.conf" -g 'daemon on;'; then
    echo "nginx did not start; see $RUN/nginx-error.log" >&2
    stop_site
    exit 1
fi

# HTTP status of GET / on the site, or 000 (plain bash: curl is not on a fresh Debian).
http_status() {
    timeout 20 bash -c 'exec 3<>"/dev/tcp/127.0.0.1/$1" || exit 1
        printf "GET / HTTP/1.0\r\nHost: 127.0.0.1\r\n\r\n" >&3
        read -r _ code _ <&3 && echo "$code"' _ "$SITE_PORT" 2>/dev/null || echo 000
}

# Wait (bounded) until the site's application answers; the first request starts it.
URL="http://127.0.0.1:$SITE_PORT/"
deadline=$((SECONDS + 90))
while [ "$SECONDS" -lt "$deadline" ]; do
    if ! kill -0 "$(cat "$RUN/fastcgi.pid")" 2>/dev/null; then
        break
    fi
    code="$(http_status)"
    case "$code" in
        000|502|503|504) sleep 1 ;;
        *) echo "Site running at $URL"; exit 0 ;;
    esac
done
echo "The site did not answer at $URL; see $RUN/fastcgi.out and $RUN/nginx-error.log" >&2
stop_site
exit 1
