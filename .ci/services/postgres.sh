# PostgreSQL on 127.0.0.1:55432 with a throw-away data folder; sourced by .ci/run (as root).
# Exports SEAGULL_PG_HOST, SEAGULL_PG_PORT, SEAGULL_PG_USER, SEAGULL_PG_PASSWORD, SEAGULL_PG_DATABASE.
export SEAGULL_PG_HOST=127.0.0.1 SEAGULL_PG_PORT=55432 SEAGULL_PG_USER=seagull SEAGULL_PG_PASSWORD=seagull SEAGULL_PG_DATABASE=seagull
if ! ls /usr/lib/postgresql/*/bin/pg_ctl >/dev/null 2>&1; then
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql >/dev/null
fi
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
PGDATA=/tmp/seagull-pg
if ! su postgres -c "$PGBIN/pg_ctl -D $PGDATA status" >/dev/null 2>&1; then
    rm -rf $PGDATA && mkdir -p $PGDATA && chown postgres $PGDATA
    su postgres -c "$PGBIN/initdb -D $PGDATA -A md5 -U postgres --pwfile=<(echo postgres)" >/dev/null
    su postgres -c "$PGBIN/pg_ctl -D $PGDATA -w -l $PGDATA/log -o '-h 127.0.0.1 -p $SEAGULL_PG_PORT -k /tmp' start" >/dev/null
    PGPASSWORD=postgres psql -q -h 127.0.0.1 -p $SEAGULL_PG_PORT -U postgres -c "CREATE USER seagull PASSWORD 'seagull' SUPERUSER" -c "CREATE DATABASE seagull OWNER seagull"
fi
