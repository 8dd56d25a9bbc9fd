# The Insert Symbol dialog (009): character names and blocks (unicode-data: /usr/share/unicode/UnicodeData.txt,
# Blocks.txt), the font files of the installed fonts (fontconfig's fc-match), a font with a wide character map
# (DejaVu) and two symbol fonts (Wine's Wingdings and Webdings, made known to fontconfig). No server; sourced by
# .ci/run (as root).
if [ ! -f /usr/share/unicode/UnicodeData.txt ] || ! command -v fc-match >/dev/null || [ ! -f /usr/share/wine/fonts/wingding.ttf ] \
    || [ ! -f /usr/share/fonts/truetype/dejavu/DejaVuSans.ttf ]; then
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q unicode-data fontconfig fonts-dejavu-core fonts-wine >/dev/null
fi
if [ ! -e /usr/local/share/fonts/wine-symbol/wingding.ttf ]; then
    mkdir -p /usr/local/share/fonts/wine-symbol
    ln -sf /usr/share/wine/fonts/wingding.ttf /usr/share/wine/fonts/webdings.ttf /usr/local/share/fonts/wine-symbol/
    fc-cache -f >/dev/null
fi
