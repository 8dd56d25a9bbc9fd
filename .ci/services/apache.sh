# Apache 2 with mod_dav and mod_dav_fs on 127.0.0.1:58090: a WebDAV folder /dav/ behind Basic authentication
# (throw-away user), with its own configuration, DAV folder and DAVLockDB under /tmp/seagull-apache; sourced by .ci/run.
# Exports SEAGULL_WEBDAV_URL, SEAGULL_WEBDAV_USER, SEAGULL_WEBDAV_PASSWORD, SEAGULL_WEBDAV_ROOT (the folder served).
export SEAGULL_WEBDAV_URL=http://127.0.0.1:58090/dav/ SEAGULL_WEBDAV_USER=seagull SEAGULL_WEBDAV_PASSWORD=seagull \
    SEAGULL_WEBDAV_ROOT=/tmp/seagull-apache/dav
if [ ! -x /usr/sbin/apache2 ] || ! command -v htpasswd >/dev/null; then
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q apache2 apache2-utils >/dev/null 2>&1
    service apache2 stop >/dev/null 2>&1 || true
fi
AROOT=/tmp/seagull-apache
if ! (echo > /dev/tcp/127.0.0.1/58090) >/dev/null 2>&1; then
    rm -rf $AROOT && mkdir -p $SEAGULL_WEBDAV_ROOT $AROOT/lock
    htpasswd -b -c $AROOT/htpasswd $SEAGULL_WEBDAV_USER $SEAGULL_WEBDAV_PASSWORD >/dev/null 2>&1
    M=/usr/lib/apache2/modules
    cat > $AROOT/httpd.conf <<CONF
ServerRoot $AROOT
ServerName 127.0.0.1
Listen 127.0.0.1:58090
PidFile $AROOT/httpd.pid
DefaultRuntimeDir $AROOT
ErrorLog $AROOT/error.log
User www-data
Group www-data
LoadModule mpm_event_module $M/mod_mpm_event.so
LoadModule authz_core_module $M/mod_authz_core.so
LoadModule authn_core_module $M/mod_authn_core.so
LoadModule authn_file_module $M/mod_authn_file.so
LoadModule authz_user_module $M/mod_authz_user.so
LoadModule auth_basic_module $M/mod_auth_basic.so
LoadModule alias_module $M/mod_alias.so
LoadModule dav_module $M/mod_dav.so
LoadModule dav_fs_module $M/mod_dav_fs.so
DAVLockDB $AROOT/lock/DAVLock
Alias /dav $SEAGULL_WEBDAV_ROOT
<Directory $SEAGULL_WEBDAV_ROOT>
    DAV On
    AuthType Basic
    AuthName "Seagull WebDAV"
    AuthUserFile $AROOT/htpasswd
    Require valid-user
</Directory>
CONF
    chown -R www-data:www-data $SEAGULL_WEBDAV_ROOT $AROOT/lock
    /usr/sbin/apache2 -f $AROOT/httpd.conf -k start
    for i in $(seq 1 40); do (echo > /dev/tcp/127.0.0.1/58090) >/dev/null 2>&1 && break; sleep 0.25; done
fi
