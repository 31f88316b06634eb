#!/usr/bin/env bash
# Starts the stand-ins on this machine (SQL Server, the platform and its sign-in, Azure Blob through
# Azurite, Amazon S3 through moto), creates the storage containers and bucket, then starts the
# program pointed at them. Stopping the program stops the stand-ins.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run="$root/.run"
mkdir -p "$run"
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT

wait_port() { for _ in $(seq 120); do (echo >"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return; sleep 0.5; done; echo "port $1 did not open" >&2; exit 1; }

[ -d "$root/stubs/storage/node_modules" ] || (cd "$root/stubs/storage" && npm ci --no-audit --no-fund)
command -v moto_server >/dev/null || { echo "moto_server (Python package moto[server]) is required for the S3 stand-in" >&2; exit 1; }

dotnet build "$root/stubs/SqlServer" -v q -nologo
dotnet build "$root/stubs/Platform" -v q -nologo
dotnet build "$root/SellarioDataLakeExporter/src" -v q -nologo

"$root/stubs/storage/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort 10000 --location "$run/azurite" --skipApiVersionCheck --silent & pids+=($!)
moto_server -H 127.0.0.1 -p 4566 >"$run/moto.log" 2>&1 & pids+=($!)
dotnet run --no-build --project "$root/stubs/SqlServer" -- --port 14333 --user sa --password 'Demo#Pass1' >"$run/sqlserver.log" 2>&1 & pids+=($!)
dotnet run --no-build --project "$root/stubs/Platform" -- --port 5080 >"$run/platform.log" 2>&1 & pids+=($!)
for port in 10000 4566 14333 5080; do wait_port $port; done

# Azurite's well-known development account and key.
export AZURITE_ACCOUNT=devstoreaccount1
export AZURITE_KEY='Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw=='
node "$root/stubs/storage/create-containers.js" "http://127.0.0.1:10000/$AZURITE_ACCOUNT" "$AZURITE_ACCOUNT" "$AZURITE_KEY" lists tables
curl -sf -X PUT http://127.0.0.1:4566/datalake >/dev/null && echo "bucket datalake ready"

export DATAHUB_AUTHORITY=http://127.0.0.1:5080
export DATAHUB_API=http://127.0.0.1:5080/
export 'DATAHUB_REGION_API=http://127.0.0.1:5080/{region}/'
export 'DATALAKE_AZURE_BLOB_ENDPOINT=http://127.0.0.1:10000/{account}'
export AWS_ENDPOINT_URL_S3=http://127.0.0.1:4566
export PATH="$root/stubs/browser:$PATH"

cd "$root"
dotnet run --no-build --project "$root/SellarioDataLakeExporter/src"
