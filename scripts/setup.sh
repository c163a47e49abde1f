#!/usr/bin/env bash
# Installs what the project needs from Debian (Mono, Xvfb, PostgreSQL) when it is missing,
# starts PostgreSQL and gives the postgres user the password App.config uses.
set -euo pipefail
need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
command -v pg_ctlcluster >/dev/null || need+=(postgresql)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y "${need[@]}"
fi
ver=$(pg_lsclusters -h | awk 'NR==1 {print $1}')
pg_ctlcluster "$ver" main status >/dev/null || pg_ctlcluster "$ver" main start
runuser -u postgres -- psql -q -c "ALTER USER postgres PASSWORD 'postgres'" >/dev/null
