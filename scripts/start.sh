#!/usr/bin/env bash
# Starts the program: installs what the host needs (Debian packages), builds, starts MariaDB with the
# schema, then serves src/ through fastcgi-mono-server4 behind nginx on 127.0.0.1:$PORT.
# Settings (environment): PORT (8090), FCGIPORT (9090); MariaDB listens at the port of src/Web.config's DSNDB.
# Everything runs in the background; scripts/stop.sh stops it. Logs and state: .run/ (or $RUNDIR).
# A MariaDB already listening at that port is used as it is.
set -euo pipefail
cd "$(dirname "$0")/.."
ROOT=$PWD
RUN=${RUNDIR:-$ROOT/.run}
WEBROOT=${WEBROOT:-$ROOT/src}
PORT=${PORT:-8090}
FCGIPORT=${FCGIPORT:-9090}
DBPORT=$(sed -n 's/.*key="DSNDB".*Port=\([0-9]*\);.*/\1/p' src/Web.config)
mkdir -p "$RUN"

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v fastcgi-mono-server4 >/dev/null || need+=(mono-fastcgi-server4)
command -v nginx >/dev/null || need+=(nginx-light)
command -v mariadbd >/dev/null || need+=(mariadb-server)
command -v curl >/dev/null || need+=(curl)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -q >/dev/null
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${need[@]}" >/dev/null
fi

[ "${SKIP_BUILD:-}" = 1 ] || dotnet build src/PrivaTo.csproj -nologo -v q

bash scripts/stop.sh >/dev/null 2>&1 || true

# MariaDB, on loopback, with its own data folder; the schema is loaded anew on each start.
if ! (exec 3<>/dev/tcp/127.0.0.1/"$DBPORT") 2>/dev/null; then
  if [ ! -d "$RUN/db/mysql" ]; then
    mariadb-install-db --no-defaults --datadir="$RUN/db" --user=root --auth-root-authentication-method=normal >"$RUN/db-install.log" 2>&1
  fi
  mariadbd --no-defaults --user=root --datadir="$RUN/db" --socket="$RUN/db.sock" --port="$DBPORT" \
    --bind-address=127.0.0.1 --pid-file="$RUN/db.pid" >"$RUN/db.log" 2>&1 &
  for _ in $(seq 60); do [ -S "$RUN/db.sock" ] && break; sleep 0.5; done
  mariadb --no-defaults -S "$RUN/db.sock" -u root <<SQL
DROP DATABASE IF EXISTS privato;
CREATE DATABASE privato;
CREATE USER IF NOT EXISTS 'privato'@'localhost' IDENTIFIED BY 'privato';
CREATE USER IF NOT EXISTS 'privato'@'127.0.0.1' IDENTIFIED BY 'privato';
GRANT ALL ON privato.* TO 'privato'@'localhost';
GRANT ALL ON privato.* TO 'privato'@'127.0.0.1';
SQL
  mariadb --no-defaults -S "$RUN/db.sock" -u root privato < src/App_Data/schema.sql
fi

# The web host.
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/nginx-body;
  fastcgi_temp_path $RUN/nginx-fastcgi;
  proxy_temp_path $RUN/nginx-proxy;
  uwsgi_temp_path $RUN/nginx-uwsgi;
  scgi_temp_path $RUN/nginx-scgi;
  client_max_body_size 50m;
  # A request without a body gets CONTENT_LENGTH 0, as IIS gives it.
  map \$content_length \$privato_content_length { "" 0; default \$content_length; }
  server {
    listen 127.0.0.1:$PORT;
    location / {
      root $WEBROOT;
      fastcgi_pass 127.0.0.1:$FCGIPORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param CONTENT_LENGTH \$privato_content_length;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_read_timeout 300;
    }
  }
}
CONF
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$WEBROOT" /socket=tcp:127.0.0.1:"$FCGIPORT" \
  >"$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx.conf" >"$RUN/nginx.log" 2>&1 &
for _ in $(seq 120); do (exec 3<>/dev/tcp/127.0.0.1/"$FCGIPORT") 2>/dev/null && break; sleep 0.5; done
echo "Serving $WEBROOT at http://127.0.0.1:$PORT/ (logs in $RUN)"
