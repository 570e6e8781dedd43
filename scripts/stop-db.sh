#!/usr/bin/env bash
# Stops the SQL Server stand-in (TDS server forwarding to MariaDB) and the private MariaDB started by start-db.sh.
DIR=${GARDABEX_DB_DIR:-/tmp/gardabex-db}
if [ -f "$DIR/standin.pid" ]; then kill "$(cat "$DIR/standin.pid")" 2>/dev/null; rm -f "$DIR/standin.pid"; fi
mariadb-admin --no-defaults --socket="$DIR/mysqld.sock" -uroot shutdown 2>/dev/null || true
