#!/usr/bin/env bash
# Installs (when missing) and starts MariaDB and PostgreSQL for the database tests.
set -euo pipefail
