#!/usr/bin/env bash
# Stand-in for the panel's database server: starts MariaDB (Debian's mariadb-server) on this
# machine, on 127.0.0.1 at port $PSA_DB_PORT (3307), and loads stubs/psa.sql into database "psa".
# It prints the connection setting PSA_DB; the tests and the start use that value when it is unset.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir=${PSA_DB_DIR:-/tmp/psa9dumpagent-mariadb}
port=${PSA_DB_PORT:-3307}
sock=$dir/mysqld.sock
if ! mariadb-admin --socket="$sock" -u root ping >/dev/null 2>&1; then
  if [ ! -d "$dir/data/mysql" ]; then
    mkdir -p "$dir/data"
    mariadb-install-db --user=root --datadir="$dir/data" --auth-root-authentication-method=normal >"$dir/install.log" 2>&1
  fi
  setsid mariadbd --no-defaults --user=root --datadir="$dir/data" --socket="$sock" --port="$port" \
    --bind-address=127.0.0.1 --pid-file="$dir/mariadbd.pid" --log-error="$dir/error.log" </dev/null >/dev/null 2>&1 &
  for _ in $(seq 120); do
    mariadb-admin --socket="$sock" -u root ping >/dev/null 2>&1 && break
    sleep 0.5
  done
fi
mariadb --socket="$sock" -u root -e "CREATE DATABASE IF NOT EXISTS psa"
mariadb --socket="$sock" -u root psa < "$here/psa.sql"
echo "PSA_DB=Server=127.0.0.1;Port=$port;User ID=root;Database=psa"
