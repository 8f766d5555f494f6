#!/bin/sh
# Starts the site at http://127.0.0.1:8080/ImportExport/Export.aspx: MariaDB (with the database made
# where it is new), the build, and fastcgi-mono-server4 behind nginx. Ctrl+C stops the site.
set -e
cd "$(dirname "$0")"
service mariadb start
sh db/setup.sh
dotnet build src/TDSApplication/TDSApplication.csproj
nginx -c "$PWD/nginx.conf"
trap 'nginx -c "$PWD/nginx.conf" -s stop' EXIT
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$PWD/src/TDSApplication" /socket=tcp:127.0.0.1:9000
