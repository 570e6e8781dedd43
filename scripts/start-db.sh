#!/usr/bin/env bash
# Starts the SQL Server stand-in: a private MariaDB (127.0.0.1:3307, sql_mode=MSSQL, lower_case_table_names=1,
# utf8mb4) with a clean Gardabex database loaded from database/Gardabex.sql, and the TDS server
# stubs/SqlServer (127.0.0.1:14330) forwarding to it. Idempotent: a re-run keeps MariaDB running, recreates
# the Gardabex database, and rebuilds and restarts the stand-in. Needs mariadb-server and the dotnet SDK.
# .NET side: Data Source=127.0.0.1,14330;Initial Catalog=Gardabex;User ID=sa;Password=x
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
DIR=${GARDABEX_DB_DIR:-/tmp/gardabex-db}
PORT=${GARDABEX_DB_PORT:-3307}
TDS_PORT=${GARDABEX_TDS_PORT:-14330}
SOCK=$DIR/mysqld.sock
CNF=$DIR/my.cnf
SQL="mariadb --no-defaults --socket=$SOCK -uroot --default-character-set=utf8mb4"
mkdir -p "$DIR"

if ! mariadb-admin --no-defaults --socket="$SOCK" -uroot ping >/dev/null 2>&1; then
  cat > "$CNF" <<EOF
[mysqld]
datadir=$DIR/data
socket=$SOCK
port=$PORT
bind-address=127.0.0.1
pid-file=$DIR/mysqld.pid
log-error=$DIR/mysqld.err
user=mysql
sql_mode=MSSQL
lower_case_table_names=1
character-set-server=utf8mb4
collation-server=utf8mb4_general_ci
skip-name-resolve
innodb_buffer_pool_size=128M
EOF
  chown mysql:mysql "$DIR"
  if [ ! -d "$DIR/data/mysql" ]; then
    mariadb-install-db --defaults-file="$CNF" --auth-root-authentication-method=socket --skip-test-db >"$DIR/install.log" 2>&1 \
      || { cat "$DIR/install.log"; exit 1; }
  fi
  setsid mariadbd --defaults-file="$CNF" </dev/null >/dev/null 2>&1 &
  for i in $(seq 120); do
    mariadb-admin --no-defaults --socket="$SOCK" -uroot ping >/dev/null 2>&1 && break
    [ "$i" = 120 ] && { echo "MariaDB did not start; see $DIR/mysqld.err" >&2; tail -20 "$DIR/mysqld.err" >&2; exit 1; }
    sleep 0.5
  done
fi

$SQL <<'EOF'
CREATE USER IF NOT EXISTS 'standin'@'%' IDENTIFIED BY 'standin';
CREATE USER IF NOT EXISTS 'standin'@'localhost' IDENTIFIED BY 'standin';
GRANT ALL PRIVILEGES ON *.* TO 'standin'@'%';
GRANT ALL PRIVILEGES ON *.* TO 'standin'@'localhost';
DROP DATABASE IF EXISTS Gardabex;
CREATE DATABASE Gardabex CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
EOF
if [ -f "$ROOT/database/Gardabex.sql" ]; then
  $SQL Gardabex < "$ROOT/database/Gardabex.sql"
fi

# The stand-in: stop ours if running, rebuild, start, wait for the port.
if [ -f "$DIR/standin.pid" ]; then
  kill "$(cat "$DIR/standin.pid")" 2>/dev/null || true
  for i in $(seq 50); do kill -0 "$(cat "$DIR/standin.pid")" 2>/dev/null || break; sleep 0.1; done
  rm -f "$DIR/standin.pid"
fi
dotnet build "$ROOT/stubs/SqlServer/SqlServerStandIn.csproj" -c Release -o "$DIR/standin" --nologo -v q >"$DIR/standin-build.log" 2>&1 \
  || { cat "$DIR/standin-build.log"; exit 1; }
setsid dotnet "$DIR/standin/SqlServerStandIn.dll" "$TDS_PORT" \
  "Server=127.0.0.1;Port=$PORT;User ID=standin;Password=standin;Database=Gardabex" </dev/null >"$DIR/standin.log" 2>&1 &
echo $! > "$DIR/standin.pid"
for i in $(seq 100); do
  (exec 3<>"/dev/tcp/127.0.0.1/$TDS_PORT") 2>/dev/null && break
  if [ "$i" = 100 ] || ! kill -0 "$(cat "$DIR/standin.pid")" 2>/dev/null; then
    echo "SQL Server stand-in did not start; see $DIR/standin.log" >&2; cat "$DIR/standin.log" >&2; exit 1
  fi
  sleep 0.2
done
echo "MariaDB on 127.0.0.1:$PORT, SQL Server stand-in on 127.0.0.1:$TDS_PORT (log $DIR/standin.log)"
