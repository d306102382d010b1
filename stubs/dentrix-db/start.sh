#!/usr/bin/env bash
# Starts the Dentrix database stand-in: PostgreSQL if it is not running, the role and database
# `dentrix`, then the schema and the practice data set (loaded afresh each time).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
cluster=$(pg_lsclusters --no-header | head -n 1)
read -r version name port status _ <<<"$cluster"
if [[ $status != online* ]]; then
  pg_ctlcluster "$version" "$name" start
fi
psql_admin() { runuser -u postgres -- psql -p "$port" -v ON_ERROR_STOP=1 -q "$@"; }
if [[ -z $(psql_admin -tAc "SELECT 1 FROM pg_roles WHERE rolname = 'dentrix'") ]]; then
  psql_admin -c "CREATE ROLE dentrix LOGIN PASSWORD 'dentrix'"
fi
if [[ -z $(psql_admin -tAc "SELECT 1 FROM pg_database WHERE datname = 'dentrix'") ]]; then
  psql_admin -c "CREATE DATABASE dentrix OWNER dentrix"
fi
export PGPASSWORD=dentrix
psql -h localhost -p "$port" -U dentrix -d dentrix -v ON_ERROR_STOP=1 -q -f "$here/schema.sql" -f "$here/data.sql" >/dev/null
echo "Dentrix database stand-in ready on port $port"
