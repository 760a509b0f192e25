#!/usr/bin/env bash
# The project's commands: ./run.sh test | api | portal  (see README.md)
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
RUN="$ROOT/.run"
DB_PORT="${DB_PORT:-33061}"        # MariaDB, behind the SQL Server stand-in
TDS_PORT="${TDS_PORT:-14330}"      # the SQL Server stand-in (stubs/SqlServer)
WEB_PORT="${WEB_PORT:-8080}"       # nginx in front of the web program
FCGI_PORT="${FCGI_PORT:-9000}"     # fastcgi-mono-server4
SMTP_PORT="${SMTP_PORT:-2525}"     # local SMTP receiver
VAULT_PORT="${VAULT_PORT:-8091}"   # the card vault stand-in (stubs/CardVault)
export DB_PORT TDS_PORT SMTP_PORT
export DG_DATABASESERVER="127.0.0.1,$TDS_PORT"
mkdir -p "$RUN"

need_packages() {
  local missing=()
  for p in mono-complete mono-fastcgi-server4 nginx-light mariadb-server \
           libmono-microsoft-web-infrastructure1.0-cil python3-aiosmtpd; do
    dpkg -s "$p" >/dev/null 2>&1 || missing+=("$p")
  done
  if [ ${#missing[@]} -gt 0 ]; then
    echo "Installing: ${missing[*]}"
    SUDO=""; [ "$(id -u)" -ne 0 ] && SUDO=sudo
    $SUDO apt-get update
    DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y "${missing[@]}"
  fi
}

PIDS=()
stop_all() {
  for p in "${PIDS[@]:-}"; do [ -n "$p" ] && kill "$p" 2>/dev/null || true; done
  [ -f "$RUN/mysql/mysqld.pid" ] && kill "$(cat "$RUN/mysql/mysqld.pid")" 2>/dev/null || true
  wait 2>/dev/null || true
}

wait_port() { # port, name
  for _ in $(seq 1 120); do
    (echo >"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
    sleep 0.5
  done
  echo "$2 did not start on port $1" >&2; return 1
}

sql() { mariadb --no-defaults -uroot --socket="$RUN/mysql.sock" "$@"; }

start_db() {
  local fresh=0
  if [ ! -d "$RUN/mysql/mysql" ]; then
    rm -rf "$RUN/mysql"; mkdir -p "$RUN/mysql"
    mariadb-install-db --no-defaults --datadir="$RUN/mysql" --user="$(id -un)" \
      --auth-root-authentication-method=socket --skip-test-db >"$RUN/mysql-install.log" 2>&1
    fresh=1
  fi
  mariadbd --no-defaults --datadir="$RUN/mysql" --socket="$RUN/mysql.sock" \
    --port="$DB_PORT" --bind-address=127.0.0.1 --user="$(id -un)" --sql-mode=MSSQL \
    --pid-file="$RUN/mysql/mysqld.pid" --log-error="$RUN/mysql.err" \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
    --lower-case-table-names=1 --log-bin-trust-function-creators=1 &
  PIDS+=($!)
  wait_port "$DB_PORT" MariaDB
  if [ "$fresh" = 1 ]; then load_db; fi
}

# db/CoSystem/*.sql go into CoSystem, db/Company/*.sql into the company database (named in
# db/CoSystem's CoCompanies row), each folder's files in name order.
COMPANY_DB=DGCompany
load_db() {
  sql -e "CREATE DATABASE IF NOT EXISTS CoSystem; CREATE DATABASE IF NOT EXISTS $COMPANY_DB;
          CREATE USER IF NOT EXISTS 'dgweb'@'127.0.0.1' IDENTIFIED BY 'dgweb';
          GRANT ALL ON *.* TO 'dgweb'@'127.0.0.1'; FLUSH PRIVILEGES;"
  for f in "$ROOT"/db/CoSystem/*.sql; do [ -e "$f" ] && sql CoSystem <"$f"; done
  for f in "$ROOT"/db/Company/*.sql; do [ -e "$f" ] && sql "$COMPANY_DB" <"$f"; done
  return 0
}

start_tds() {
  dotnet build "$ROOT/stubs/SqlServer/SqlServer.csproj" -c Release -o "$RUN/tds" -v q -nologo >"$RUN/tds-build.log" 2>&1 \
    || { cat "$RUN/tds-build.log"; return 1; }
  dotnet "$RUN/tds/SqlServer.dll" --port "$TDS_PORT" --mysql-port "$DB_PORT" >"$RUN/tds.log" 2>&1 &
  PIDS+=($!)
  wait_port "$TDS_PORT" "SQL Server stand-in"
}

start_smtp() {
  mkdir -p "$RUN/mail"
  (cd "$RUN/mail" && /usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$SMTP_PORT" -c aiosmtpd.handlers.Mailbox "$RUN/mail/box") \
    >"$RUN/smtp.log" 2>&1 &
  PIDS+=($!)
  wait_port "$SMTP_PORT" "SMTP receiver"
}

# The card vault and the document queue service stand-ins (stubs/CardVault, stubs/DocQueue).
start_vault() {
  /usr/bin/python3 "$ROOT/stubs/CardVault/cardvault.py" --port "$VAULT_PORT" >"$RUN/vault.log" 2>&1 &
  PIDS+=($!)
  wait_port "$VAULT_PORT" "card vault stand-in"
}

start_docqueue() {
  /usr/bin/python3 "$ROOT/stubs/DocQueue/docqueue.py" --socket "$RUN/mysql.sock" --database "$COMPANY_DB" \
    --smtp-port "$SMTP_PORT" >"$RUN/docqueue.log" 2>&1 &
  PIDS+=($!)
}

fresh_db() { stop_all; rm -rf "$RUN/mysql"; }

# A web program (its web root holds web.config and bin/) under fastcgi-mono-server4, behind
# nginx on 127.0.0.1:$WEB_PORT with the repo's nginx.conf filled in.
host_web() { # webroot
  mkdir -p "$RUN/nginx"
  sed -e "s#@WEB_PORT@#$WEB_PORT#g; s#@FCGI_PORT@#$FCGI_PORT#g; s#@WEBROOT@#$1#g; s#@RUN@#$RUN#g" \
    "$ROOT/nginx.conf" >"$RUN/nginx.conf"
  fastcgi-mono-server4 /applications=/:"$1"/ /socket=tcp:127.0.0.1:"$FCGI_PORT" >"$RUN/fastcgi.log" 2>&1 &
  PIDS+=($!)
  wait_port "$FCGI_PORT" fastcgi-mono-server4
  nginx -e "$RUN/nginx-error.log" -c "$RUN/nginx.conf" -p "$RUN/nginx" &
  PIDS+=($!)
  wait_port "$WEB_PORT" nginx
}

cmd="${1:-}"
case "$cmd" in
  test)
    need_packages
    dotnet build "$ROOT/Enterprise.sln" -nologo -v q
    fresh_db
    trap stop_all EXIT
    start_db; start_tds; start_smtp; start_vault; start_docqueue
    for f in "$ROOT"/tests/Enterprise.Tests/db/*.sql; do [ -e "$f" ] && sql "$COMPANY_DB" <"$f"; done
    dotnet test "$ROOT/tests/Enterprise.Tests/Enterprise.Tests.csproj" --no-build -nologo "${@:2}"
    ;;
  api)
    need_packages
    dotnet build "$ROOT/004_PublicAPI/PublicAPI.csproj" -nologo -v q
    trap stop_all EXIT INT TERM
    start_db; start_tds
    host_web "$ROOT/004_PublicAPI"
    echo "Public API: http://127.0.0.1:$WEB_PORT/App_AdaptiONAPIService.asmx (Ctrl-C stops)"
    wait ;;
  portal)
    need_packages
    dotnet build "$ROOT/002_DaltaVikCustomerUI/DaltaVikCustomerUI.csproj" -nologo -v q
    trap stop_all EXIT INT TERM
    start_db; start_tds; start_smtp; start_vault; start_docqueue
    host_web "$ROOT/002_DaltaVikCustomerUI"
    echo "Customer portal: http://127.0.0.1:$WEB_PORT/Gateway/Login (Ctrl-C stops; e-mail lands in $RUN/mail/box)"
    wait ;;
  db)
    need_packages
    trap stop_all EXIT INT TERM
    start_db
    [ "${2:-}" = "--no-tds" ] || start_tds
    echo "MariaDB on 127.0.0.1:$DB_PORT, SQL Server stand-in on 127.0.0.1:$TDS_PORT (Ctrl-C stops)"
    wait ;;
  *)
    echo "usage: ./run.sh test | api | portal" >&2; exit 2 ;;
esac
