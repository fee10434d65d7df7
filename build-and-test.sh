#!/bin/bash
# Installs what is missing (Debian packages), builds everything into bin/ and runs all tests.
set -e
cd "$(dirname "$0")"
SUDO=; [ "$(id -u)" = 0 ] || SUDO=sudo
need=
for p in mono-complete xvfb dcmtk mariadb-server sqlite3 libxres1 xdotool; do dpkg -s $p >/dev/null 2>&1 || need="$need $p"; done
if [ -n "$need" ]; then $SUDO apt-get update && DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y $need; fi
dotnet build HL7Engine.sln
# tests that open WinForms windows draw on this display
[ -S /tmp/.X11-unix/X99 ] || { Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 & sleep 1; }
export DISPLAY=:99
# MariaDB on 127.0.0.1:3306 for the data-layer tests, with their user (each test makes its own database)
$SUDO mysqladmin ping --silent 2>/dev/null || { $SUDO service mariadb start || { $SUDO mysqld_safe >/dev/null 2>&1 & }; }
for i in $(seq 60); do $SUDO mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
$SUDO mysql -e "CREATE USER IF NOT EXISTS 'hl7test'@'%' IDENTIFIED BY 'hl7test'; GRANT ALL PRIVILEGES ON *.* TO 'hl7test'@'%'"
dotnet test tests/HL7Engine.Tests.csproj --no-build
