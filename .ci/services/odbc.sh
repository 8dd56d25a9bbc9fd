# unixODBC with the PostgreSQL ODBC driver: a throw-away ODBCSYSINI folder naming the DSN "SeagullPG", which points
# at the PostgreSQL server of postgres.sh (127.0.0.1:55432, database seagull). Sourced by .ci/run (as root).
# Exports ODBCSYSINI (read by unixODBC), SEAGULL_ODBC_DSN, SEAGULL_ODBC_USER, SEAGULL_ODBC_PASSWORD.
export ODBCSYSINI=/tmp/seagull-odbc SEAGULL_ODBC_DSN=SeagullPG SEAGULL_ODBC_USER=seagull SEAGULL_ODBC_PASSWORD=seagull
if [ ! -e /usr/lib/x86_64-linux-gnu/odbc/psqlodbcw.so ] || ! command -v isql >/dev/null 2>&1; then
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q unixodbc odbc-postgresql >/dev/null 2>&1
fi
mkdir -p $ODBCSYSINI
printf '[PostgreSQL Unicode]\nDriver=/usr/lib/x86_64-linux-gnu/odbc/psqlodbcw.so\n' > $ODBCSYSINI/odbcinst.ini
printf '[%s]\nDriver=PostgreSQL Unicode\nServername=127.0.0.1\nPort=55432\nDatabase=seagull\n' $SEAGULL_ODBC_DSN > $ODBCSYSINI/odbc.ini
