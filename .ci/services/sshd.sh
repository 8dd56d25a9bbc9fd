# OpenSSH sshd (SFTP) on 127.0.0.1:2222 with its own configuration and host keys under /tmp/seagull-sshd and a
# throw-away user whose home /tmp/seagull-sftp/home takes a password and a key (sftp://127.0.0.1:2222/tmp/seagull-sftp/home/file);
# sourced by .ci/run.
# Exports SEAGULL_SFTP_HOST, SEAGULL_SFTP_PORT, SEAGULL_SFTP_USER, SEAGULL_SFTP_PASSWORD, SEAGULL_SFTP_KEY (the private
# key file, PEM) and SEAGULL_SFTP_ROOT (the user's home).
export SEAGULL_SFTP_HOST=127.0.0.1 SEAGULL_SFTP_PORT=2222 SEAGULL_SFTP_USER=seagullsftp SEAGULL_SFTP_PASSWORD=seagullsftp \
    SEAGULL_SFTP_KEY=/tmp/seagull-sshd/client_key SEAGULL_SFTP_ROOT=/tmp/seagull-sftp/home
if [ ! -x /usr/sbin/sshd ]; then
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q openssh-server >/dev/null 2>&1
    service ssh stop >/dev/null 2>&1 || true
fi
SROOT=/tmp/seagull-sshd
if ! (echo > /dev/tcp/127.0.0.1/$SEAGULL_SFTP_PORT) >/dev/null 2>&1; then
    rm -rf $SROOT /tmp/seagull-sftp && mkdir -p $SROOT $SEAGULL_SFTP_ROOT/.ssh /run/sshd
    id $SEAGULL_SFTP_USER >/dev/null 2>&1 || useradd -M -d $SEAGULL_SFTP_ROOT -s /bin/sh $SEAGULL_SFTP_USER
    echo "$SEAGULL_SFTP_USER:$SEAGULL_SFTP_PASSWORD" | chpasswd
    ssh-keygen -q -t rsa -b 2048 -N '' -f $SROOT/host_rsa_key
    ssh-keygen -q -t rsa -b 2048 -m PEM -N '' -f $SEAGULL_SFTP_KEY
    cp $SEAGULL_SFTP_KEY.pub $SEAGULL_SFTP_ROOT/.ssh/authorized_keys
    chown -R $SEAGULL_SFTP_USER $SEAGULL_SFTP_ROOT && chmod 700 $SEAGULL_SFTP_ROOT/.ssh && chmod 600 $SEAGULL_SFTP_ROOT/.ssh/authorized_keys
    cat > $SROOT/sshd_config <<CONF
ListenAddress 127.0.0.1
Port $SEAGULL_SFTP_PORT
HostKey $SROOT/host_rsa_key
PidFile $SROOT/sshd.pid
PasswordAuthentication yes
KbdInteractiveAuthentication yes
PubkeyAuthentication yes
UsePAM yes
AllowUsers $SEAGULL_SFTP_USER
Subsystem sftp internal-sftp
CONF
    /usr/sbin/sshd -f $SROOT/sshd_config -E $SROOT/sshd.log
    for i in 1 2 3 4 5 6 7 8 9 10; do (echo > /dev/tcp/127.0.0.1/$SEAGULL_SFTP_PORT) >/dev/null 2>&1 && break; sleep 0.5; done
fi
