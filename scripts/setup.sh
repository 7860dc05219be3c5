#!/usr/bin/env bash
# Installs the Debian packages the back end runs on (idempotent; quick when all are there).
set -e
pkgs="mono-fastcgi-server4 libgdiplus nginx-light postgresql"
missing=""
for p in $pkgs; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
