#!/usr/bin/env bash
# Builds every project and runs all tests, with MariaDB (started when it isn't running, with the
# database and user that tests/App.config names) and the SQL Server stand-in (stubs/SqlServer) on
# port 14330 loaded with the schema; stops what it started.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build Backend.sln
dotnet build stubs/SqlServer

stop=""
trap 'eval "$stop"' EXIT
if ! mysqladmin ping --silent 2>/dev/null; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    mysqld_safe >/dev/null &
    stop="mysqladmin shutdown;"
    until mysqladmin ping --silent 2>/dev/null; do sleep 0.5; done
fi
mysql -uroot -e "CREATE DATABASE IF NOT EXISTS garranix_test;
    CREATE USER IF NOT EXISTS 'garranix'@'%' IDENTIFIED BY 'garranix';
    GRANT ALL ON garranix_test.* TO 'garranix'@'%';"

dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 Ixririo.Base.Data.Entities/schema.sql &
stop="kill $!; $stop"
until (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; do kill -0 $!; sleep 0.2; done

dotnet test Backend.sln --no-build
