#!/usr/bin/env bash
# Stand-in hosts for the library's tests and example: installs (if missing) and starts, on 127.0.0.1,
# MariaDB standing in for the product's SQL Server, Redis, and PostgreSQL for CAP's storage;
# creates the databases and loads db/schema.sql. Runs unattended as root, again and again.
set -euo pipefail
cd "$(dirname "$0")/.."
DB_PASSWORD="${PRILEVAN_DB_PASSWORD:-prilevan}"

need=()
command -v mariadbd >/dev/null 2>&1 || [ -x /usr/sbin/mariadbd ] || need+=(mariadb-server)
command -v redis-server >/dev/null 2>&1 || need+=(redis-server)
command -v pg_ctlcluster >/dev/null 2>&1 || need+=(postgresql)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

service mariadb start >/dev/null 2>&1 || service mariadb restart >/dev/null
redis-cli -h 127.0.0.1 ping >/dev/null 2>&1 || redis-server --bind 127.0.0.1 --port 6379 --save '' --appendonly no --daemonize yes >/dev/null
cluster=$(pg_lsclusters -h | awk 'NR==1{print $1" "$2}')
pg_ctlcluster $cluster start >/dev/null 2>&1 || true

for i in $(seq 1 30); do mariadb -e "select 1" >/dev/null 2>&1 && break; sleep 1; done
mariadb -e "ALTER USER 'root'@'localhost' IDENTIFIED VIA unix_socket OR mysql_native_password USING PASSWORD('$DB_PASSWORD')"
for db in prilevan prilevan_other; do
  mariadb -e "DROP DATABASE IF EXISTS $db; CREATE DATABASE $db CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci"
  mariadb "$db" < db/schema.sql
done

for i in $(seq 1 30); do su postgres -c "psql -qAtc 'select 1'" >/dev/null 2>&1 && break; sleep 1; done
su postgres -c "psql -qc \"ALTER USER postgres PASSWORD '$DB_PASSWORD'\"" >/dev/null
su postgres -c "psql -qAtc \"SELECT 1 FROM pg_database WHERE datname='prilevan_cap'\"" | grep -q 1 \
  || su postgres -c "psql -qc 'CREATE DATABASE prilevan_cap'" >/dev/null
echo "servers ready: mariadb 127.0.0.1:3306, redis 127.0.0.1:6379, postgresql 127.0.0.1:5432"
