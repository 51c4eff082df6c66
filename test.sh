#!/usr/bin/env bash
# Builds every project and runs all tests.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build Backend.sln
dotnet test Backend.sln --no-build
