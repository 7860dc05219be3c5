#!/usr/bin/env bash
# Builds, starts everything on its own ports, runs the tests, stops what it started.
set -e
cd "$(dirname "$0")/.."
bash scripts/setup.sh
trap 'bash scripts/serve.sh stop run-test' EXIT
bash scripts/serve.sh start run-test 8090 9010 14343 easypay_test
EASYPAY_URL=http://127.0.0.1:8090/ dotnet test tests/EasyPay.Tests
