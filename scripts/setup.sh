#!/usr/bin/env bash
# Installs what this machine lacks (Mono, MariaDB) and builds the solution.
set -e
cd "$(dirname "$0")/.."
if ! command -v mono >/dev/null || ! command -v mcs >/dev/null || ! command -v mariadbd >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mariadb-server >/dev/null
fi
dotnet build Gardabex.slnx -nologo -v q
