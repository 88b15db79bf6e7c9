#!/usr/bin/env bash
# Arranca un servidor MariaDB privado (datos y socket en una carpeta temporal, sin puerto TCP),
# crea la base de datos con esquema.sql y datos_demo.sql, escribe el odbc.ini de su DSN y, si se le dan argumentos,
# los ejecuta con ODBCINI y PS_DSN puestos. Una segunda corrida reutiliza el servidor y recrea la base.
# Uso: bash basedatos/servidor.sh [comando ...]
set -euo pipefail
aqui=$(cd "$(dirname "$0")" && pwd)
dir=${PS_BD_DIR:-/tmp/ps-mariadb}
export PS_DSN=${PS_DSN:-PuntoVentaPS}
base=puntoventa
sock=$dir/mysqld.sock

mkdir -p "$dir"
if ! mariadb-admin --socket="$sock" -uroot ping >/dev/null 2>&1; then
  if [ ! -d "$dir/datos/mysql" ]; then
    mariadb-install-db --user=root --datadir="$dir/datos" --skip-test-db --auth-root-authentication-method=socket >"$dir/instalar.log" 2>&1
  fi
  setsid mariadbd --no-defaults --user=root --datadir="$dir/datos" --socket="$sock" --skip-networking \
    --pid-file="$dir/mariadbd.pid" --log-error="$dir/error.log" </dev/null >/dev/null 2>&1 &
  for _ in $(seq 60); do
    mariadb-admin --socket="$sock" -uroot ping >/dev/null 2>&1 && break
    sleep 0.5
  done
  mariadb-admin --socket="$sock" -uroot ping >/dev/null || { cat "$dir/error.log" >&2; exit 1; }
fi

mariadb --socket="$sock" -uroot <<SQL
SET GLOBAL sql_mode='ONLY_FULL_GROUP_BY,STRICT_TRANS_TABLES,ERROR_FOR_DIVISION_BY_ZERO,NO_AUTO_CREATE_USER,NO_ENGINE_SUBSTITUTION';
DROP DATABASE IF EXISTS $base;
CREATE DATABASE $base CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'ps'@'localhost' IDENTIFIED BY 'ps';
GRANT ALL ON $base.* TO 'ps'@'localhost';
SQL
cat "$aqui/esquema.sql" "$aqui/datos_demo.sql" | mariadb --socket="$sock" -uroot "$base"

cat >"$dir/odbc.ini" <<INI
[$PS_DSN]
Driver=$(find /usr/lib -name libmaodbc.so | head -n 1)
Socket=$sock
Database=$base
User=ps
Password=ps
INI
export ODBCINI="$dir/odbc.ini"
echo "MariaDB listo: DSN=$PS_DSN (ODBCINI=$ODBCINI)"

if [ $# -gt 0 ]; then
  exec "$@"
fi
