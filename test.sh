#!/usr/bin/env bash
# Builds Back end and runs its tests: starts Xvfb (a display for System.Drawing and System.Windows.Forms)
# and the SQL Server stand-in with the service's schema and the ERP data, runs `dotnet test`, then ends both.
set -eu
cd "$(dirname "$0")"
dotnet build stubs/SqlServer -v q -nologo
trap 'kill $(jobs -p) 2>/dev/null || true' EXIT
Xvfb :98 -nolisten tcp &
export DISPLAY=:98
dotnet stubs/SqlServer/bin/SqlServer.dll src/App_Data/Nokta.sql stubs/SqlServer/Erp.sql &
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 0.2; done
dotnet test tests/Services.Tests
