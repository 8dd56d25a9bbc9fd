# vsftpd on 127.0.0.1:2121 with its own configuration under /tmp/seagull-ftp and a throw-away user whose home
# /tmp/seagull-ftp/home is the FTP root (ftp://127.0.0.1:2121/file is /tmp/seagull-ftp/home/file); sourced by .ci/run.
# Exports SEAGULL_FTP_HOST, SEAGULL_FTP_PORT, SEAGULL_FTP_USER, SEAGULL_FTP_PASSWORD, SEAGULL_FTP_ROOT (the folder served).
export SEAGULL_FTP_HOST=127.0.0.1 SEAGULL_FTP_PORT=2121 SEAGULL_FTP_USER=seagullftp SEAGULL_FTP_PASSWORD=seagullftp \
    SEAGULL_FTP_ROOT=/tmp/seagull-ftp/home
if [ ! -x /usr/sbin/vsftpd ]; then
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q vsftpd >/dev/null 2>&1
    service vsftpd stop >/dev/null 2>&1 || true
fi
FROOT=/tmp/seagull-ftp
if ! (echo > /dev/tcp/127.0.0.1/$SEAGULL_FTP_PORT) >/dev/null 2>&1; then
    rm -rf $FROOT && mkdir -p $SEAGULL_FTP_ROOT /var/run/vsftpd/empty
    id $SEAGULL_FTP_USER >/dev/null 2>&1 || useradd -M -d $SEAGULL_FTP_ROOT -s /bin/sh $SEAGULL_FTP_USER
    echo "$SEAGULL_FTP_USER:$SEAGULL_FTP_PASSWORD" | chpasswd
    chown $SEAGULL_FTP_USER $SEAGULL_FTP_ROOT
    printf 'auth required pam_unix.so\naccount required pam_unix.so\nsession required pam_unix.so\n' > /etc/pam.d/seagull-vsftpd
    cat > $FROOT/vsftpd.conf <<CONF
listen=YES
listen_ipv6=NO
listen_address=127.0.0.1
listen_port=$SEAGULL_FTP_PORT
background=YES
anonymous_enable=NO
local_enable=YES
write_enable=YES
local_umask=022
userlist_enable=NO
pam_service_name=seagull-vsftpd
secure_chroot_dir=/var/run/vsftpd/empty
seccomp_sandbox=NO
connect_from_port_20=NO
port_enable=YES
pasv_enable=YES
pasv_address=127.0.0.1
pasv_min_port=40100
pasv_max_port=40199
xferlog_enable=YES
vsftpd_log_file=$FROOT/vsftpd.log
CONF
    /usr/sbin/vsftpd $FROOT/vsftpd.conf
    for i in 1 2 3 4 5 6 7 8 9 10; do (echo > /dev/tcp/127.0.0.1/$SEAGULL_FTP_PORT) >/dev/null 2>&1 && break; sleep 0.5; done
fi
