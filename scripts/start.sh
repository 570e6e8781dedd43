#!/usr/bin/env bash
# Starts the back end with what it needs on this machine: MariaDB and the SQL Server stand-in
# (scripts/start-db.sh), the lookup web service stand-in, postfix's smtp-sink on 127.0.0.1:2525
# (each mail it takes becomes a file in /tmp/gardabex-mail), then the back end itself.
# With --background the back end runs in the background (log: /tmp/gardabex-backend.log).
set -e
cd "$(dirname "$0")/.."
root=$(pwd)
wait_port() { for i in $(seq 1 120); do (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.5; done; echo "port $1 did not open" >&2; return 1; }

bash scripts/setup.sh
bash scripts/start-db.sh
mkdir -p /tmp/gardabex-mail
if ! (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null; then
  /usr/sbin/smtp-sink -u root -d "/tmp/gardabex-mail/%M." 127.0.0.1:2525 10 &
  wait_port 2525
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/8732) 2>/dev/null; then
  nohup mono stubs/LookupService/bin/Debug/net48/LookupService.exe 8732 "$root/stubs/LookupService/lookup-values.txt" \
    > /tmp/gardabex-lookup.log 2>&1 < /dev/null &
  wait_port 8732
fi
# Stop the back end that an earlier start.sh started (its pid is in /tmp/gardabex-backend.pid).
pidfile=/tmp/gardabex-backend.pid
if [ -f $pidfile ] && grep -qs Gardabex.BackEnd.exe /proc/$(cat $pidfile)/cmdline; then
  kill "$(cat $pidfile)"
  for i in $(seq 100); do kill -0 "$(cat $pidfile)" 2>/dev/null || break; sleep 0.1; done
fi
rm -f $pidfile
cd BackEnd/bin/Debug/net48
if [ "$1" = "--background" ]; then
  nohup mono Gardabex.BackEnd.exe > /tmp/gardabex-backend.log 2>&1 < /dev/null &
  echo $! > $pidfile
  wait_port 8731
else
  echo $$ > $pidfile
  exec mono Gardabex.BackEnd.exe
fi
