#!/usr/bin/env bash
# Starts MariaDB for the smGetAuthorization tests (no systemd needed): installs mariadb-server
# when missing, starts it, loads db/authorization.sql and makes the tests' user. Idempotent.
# The tests read SM_DB_HOST (default localhost), SM_DB_PORT, SM_DB_USER, SM_DB_PASSWORD; this script uses the last three.
set -euo pipefail
cd "$(dirname "$0")/.."
port=${SM_DB_PORT:-3306} user=${SM_DB_USER:-smtest} pass=${SM_DB_PASSWORD:-smtest}
sql() { mariadb --protocol=socket -uroot "$@"; }

if [ ! -x /usr/sbin/mariadbd ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get install -y -q mariadb-server >/dev/null 2>&1 ||
    { apt-get update -q >/dev/null && apt-get install -y -q mariadb-server >/dev/null; }
fi

if ! sql -e 'SELECT 1' >/dev/null 2>&1; then
  [ -d /var/lib/mysql/mysql ] ||
    mariadb-install-db --user=mysql --datadir=/var/lib/mysql >/dev/null
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  nohup mysqld_safe --user=mysql --port="$port" >/dev/null 2>&1 &
  for _ in $(seq 60); do sql -e 'SELECT 1' >/dev/null 2>&1 && break; sleep 1; done
fi
sql -e 'SELECT 1' >/dev/null || { echo "mariadb did not start" >&2; exit 1; }

sql < db/authorization.sql
sql <<SQL
CREATE USER IF NOT EXISTS '$user'@'localhost' IDENTIFIED BY '$pass';
CREATE USER IF NOT EXISTS '$user'@'127.0.0.1' IDENTIFIED BY '$pass';
ALTER USER '$user'@'localhost' IDENTIFIED BY '$pass';
ALTER USER '$user'@'127.0.0.1' IDENTIFIED BY '$pass';
GRANT ALL ON sample_authorization.* TO '$user'@'localhost', '$user'@'127.0.0.1';
GRANT ALL ON jdoe_authorization.* TO '$user'@'localhost', '$user'@'127.0.0.1';
SQL
echo "mariadb: up on port $port, user $user"
