#!/bin/sh
# Starts and stops the example site: Apache with mod_mono on 127.0.0.1, which hands the request body
# to ASP.NET as it arrives (the upload module and the ProgressPanel need that). Apache won't run its
# workers as root, so the Mono side (mod-mono-server4) is started here and Apache, as www-data, hands
# it the requests over a unix socket.
# usage: site.sh start [port, default 8090] | site.sh stop [port]
# Build first (dotnet build Security.slnx): it puts the libraries and Site.dll into site/bin.
set -e
site=$(cd "$(dirname "$0")" && pwd)
port=${2:-8090}
run=${TMPDIR:-/tmp}/example-site-$port
case "$1" in
start)
    mkdir -p "$run/www"
    chmod 755 "$run"
    cat > "$run/apache2.conf" <<CONF
ServerRoot /etc/apache2
Listen 127.0.0.1:$port
LoadModule mpm_prefork_module /usr/lib/apache2/modules/mod_mpm_prefork.so
LoadModule authz_core_module /usr/lib/apache2/modules/mod_authz_core.so
LoadModule mono_module /usr/lib/apache2/modules/mod_mono.so
User www-data
Group www-data
ServerName 127.0.0.1
PidFile $run/apache2.pid
ErrorLog $run/error.log
DocumentRoot $run/www
Mutex file:$run
MonoRunXSP default False
MonoUnixSocket default $run/mono.sock
<Location />
    SetHandler mono
    Require all granted
</Location>
CONF
    rm -f "$run/mono.sock"
    MONO_IOMAP=all MONO_REGISTRY_PATH=${MONO_REGISTRY_PATH:-$run/registry} nohup mod-mono-server4 \
        --filename "$run/mono.sock" --applications /:"$site" --nonstop > "$run/mono.log" 2>&1 &
    echo $! > "$run/mono.pid"
    for i in $(seq 100); do [ -S "$run/mono.sock" ] && break; sleep 0.2; done
    chmod 666 "$run/mono.sock"
    /usr/sbin/apache2 -f "$run/apache2.conf" -k start
    echo "example site on http://127.0.0.1:$port/"
    ;;
stop)
    # Waits for each to end, so that a start right after finds the port and the socket free.
    for pid in apache2 mono; do
        [ -f "$run/$pid.pid" ] || continue
        p=$(cat "$run/$pid.pid")
        kill "$p" 2>/dev/null || true
        for i in $(seq 100); do kill -0 "$p" 2>/dev/null || break; sleep 0.1; done
    done
    rm -f "$run/apache2.pid" "$run/mono.pid"
    echo "example site stopped"
    ;;
*)
    echo "usage: $0 start|stop [port]" >&2; exit 2
    ;;
esac
