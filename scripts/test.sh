#!/usr/bin/env bash
# Installs what is missing, builds, starts the services the tests use and runs the tests.
set -e
cd "$(dirname "$0")/.."
bash scripts/start.sh --background
dotnet test tests/Gardabex.Tests --no-build -nologo
