#!/usr/bin/env bash
# Builds every project and runs all tests, with the SQL Server stand-in (stubs/SqlServer) on port
# 14330 loaded with the schema; stops it at the end.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build Backend.sln
dotnet build stubs/SqlServer

dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 008_IxririoBaseDataEntities/schema.sql &
standin=$!
trap 'kill $standin' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; do kill -0 $standin; sleep 0.2; done

dotnet test Backend.sln --no-build
