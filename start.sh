#!/usr/bin/env bash
# Starts Back end on http://127.0.0.1:8080 with all it needs, in the foreground; Ctrl-C stops it all.
# Xvfb (a display for System.Drawing and System.Windows.Forms), the mail server on 127.0.0.1:25,
# the SQL Server stand-in on 127.0.0.1:1433, fastcgi-mono-server4 and nginx.
set -eu
cd "$(dirname "$0")"
dotnet build src/Services.csproj -v q -nologo >/dev/null
dotnet build stubs/SqlServer -v q -nologo >/dev/null
trap 'kill $(jobs -p) 2>/dev/null' EXIT
Xvfb :99 -nolisten tcp &
export DISPLAY=:99
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 &
dotnet stubs/SqlServer/bin/SqlServer.dll src/App_Data/Nokta.sql stubs/SqlServer/Erp.sql &
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 0.2; done
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/" -c deploy/nginx.conf
