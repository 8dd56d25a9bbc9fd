# MariaDB on 127.0.0.1:53306 with a throw-away data folder; sourced by .ci/run (as root).
# Exports SEAGULL_MYSQL_HOST, SEAGULL_MYSQL_PORT, SEAGULL_MYSQL_USER, SEAGULL_MYSQL_PASSWORD, SEAGULL_MYSQL_DATABASE.
export SEAGULL_MYSQL_HOST=127.0.0.1 SEAGULL_MYSQL_PORT=53306 SEAGULL_MYSQL_USER=seagull SEAGULL_MYSQL_PASSWORD=seagull SEAGULL_MYSQL_DATABASE=seagull
if ! command -v mariadbd >/dev/null 2>&1; then
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mariadb-server >/dev/null 2>&1
    service mariadb stop >/dev/null 2>&1 || true
fi
MYDATA=/tmp/seagull-mariadb
if ! mariadb-admin --protocol=tcp -h 127.0.0.1 -P $SEAGULL_MYSQL_PORT -u $SEAGULL_MYSQL_USER -p$SEAGULL_MYSQL_PASSWORD ping >/dev/null 2>&1; then
    rm -rf $MYDATA && mkdir -p $MYDATA && chown mysql $MYDATA
    mariadb-install-db --user=mysql --datadir=$MYDATA --auth-root-authentication-method=socket >/dev/null 2>&1
    (mariadbd --user=mysql --datadir=$MYDATA --bind-address=127.0.0.1 --port=$SEAGULL_MYSQL_PORT \
        --socket=$MYDATA/mysqld.sock --pid-file=$MYDATA/mysqld.pid --log-error=$MYDATA/error.log >/dev/null 2>&1 &)
    for i in $(seq 1 60); do mariadb-admin --socket=$MYDATA/mysqld.sock ping >/dev/null 2>&1 && break; sleep 0.5; done
    mariadb --socket=$MYDATA/mysqld.sock -e "CREATE DATABASE seagull; CREATE USER 'seagull'@'%' IDENTIFIED BY 'seagull'; GRANT ALL ON seagull.* TO 'seagull'@'%'; CREATE USER 'seagull'@'localhost' IDENTIFIED BY 'seagull'; GRANT ALL ON seagull.* TO 'seagull'@'localhost';"
fi
