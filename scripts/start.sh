#!/usr/bin/env bash
# Builds and starts everything for use (ports: web 8080, fastcgi 9000, SQL Server stand-in 14333); prints the URL.
# Stop with: scripts/serve.sh stop run
set -e
cd "$(dirname "$0")/.."
bash scripts/setup.sh
bash scripts/serve.sh start run 8080 9000 14333 easypay
echo "http://127.0.0.1:8080/"
