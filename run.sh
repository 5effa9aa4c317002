#!/usr/bin/env bash
# 构建 IbvManagement，布置 IBV 目录，在 Mono (fastcgi-mono-server4) 与 nginx 下运行，直到被停止。
#   IBV_ROOT   IBV 目录（默认 ./site），应用位于 <IBV_ROOT>/IbvManagement
#   PORT       nginx 在 127.0.0.1 上的端口（默认 8080）
#   FCGI_PORT  fastcgi-mono-server4 在 127.0.0.1 上的端口（默认 PORT+1）
set -euo pipefail
cd "$(dirname "$0")"
IBV_ROOT=$(realpath -m "${IBV_ROOT:-site}")
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-$((PORT + 1))}
APP="$IBV_ROOT/IbvManagement"

dotnet build IbvManagement.csproj -nologo -v q -o "$APP/bin"
cp -r IbvManagement/. "$APP/"
mkdir -p "$IBV_ROOT/App_Data" "$IBV_ROOT/Comment/docs"
if [ ! -f "$IBV_ROOT/App_Data/data.dat" ]; then
    sqlite3 "$IBV_ROOT/App_Data/data.dat" < src/App_Data/data.sql
fi

RUN_DIR=$(mktemp -d)
chmod 755 "$RUN_DIR"
pids=()
stop() {
    kill "${pids[@]}" 2>/dev/null || true
    wait 2>/dev/null || true
    rm -rf "$RUN_DIR"
}
trap stop EXIT
trap 'exit 0' INT TERM

cat > "$RUN_DIR/nginx.conf" <<CONF
daemon off; pid $RUN_DIR/nginx.pid; error_log $RUN_DIR/error.log;
events {}
http {
  access_log off;
  client_max_body_size 0;
  client_body_temp_path $RUN_DIR/body; fastcgi_temp_path $RUN_DIR/fcgi; proxy_temp_path $RUN_DIR/proxy; uwsgi_temp_path $RUN_DIR/uwsgi; scgi_temp_path $RUN_DIR/scgi;
  server {
    listen 127.0.0.1:$PORT;
    location /IbvManagement/ {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME $IBV_ROOT\$fastcgi_script_name;
    }
  }
}
CONF

fastcgi-mono-server4 /applications=/IbvManagement:"$APP" /socket=tcp:127.0.0.1:"$FCGI_PORT" &
pids+=($!)
nginx -c "$RUN_DIR/nginx.conf" &
pids+=($!)
echo "IbvManagement: http://127.0.0.1:$PORT/IbvManagement/ManagementService.asmx (IBV 目录 $IBV_ROOT)"
wait -n
