#!/usr/bin/env bash
# Installs (when missing) and starts Debian's MariaDB server for the Database module's tests, and
# creates their database and user (brarizo_test, brarizo/brarizo on 127.0.0.1).
set -eu
export DEBIAN_FRONTEND=noninteractive
if ! command -v mariadbd >/dev/null 2>&1; then
  apt-get update -qq
  apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mariadbd-safe --user=mysql --bind-address=127.0.0.1 >/dev/null 2>&1 &)
  for i in $(seq 1 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb -e "CREATE DATABASE IF NOT EXISTS brarizo_test;
CREATE USER IF NOT EXISTS 'brarizo'@'127.0.0.1' IDENTIFIED BY 'brarizo';
CREATE USER IF NOT EXISTS 'brarizo'@'localhost' IDENTIFIED BY 'brarizo';
GRANT ALL ON brarizo_test.* TO 'brarizo'@'127.0.0.1';
GRANT ALL ON brarizo_test.* TO 'brarizo'@'localhost';"
