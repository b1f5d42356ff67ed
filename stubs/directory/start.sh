#!/usr/bin/env bash
# Stand-in for Active Directory: starts OpenLDAP's slapd on ldap://127.0.0.1:389/ with the config,
# schema and seed in this folder, on a fresh database in a temporary folder.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
run=${TMPDIR:-/tmp}/pq-directory

# Stop only the instance that this script started before.
# slapd deletes its pid file when it has stopped.
if [ -f "$run/slapd.pid" ] && pkill -F "$run/slapd.pid" -x slapd; then
	while [ -f "$run/slapd.pid" ]; do sleep 0.1; done
fi
rm -rf "$run"
mkdir -p "$run/db"
sed "s|@HERE@|$here|g; s|@RUN@|$run|g" "$here/slapd.conf" > "$run/slapd.conf"
slapadd -q -f "$run/slapd.conf" -l "$here/seed.ldif"
slapd -f "$run/slapd.conf" -h ldap://127.0.0.1:389/

# Mono reads LDAP://rootDSE as a server named rootDSE.
grep -qw rootDSE /etc/hosts || echo "127.0.0.1 rootDSE" >> /etc/hosts
