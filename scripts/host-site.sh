#!/usr/bin/env bash
# Hosts an ASP.NET site folder (.svc services, the web portal) the way IIS would on Windows:
# nginx in front of fastcgi-mono-server4, with MONO_IOMAP=all.
#   scripts/host-site.sh <siteDir> <port> <fastcgiPort>
# Idempotent: a second call for another site adds that site; a call for a running site changes nothing.
# Returns when http://127.0.0.1:<port>/ answers. Run files and logs go to $SITES_RUN (default /tmp/audiosuite-sites).
set -u
[ $# = 3 ] || { echo "usage: $0 <siteDir> <port> <fastcgiPort>" >&2; exit 2; }
site=$(cd "$1" && pwd) || exit 1
port=$2; fport=$3
run=${SITES_RUN:-/tmp/audiosuite-sites}
mkdir -p "$run/sites" "$run/logs" "$run/tmp"
export MONO_IOMAP=all
exec 9>"$run/lock"; flock 9   # one call at a time

answers() { curl -s -o /dev/null --max-time 5 "http://127.0.0.1:$1/"; }
listens() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# fastcgi-mono-server4 for this site (one process per site).
if ! listens "$fport"; then
  setsid nohup fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:"$fport" \
    >"$run/logs/fastcgi-$fport.log" 2>&1 </dev/null 9>&- &   # the lock stays with this script
  echo $! >"$run/fastcgi-$fport.pid"
fi

# nginx: one server block per site.
cat >"$run/sites/$port.conf" <<CONF
server {
  listen 127.0.0.1:$port;
  root $site;
  index index.html Default.aspx default.aspx;
  location / {
    fastcgi_pass 127.0.0.1:$fport;
    include /etc/nginx/fastcgi_params;
    fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    fastcgi_param PATH_INFO "";
    fastcgi_read_timeout 600s;
  }
}
CONF
cat >"$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/logs/nginx-error.log;
events { worker_connections 256; }
http {
  include /etc/nginx/mime.types;
  access_log $run/logs/nginx-access.log;
  client_body_temp_path $run/tmp/body;
  fastcgi_temp_path $run/tmp/fastcgi;
  proxy_temp_path $run/tmp/proxy;
  client_max_body_size 200m;
  include $run/sites/*.conf;
}
CONF
if [ -s "$run/nginx.pid" ] && kill -0 "$(cat "$run/nginx.pid")" 2>/dev/null; then
  nginx -p "$run" -e "$run/logs/nginx-error.log" -c "$run/nginx.conf" -s reload || exit 1
else
  nginx -p "$run" -e "$run/logs/nginx-error.log" -c "$run/nginx.conf" 9>&- || exit 1
fi

# Wait until the site answers (the first request also starts the Mono application).
for i in $(seq 1 120); do
  answers "$port" && listens "$fport" && exit 0
  sleep 1
done
echo "site $site on port $port does not answer; see $run/logs" >&2
exit 1
