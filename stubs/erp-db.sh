#!/usr/bin/env bash
# Stand-in for the ERP's SQL Server database: installs PostgreSQL when it is missing, starts it,
# (re)creates database erp for role kapps (password kapps, over localhost) and loads the tables.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
ver=$(ls /usr/lib/postgresql | sort -V | tail -n 1)
pg_lsclusters -h | grep -q "^$ver main" || pg_createcluster "$ver" main
pg_ctlcluster "$ver" main status >/dev/null || pg_ctlcluster "$ver" main start
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
SET client_min_messages = warning;
DROP DATABASE IF EXISTS erp WITH (FORCE);
DROP ROLE IF EXISTS kapps;
CREATE ROLE kapps LOGIN PASSWORD 'kapps';
CREATE DATABASE erp OWNER kapps;
SQL
for f in stubs/Primavera.sql src/KappsUtils/u_Kapps.sql; do
  PGPASSWORD=kapps psql -q -h localhost -U kapps -d erp -v ON_ERROR_STOP=1 -f "$f"
done
