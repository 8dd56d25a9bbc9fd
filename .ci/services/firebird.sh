# Firebird 3 on 127.0.0.1:53050 with a throw-away root (configuration, security database, data) under /tmp;
# sourced by .ci/run (as root).
# Exports SEAGULL_FB_HOST, SEAGULL_FB_PORT, SEAGULL_FB_USER, SEAGULL_FB_PASSWORD, SEAGULL_FB_DATABASE (a file path).
export SEAGULL_FB_HOST=127.0.0.1 SEAGULL_FB_PORT=53050 SEAGULL_FB_USER=SEAGULL SEAGULL_FB_PASSWORD=seagull SEAGULL_FB_DATABASE=/tmp/seagull-firebird/seagull.fdb
if [ ! -x /usr/sbin/firebird ] || ! command -v isql-fb >/dev/null 2>&1; then
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q firebird3.0-server firebird3.0-utils >/dev/null 2>&1
    service firebird3.0 stop >/dev/null 2>&1 || true
fi
FBROOT=/tmp/seagull-firebird
if ! (echo > /dev/tcp/127.0.0.1/$SEAGULL_FB_PORT) >/dev/null 2>&1; then
    rm -rf $FBROOT && mkdir -p $FBROOT/lock && cp /etc/firebird/3.0/*.conf /var/lib/firebird/3.0/system/security3.fdb $FBROOT/
    printf 'RemoteServicePort = %s\nRemoteBindAddress = 127.0.0.1\nWireCrypt = Enabled\nSecurityDatabase = %s\n' $SEAGULL_FB_PORT $FBROOT/security3.fdb >> $FBROOT/firebird.conf
    printf 'security.db = %s/security3.fdb\n' $FBROOT > $FBROOT/databases.conf
    chown -R firebird:firebird $FBROOT
    export FIREBIRD=$FBROOT FIREBIRD_LOCK=$FBROOT/lock
    echo "CREATE USER $SEAGULL_FB_USER PASSWORD '$SEAGULL_FB_PASSWORD' GRANT ADMIN ROLE; GRANT CREATE DATABASE TO USER $SEAGULL_FB_USER; COMMIT;" |
        su firebird -s /bin/sh -c "FIREBIRD=$FBROOT FIREBIRD_LOCK=$FBROOT/lock isql-fb -q -user SYSDBA $FBROOT/security3.fdb" >/dev/null
    (su firebird -s /bin/sh -c "FIREBIRD=$FBROOT FIREBIRD_LOCK=$FBROOT/lock /usr/sbin/firebird" >$FBROOT/server.log 2>&1 &)
    for i in $(seq 1 40); do (echo > /dev/tcp/127.0.0.1/$SEAGULL_FB_PORT) >/dev/null 2>&1 && break; sleep 0.5; done
    echo "CREATE DATABASE '127.0.0.1/$SEAGULL_FB_PORT:$SEAGULL_FB_DATABASE' USER '$SEAGULL_FB_USER' PASSWORD '$SEAGULL_FB_PASSWORD';" |
        isql-fb -q >/dev/null
    unset FIREBIRD FIREBIRD_LOCK
fi
