#!/usr/bin/env bash
# Stops the servers stubs/servers/start.sh started for the data folder given.
data=${1:?data folder}
for name in vsftpd lighttpd; do
  [ -f "$data/$name.pid" ] && kill "$(cat "$data/$name.pid")" 2>/dev/null
  rm -f "$data/$name.pid"
done
true
