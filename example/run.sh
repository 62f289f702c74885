#!/usr/bin/env bash
# Builds the library into example/bin, makes App_Data/demo.db when it is missing and serves the site
# on http://127.0.0.1:8080/Default.aspx (fastcgi-mono-server4 behind nginx) until Ctrl+C.
set -e
cd "$(dirname "$0")"
site=$(pwd)
dotnet build ../src/altaTec.Web.HtmlControls.csproj -o bin
[ -f App_Data/demo.db ] || sqlite3 App_Data/demo.db < App_Data/demo.sql
mkdir -p .nginx/logs .nginx/tmp
mono /usr/lib/mono/4.5/fastcgi-mono-server4.exe /applications=/:"$site" /socket=tcp:127.0.0.1:9090 &
fastcgi=$!
nginx -p "$site/.nginx/" -e logs/error.log -c "$site/nginx.conf" -g 'daemon off;' &
web=$!
trap 'kill $fastcgi $web 2>/dev/null; wait' INT TERM EXIT
echo "Serving http://127.0.0.1:8080/Default.aspx (Ctrl+C to stop)"
wait
