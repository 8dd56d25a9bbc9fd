# Amazon S3 stand-in: moto_server (Python package moto) on 127.0.0.1:55500, in memory; sourced by .ci/run.
# On a machine without moto it is installed with pip (moto[server], from PyPI: PyPI must be reachable).
# Exports SEAGULL_S3_URL (the service URL, path-style addressing), SEAGULL_S3_ACCESS_KEY, SEAGULL_S3_SECRET_KEY,
# SEAGULL_S3_REGION (moto takes any key).
export SEAGULL_S3_URL=http://127.0.0.1:55500 SEAGULL_S3_ACCESS_KEY=seagull SEAGULL_S3_SECRET_KEY=seagullsecret \
    SEAGULL_S3_REGION=us-east-1
if ! python3 -c "import moto.server, flask_cors" >/dev/null 2>&1; then
    command -v pip3 >/dev/null || DEBIAN_FRONTEND=noninteractive apt-get install -y -q python3-pip >/dev/null 2>&1
    pip3 install -q --break-system-packages 'moto[s3,server]' >/dev/null 2>&1 || pip3 install -q 'moto[s3,server]' >/dev/null 2>&1 || true
fi
if ! (echo > /dev/tcp/127.0.0.1/55500) >/dev/null 2>&1; then
    (cd /tmp && setsid python3 -m moto.server -H 127.0.0.1 -p 55500 >/tmp/seagull-moto.log 2>&1 &)
    for i in $(seq 1 60); do (echo > /dev/tcp/127.0.0.1/55500) >/dev/null 2>&1 && break; sleep 0.25; done
fi
