#!/usr/bin/env bash
# SQL Server for the suite: Debian's PostgreSQL 15 (cluster 15/main) holding the AudioService
# database (db/AudioService.sql), and the TDS stand-in (stubs/SqlServer) on 127.0.0.1:1433 and
# UDP 1434 in front of it. Idempotent: starts only what is not running, reloads the schema.
set -euo pipefail
cd "$(dirname "$0")/../.."
pgsu() { if [ "$(id -u)" = 0 ]; then su postgres -c "$1"; else sudo -u postgres sh -c "$1"; fi; }

pg_lsclusters -h 2>/dev/null | grep -q '^15 *main ' || pg_createcluster 15 main >/dev/null
pg_lsclusters -h | grep -q '^15 *main .* online' || pg_ctlcluster 15 main start
for i in $(seq 1 50); do pg_isready -q -h 127.0.0.1 -p 5432 && break; sleep 0.2; done

# The stand-in's own PostgreSQL role (stubs/SqlServer/App.config) owns the database.
pgsu "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname = 'sqlserver'\" | grep -q 1 || psql -qc \"CREATE ROLE sqlserver LOGIN PASSWORD 'sqlserver'\""
pgsu "psql -qtAc \"SELECT 1 FROM pg_database WHERE datname = 'AudioService'\" | grep -q 1 || createdb -O sqlserver AudioService"
PGPASSWORD=sqlserver PGOPTIONS="-c client_min_messages=warning" psql -q -h 127.0.0.1 -U sqlserver -d AudioService -v ON_ERROR_STOP=1 --single-transaction -f db/AudioService.sql >/dev/null

answers() { (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; }
answers && exit 0
exe=stubs/SqlServer/bin/SqlServer.exe
[ -f "$exe" ] || dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v:q >/dev/null
setsid mono "$exe" >"${TMPDIR:-/tmp}/sqlserver-standin.log" 2>&1 < /dev/null &
for i in $(seq 1 50); do answers && exit 0; sleep 0.2; done
echo "SQL Server stand-in did not start (see ${TMPDIR:-/tmp}/sqlserver-standin.log)"; exit 1
