#!/bin/bash
# Installs what is missing (Debian packages), builds everything into bin/ and runs all tests.
set -e
cd "$(dirname "$0")"
SUDO=; [ "$(id -u)" = 0 ] || SUDO=sudo
need=
for p in mono-complete xvfb dcmtk; do dpkg -s $p >/dev/null 2>&1 || need="$need $p"; done
if [ -n "$need" ]; then $SUDO apt-get update && DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y $need; fi
dotnet build HL7Engine.sln
# tests that open WinForms windows draw on this display
pgrep -x Xvfb >/dev/null || { Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 & sleep 1; }
export DISPLAY=:99
dotnet test tests/HL7Engine.Tests.csproj --no-build
