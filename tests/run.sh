#!/usr/bin/env bash
# Builds the whole solution and runs every test. MariaDB is installed when missing, started
# when not running, and given the test database and user the tests connect with.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! command -v mariadbd >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin ping --silent >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    nohup mariadbd --user=mysql --bind-address=127.0.0.1 >/tmp/mariadbd.log 2>&1 &
    for _ in $(seq 60); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb -e "CREATE DATABASE IF NOT EXISTS velvelin_test;
    CREATE USER IF NOT EXISTS 'velvelin'@'127.0.0.1' IDENTIFIED BY 'velvelin';
    GRANT ALL ON velvelin_test.* TO 'velvelin'@'127.0.0.1';"

dotnet build Security.slnx
dotnet test Security.slnx --no-build
