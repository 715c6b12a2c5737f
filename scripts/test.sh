#!/usr/bin/env bash
# Builds the solution and runs every test, with the local stand-in servers the tests need.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
AWS_ENDPOINT_URL=$(bash "$root/scripts/moto.sh")
export AWS_ENDPOINT_URL
export AWS_ACCESS_KEY_ID=testing AWS_SECRET_ACCESS_KEY=testing AWS_REGION=us-west-2
# The device tests run their own backend stand-in on the app's port: one left by start.sh is stopped.
pkill -f "HuntTagApi/bin/Debug/net10.0/HuntTagApi.dll" || true
dotnet build "$root/GARLEREX.HuntTag.sln"
dotnet test "$root/GARLEREX.HuntTag.sln" --no-build --blame-hang-timeout 300s
