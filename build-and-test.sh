#!/bin/bash
# Installs what is missing (Debian packages), builds everything into bin/ and runs all tests.
set -e
cd "$(dirname "$0")"
SUDO=; [ "$(id -u)" = 0 ] || SUDO=sudo
need=
for p in mono-complete xvfb dcmtk mariadb-server sqlite3 libxres1 xdotool; do dpkg -s $p >/dev/null 2>&1 || need="$need $p"; done
if [ -n "$need" ]; then $SUDO apt-get update && DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y $need; fi
dotnet build HL7Engine.sln
# tests that open WinForms windows draw on a display of their own (Xvfb picks a free number)
shown=$(mktemp)
Xvfb -displayfd 3 -screen 0 1280x1024x24 3>"$shown" >/dev/null 2>&1 &
trap "kill $! 2>/dev/null" EXIT
for i in $(seq 100); do [ -s "$shown" ] && break; sleep 0.1; done
export DISPLAY=:$(cat "$shown")
# MariaDB on 127.0.0.1:3306 for the data-layer tests, with their user (each test makes its own database)
$SUDO mysqladmin ping --silent 2>/dev/null || { $SUDO service mariadb start || { $SUDO mysqld_safe >/dev/null 2>&1 & }; }
for i in $(seq 60); do $SUDO mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
$SUDO mysql -e "CREATE USER IF NOT EXISTS 'hl7test'@'%' IDENTIFIED BY 'hl7test'; GRANT ALL PRIVILEGES ON *.* TO 'hl7test'@'%'"
dotnet test tests/HL7Engine.Tests.csproj --no-build
