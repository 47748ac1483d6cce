#!/bin/sh
# Starts and stops the example site: Debian's fastcgi-mono-server4 behind nginx, both on 127.0.0.1.
# usage: site.sh start [port, default 8090] | site.sh stop [port]; fastcgi listens on port + 1.
# Build first (dotnet build Security.slnx): it puts the libraries and Site.dll into site/bin.
set -e
site=$(cd "$(dirname "$0")" && pwd)
port=${2:-8090}
run=${TMPDIR:-/tmp}/example-site-$port
case "$1" in
start)
    mkdir -p "$run"
    cat > "$run/nginx.conf" <<CONF
daemon on;
pid $run/nginx.pid;
error_log $run/error.log;
events { worker_connections 64; }
http {
    access_log $run/access.log;
    client_body_temp_path $run/body;
    proxy_temp_path $run/proxy;
    fastcgi_temp_path $run/fastcgi;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    client_max_body_size 100m;
    server {
        listen 127.0.0.1:$port;
        root $site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$((port + 1));
        }
    }
}
CONF
    MONO_IOMAP=all MONO_REGISTRY_PATH=${MONO_REGISTRY_PATH:-$run/registry} nohup fastcgi-mono-server4 \
        /applications=/:"$site" /socket=tcp:127.0.0.1:$((port + 1)) > "$run/fastcgi.log" 2>&1 &
    echo $! > "$run/fastcgi.pid"
    python3 -c "import socket,time
for i in range(100):
    try: socket.create_connection(('127.0.0.1', $((port + 1)))).close(); break
    except OSError: time.sleep(0.2)"
    /usr/sbin/nginx -e "$run/error.log" -c "$run/nginx.conf"
    echo "example site on http://127.0.0.1:$port/"
    ;;
stop)
    [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
    [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
    rm -f "$run/nginx.pid" "$run/fastcgi.pid"
    echo "example site stopped"
    ;;
*)
    echo "usage: $0 start|stop [port]" >&2; exit 2
    ;;
esac
