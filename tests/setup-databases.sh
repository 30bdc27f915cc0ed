#!/usr/bin/env bash
# Installs (when missing) and starts MariaDB and PostgreSQL for the database tests, then creates
# (idempotently) the user garvotor/garvotor and a database "shop" with a few tables on each.
# Run as root. Safe to run twice; quick when both servers already run.
set -euo pipefail

if ! command -v mariadbd >/dev/null || ! command -v pg_ctlcluster >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server postgresql
fi

# MariaDB: the init script starts mysqld_safe (there is no systemd here).
if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null || true
fi

# PostgreSQL: the first cluster, created here when the package did not create one.
if [ -z "$(pg_lsclusters -h)" ]; then
    pg_createcluster "$(ls /usr/lib/postgresql | sort -V | tail -1)" main
fi
read -r pg_version pg_cluster _ < <(pg_lsclusters -h | head -1)
if ! pg_isready -q -h 127.0.0.1 -p 5432; then
    pg_ctlcluster "$pg_version" "$pg_cluster" start
fi

for _ in $(seq 60); do
    if mariadb-admin ping >/dev/null 2>&1 && pg_isready -q -h 127.0.0.1 -p 5432; then break; fi
    sleep 1
done
mariadb-admin ping
pg_isready -h 127.0.0.1 -p 5432

mariadb <<'SQL'
CREATE USER IF NOT EXISTS 'garvotor'@'%' IDENTIFIED BY 'garvotor';
CREATE USER IF NOT EXISTS 'garvotor'@'localhost' IDENTIFIED BY 'garvotor';
CREATE DATABASE IF NOT EXISTS shop;
GRANT ALL ON shop.* TO 'garvotor'@'%';
GRANT ALL ON shop.* TO 'garvotor'@'localhost';
CREATE TABLE IF NOT EXISTS shop.customers (
    id INT NOT NULL PRIMARY KEY COMMENT 'Customer number',
    name VARCHAR(100) NOT NULL COMMENT 'Full name',
    email VARCHAR(255) NULL,
    notes LONGTEXT NULL
) COMMENT = 'People who buy';
CREATE TABLE IF NOT EXISTS shop.order_lines (
    order_id INT NOT NULL,
    line_no SMALLINT NOT NULL,
    price DECIMAL(10,2) NOT NULL,
    discount DECIMAL(5,3) NULL,
    PRIMARY KEY (order_id, line_no)
) COMMENT = 'Lines of orders';
CREATE OR REPLACE VIEW shop.customer_names AS SELECT id, name FROM shop.customers;
SQL

pg() { su postgres -c "psql -X -q -v ON_ERROR_STOP=1 $*"; }
if [ -z "$(pg "-tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'garvotor'\"")" ]; then
    pg "-c \"CREATE ROLE garvotor LOGIN PASSWORD 'garvotor'\""
fi
if [ -z "$(pg "-tAc \"SELECT 1 FROM pg_database WHERE datname = 'shop'\"")" ]; then
    pg "-c \"CREATE DATABASE shop OWNER garvotor\""
fi
# The tables belong to garvotor, so its information_schema shows their columns.
PGPASSWORD=garvotor psql -X -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p 5432 -U garvotor -d shop <<'SQL'
SET client_min_messages = warning;
CREATE TABLE IF NOT EXISTS public.customers (
    id integer NOT NULL PRIMARY KEY,
    name varchar(100) NOT NULL,
    email varchar(255)
);
COMMENT ON TABLE public.customers IS 'People who buy';
COMMENT ON COLUMN public.customers.name IS 'Full name';
CREATE TABLE IF NOT EXISTS public.order_lines (
    order_id integer NOT NULL,
    line_no smallint NOT NULL,
    price numeric(10,2) NOT NULL,
    discount numeric(5,3),
    PRIMARY KEY (order_id, line_no)
);
CREATE OR REPLACE VIEW public.customer_names AS SELECT id, name FROM public.customers;
CREATE SCHEMA IF NOT EXISTS sales;
CREATE TABLE IF NOT EXISTS sales.customers (
    code char(8) NOT NULL PRIMARY KEY,
    region varchar(40)
);
COMMENT ON TABLE sales.customers IS 'Customers of the sales team';
-- Same default key name (order_lines_pkey) as public.order_lines, over fewer columns; and a table
-- without columns.
CREATE TABLE IF NOT EXISTS sales.order_lines (
    order_id integer NOT NULL PRIMARY KEY,
    line_no smallint
);
CREATE TABLE IF NOT EXISTS sales.archive ();
SQL
echo "MariaDB and PostgreSQL are ready on 127.0.0.1:3306 and :5432 (user garvotor, database shop)."
