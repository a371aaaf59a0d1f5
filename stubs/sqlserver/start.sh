#!/usr/bin/env bash
# Stand-in for SQL Server: starts Debian's PostgreSQL (run as root) and makes what the example host
# and the tests need: the role dynamicgrid, the settings databases dynamicgrid and dynamicgrid_test
# (their tables come from AppDbContext's model when the host starts; the tests make theirs afresh),
# and beside each a database *_sp holding procedures.sql.
set -euo pipefail
cd "$(dirname "$0")"
read -r version cluster _ < <(pg_lsclusters -h | head -1)
pg_ctlcluster "$version" "$cluster" start >/dev/null 2>&1 || true
until pg_isready -q -h localhost; do sleep 1; done

admin() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qtAc "$1"; }
[ -n "$(admin "SELECT 1 FROM pg_roles WHERE rolname = 'dynamicgrid'")" ] ||
    admin "CREATE ROLE dynamicgrid LOGIN CREATEDB PASSWORD 'dynamicgrid'"
for db in dynamicgrid dynamicgrid_test; do
    for name in "$db" "${db}_sp"; do
        [ -n "$(admin "SELECT 1 FROM pg_database WHERE datname = '$name'")" ] ||
            admin "CREATE DATABASE $name OWNER dynamicgrid"
    done
    PGPASSWORD=dynamicgrid PGOPTIONS=--client-min-messages=warning psql -v ON_ERROR_STOP=1 -q -h localhost -U dynamicgrid -d "${db}_sp" -f procedures.sql
done
