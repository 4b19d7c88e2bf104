#!/usr/bin/env bash
# Installs what is missing, starts PostgreSQL, the mail server and the calculation stand-in,
# then runs the given command (or the service) with the service's environment.
set -euo pipefail
cd "$(dirname "$0")/.."

PGDATA_DIR="${PGDATA_DIR:-/tmp/commission-pg}"
export MAIL_LOG="${MAIL_LOG:-/tmp/commission-mail.log}"
export STANDIN_LOG="${STANDIN_LOG:-/tmp/commission-standin.log}"

# Runs the command until it succeeds, for two minutes at most.
wait_for() {
    for _ in $(seq 120); do
        if "$@" >/dev/null 2>&1; then return 0; fi
        sleep 1
    done
    echo "timed out waiting for: $*" >&2
    return 1
}

apt_updated=false
apt_install() {
    if [ "$apt_updated" = false ]; then
        apt-get update
        apt_updated=true
    fi
    DEBIAN_FRONTEND=noninteractive apt-get install -y "$@"
}

# PostgreSQL
if ! ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1; then
    apt_install postgresql
fi
PGBIN="$(dirname "$(ls /usr/lib/postgresql/*/bin/initdb | sort -V | tail -n 1)")"
if ! "$PGBIN/pg_isready" -h 127.0.0.1 -p 55432 >/dev/null 2>&1; then
    if [ ! -f "$PGDATA_DIR/PG_VERSION" ]; then
        mkdir -p "$PGDATA_DIR"
        chown postgres:postgres "$PGDATA_DIR"
        su postgres -c "$PGBIN/initdb -D '$PGDATA_DIR' --auth=trust" >/dev/null
    fi
    su postgres -c "$PGBIN/pg_ctl -D '$PGDATA_DIR' -l '$PGDATA_DIR/server.log' -o '-p 55432 -k /tmp' start" >/dev/null
    wait_for "$PGBIN/pg_isready" -h 127.0.0.1 -p 55432
fi
for db in commission commission_test; do
    if [ -z "$(psql -h 127.0.0.1 -p 55432 -U postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'")" ]; then
        psql -h 127.0.0.1 -p 55432 -U postgres -c "CREATE DATABASE $db" >/dev/null
    fi
done

# Mail server
if ! /usr/bin/python3 -c 'import aiosmtpd' >/dev/null 2>&1; then
    apt_install python3-aiosmtpd
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null; then
    setsid nohup /usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:2525 >>"$MAIL_LOG" 2>&1 < /dev/null &
    wait_for bash -c 'exec 3<>/dev/tcp/127.0.0.1/2525'
fi

# Calculation stand-in
if ! curl -s -o /dev/null http://127.0.0.1:5101/; then
    dotnet build stubs/ExtendedServices -c Release >/dev/null
    setsid nohup dotnet stubs/ExtendedServices/bin/Release/net10.0/ExtendedServices.dll --urls http://127.0.0.1:5101 --Logging:LogLevel:Default=Warning >>"$STANDIN_LOG" 2>&1 < /dev/null &
    wait_for curl -s -o /dev/null http://127.0.0.1:5101/
fi

# Environment of the service
: "${CommissionConnectionString:=Host=127.0.0.1;Port=55432;Database=commission;Username=postgres}"
: "${DummyDataPath:=$PWD/src/DummyData/DummyData.json}"
: "${TrapStatuses:=7}"
: "${MinimumAmount:=100}"
: "${EnableMysql:=false}"
: "${EnablePostgreSQL:=true}"
: "${ExtendedServicesURL:=http://127.0.0.1:5101/}"
: "${ApiKey:=local-dev-key}"
: "${SmtpHost:=127.0.0.1}"
: "${SmtpPort:=2525}"
: "${MailFrom:=commission@localhost}"
: "${MailTo:=approvals@localhost}"
export CommissionConnectionString DummyDataPath TrapStatuses MinimumAmount EnableMysql EnablePostgreSQL \
    ExtendedServicesURL ApiKey SmtpHost SmtpPort MailFrom MailTo

if [ "$#" -gt 0 ]; then
    exec "$@"
fi
echo "Commission service: http://127.0.0.1:5100  (POST /api/Commission/{method})"
exec dotnet run --project src -c Release --urls http://127.0.0.1:5100
