#!/usr/bin/env bash
# Installs what this machine lacks (Mono, MariaDB, postfix for its smtp-sink) and builds the
# solution.
set -e
cd "$(dirname "$0")/.."
if ! command -v mono >/dev/null || ! command -v mcs >/dev/null || ! command -v mariadbd >/dev/null || [ ! -x /usr/sbin/smtp-sink ]; then
  apt-get update -qq
  echo "postfix postfix/main_mailer_type select No configuration" | debconf-set-selections
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mariadb-server postfix >/dev/null
fi
dotnet build Gardabex.slnx -nologo -v q
