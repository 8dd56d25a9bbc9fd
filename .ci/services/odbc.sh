# unixODBC with the PostgreSQL ODBC driver: a throw-away ODBCSYSINI folder naming the DSN "SeagullPG", which points
# at the PostgreSQL server of postgres.sh (127.0.0.1:55432, database seagull). Sourced by .ci/run (as root).
# Exports ODBCSYSINI (read by unixODBC), SEAGULL_ODBC_DSN, SEAGULL_ODBC_USER, SEAGULL_ODBC_PASSWORD.
export SEAGULL_ODBC_DSN=SeagullPG SEAGULL_ODBC_USER=seagull SEAGULL_ODBC_PASSWORD=seagull
if ! dpkg -L odbc-postgresql 2>/dev/null | grep -q '/psqlodbcw\.so$' || ! command -v isql >/dev/null 2>&1; then
    env -u ODBCSYSINI DEBIAN_FRONTEND=noninteractive apt-get install -y -q unixodbc odbc-postgresql >/dev/null
fi
export ODBCSYSINI=/tmp/seagull-odbc
mkdir -p $ODBCSYSINI
printf '[PostgreSQL Unicode]\nDriver=%s\n' "$(dpkg -L odbc-postgresql | grep '/psqlodbcw\.so$' | head -n 1)" > $ODBCSYSINI/odbcinst.ini
printf '[%s]\nDriver=PostgreSQL Unicode\nServername=127.0.0.1\nPort=55432\nDatabase=seagull\n' $SEAGULL_ODBC_DSN > $ODBCSYSINI/odbc.ini
