#!/bin/sh
# Makes the database "tds", its user "tds" (for connections from 127.0.0.1) and the tables of
# schema.sql where they are missing. The user may also make the tests' own database, tds_test.
set -e
cd "$(dirname "$0")"
mysql -u root <<'SQL'
CREATE DATABASE IF NOT EXISTS tds;
CREATE USER IF NOT EXISTS 'tds'@'127.0.0.1' IDENTIFIED BY 'tds';
GRANT ALL ON tds.* TO 'tds'@'127.0.0.1';
GRANT ALL ON tds_test.* TO 'tds'@'127.0.0.1';
SQL
mysql -u root tds < schema.sql
