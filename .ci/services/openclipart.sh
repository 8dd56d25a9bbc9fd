# The openclipart.org stand-in (stubs/OpenClipArtServer/server.py) on 127.0.0.1:58180, an HTTP proxy; sourced by .ci/run.
# Exports SEAGULL_CLIPART_PROXY (the proxy the clip art search goes through) and SEAGULL_CLIPART_CACHE (the clip art
# cache folder, instead of CommonApplicationData: /usr/share under Mono).
export SEAGULL_CLIPART_PROXY=http://127.0.0.1:58180 SEAGULL_CLIPART_CACHE=/tmp/seagull-clipart-cache
if ! (echo > /dev/tcp/127.0.0.1/58180) >/dev/null 2>&1; then
    command -v python3 >/dev/null || DEBIAN_FRONTEND=noninteractive apt-get install -y -q python3 >/dev/null
    (setsid python3 stubs/OpenClipArtServer/server.py 58180 >/dev/null 2>&1 &)
    for i in $(seq 1 40); do (echo > /dev/tcp/127.0.0.1/58180) >/dev/null 2>&1 && break; sleep 0.25; done
fi
