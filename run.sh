#!/usr/bin/env bash
# The project's two commands, for root on Debian:
#   ./run.sh test   installs what is missing, builds, and runs the tests
#   ./run.sh start  installs what is missing, builds, and serves the site on http://127.0.0.1:8080/
set -euo pipefail
cd "$(dirname "$0")"

setup() {
    local missing=""
    for package in mono-complete postgresql nginx-light mono-fastcgi-server4; do
        dpkg -s "$package" > /dev/null 2>&1 || missing="$missing $package"
    done
    if [ -n "$missing" ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing > /dev/null
    fi
    local version
    version=$(pg_lsclusters -h | awk 'NR == 1 { print $1 }')
    pg_ctlcluster "$version" main start > /dev/null 2>&1 || true
    until runuser -u postgres -- pg_isready -q; do sleep 1; done
    runuser -u postgres -- psql -q -c "alter user postgres password 'postgres'"
}

# database NAME: creates the database with the schema when it is not there yet.
database() {
    if ! runuser -u postgres -- psql -lqt | cut -d '|' -f 1 | grep -qw "$1"; then
        runuser -u postgres -- createdb -E UTF8 -T template0 "$1"
        runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -d "$1" -f db/schema.sql
    fi
}

# standin PORT DATABASE: builds and starts the SQL Server stand-in; it stops when this script ends.
standin() {
    dotnet build stubs/SqlServer -c Release -o stubs/SqlServer/bin/out -nologo -v q
    dotnet stubs/SqlServer/bin/out/SqlServer.dll "$1" "Host=127.0.0.1;Username=postgres;Password=postgres;Database=$2" &
    pids="${pids:-} $!"
    until (echo > "/dev/tcp/127.0.0.1/$1") 2> /dev/null; do sleep 1; done
}

stop() {
    [ -n "${pids:-}" ] && kill $pids 2> /dev/null || true
}
trap stop EXIT
trap exit INT TERM

case "${1:-}" in
    test)
        setup
        runuser -u postgres -- dropdb --if-exists backend_test
        database backend_test
        standin 14330 backend_test
        dotnet test tests
        ;;
    start)
        setup
        database backend
        standin 1433 backend
        dotnet build src -nologo -v q
        fastcgi-mono-server4 /applications=/:"$PWD/site" /socket=tcp:127.0.0.1:9000 &
        pids="$pids $!"
        echo "Serving http://127.0.0.1:8080/Search.aspx (Ctrl+C stops)"
        nginx -p "$PWD" -c nginx.conf &
        pids="$pids $!"
        wait
        ;;
    *)
        echo "usage: $0 test|start" >&2
        exit 2
        ;;
esac
