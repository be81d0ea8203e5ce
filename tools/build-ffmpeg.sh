#!/usr/bin/env bash
# Builds FFmpeg 7.1's shared libraries (the ABI FFmpeg.AutoGen 7.1.1 binds to) from Debian trixie's
# source package and installs them under /usr/local/lib. Skips the build when they are there already.
set -euo pipefail
[ -e /usr/local/lib/libavcodec.so.61 ] && exit 0
work=$(mktemp -d)
cd "$work"
mkdir -p apt/lists/partial apt/cache/archives/partial
# the archive this machine's own APT sources name: the first URIs: of its deb822 files, else the first deb line
archive=$(awk '$1 == "URIs:" { print $2; exit }' /etc/apt/sources.list.d/*.sources 2>/dev/null || true)
[ -n "$archive" ] || archive=$(sed -n 's/^deb[[:space:]]\+\(\[[^]]*\][[:space:]]\+\)\?\([^[:space:]]\+\).*/\2/p' /etc/apt/sources.list | head -n 1)
echo "deb-src $archive trixie main" > apt/sources.list
cat > apt/apt.conf <<CONF
Dir::Etc::SourceList "$work/apt/sources.list";
Dir::Etc::SourceParts "-";
Dir::State::Lists "$work/apt/lists";
Dir::Cache "$work/apt/cache";
CONF
export APT_CONFIG="$work/apt/apt.conf"
apt-get update -qq
apt-get source -qq --download-only ffmpeg/trixie
tar xf ffmpeg_*.orig.tar.xz
cd ffmpeg-*/
extra=""
[ "$(uname -m)" = x86_64 ] && extra="--disable-x86asm"
./configure --prefix=/usr/local --enable-shared --disable-static --disable-doc --disable-autodetect \
  --disable-everything --disable-programs $extra \
  --enable-decoder=h264,mpeg4,hevc --enable-parser=h264,mpeg4video,hevc \
  --enable-demuxer=mov,h264,m4v,hevc,avi,matroska --enable-protocol=file,pipe,tcp --enable-swscale
make -j"$(nproc)" >/dev/null
make install >/dev/null
ldconfig
rm -rf "$work"
