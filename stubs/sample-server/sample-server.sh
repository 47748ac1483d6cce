#!/bin/sh
# Starts and stops the stand-in sample server (nginx from Debian; see nginx.conf).
# usage: sample-server.sh start <folder of sample files> [port, default 8087] [bytes a second, default 0: no limit]
#        sample-server.sh stop [port]
# Then point SampleDownload at it: export http_proxy=http://127.0.0.1:<port>
set -e
here=$(cd "$(dirname "$0")" && pwd)
case "$1" in
start)
    [ -d "$2" ] || { echo "usage: $0 start <folder> [port] [rate]" >&2; exit 2; }
    port=${3:-8087}
    run=${TMPDIR:-/tmp}/sample-server-$port
    mkdir -p "$run"
    sed -e "s#@RUN@#$run#g" -e "s#@PORT@#$port#g" -e "s#@SAMPLES@#$(cd "$2" && pwd)#g" -e "s#@RATE@#${4:-0}#g" \
        "$here/nginx.conf" > "$run/nginx.conf"
    /usr/sbin/nginx -e "$run/error.log" -c "$run/nginx.conf"
    echo "sample server on 127.0.0.1:$port: export http_proxy=http://127.0.0.1:$port"
    ;;
stop)
    run=${TMPDIR:-/tmp}/sample-server-${2:-8087}
    [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" && rm -f "$run/nginx.pid"
    echo "sample server stopped"
    ;;
*)
    echo "usage: $0 start <folder> [port] [rate] | stop [port]" >&2; exit 2
    ;;
esac
