#!/usr/bin/env bash
# Starts the program: moto_server (S3 and DynamoDB) and the HuntTagApi backend stand-in on 127.0.0.1,
# seeds them, then boots the device with the app on its text screen. Commands come from standard input.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
AWS_ENDPOINT_URL=$(bash scripts/moto.sh)
export AWS_ENDPOINT_URL
export AWS_ACCESS_KEY_ID=${AWS_ACCESS_KEY_ID:-testing} AWS_SECRET_ACCESS_KEY=${AWS_SECRET_ACCESS_KEY:-testing} AWS_REGION=${AWS_REGION:-us-west-2}
bash scripts/seed.sh >&2
dotnet build -v q -nologo stubs/HuntTagHost/HuntTagHost.csproj >&2
dotnet build -v q -nologo stubs/HuntTagApi/HuntTagApi.csproj >&2
api="http://127.0.0.1:${HUNTTAG_API_PORT:-5080}"
if ! curl -s -o /dev/null "$api/"; then
    mkdir -p .run
    nohup dotnet stubs/HuntTagApi/bin/Debug/net10.0/HuntTagApi.dll > .run/api.log 2>&1 &
    for _ in $(seq 1 100); do
        curl -s -o /dev/null "$api/" && break
        sleep 0.2
    done
fi
export AWS_ENDPOINT_URL_COGNITO_IDENTITY_PROVIDER=$api SENDGRID_HOST=$api
exec dotnet stubs/HuntTagHost/bin/Debug/net10.0/HuntTagHost.dll
