#!/usr/bin/env bash
# Builds the GdipTransformPoints and printer GdipDrawString stand-ins (gdiplus_transform.c, gdiplus_printtext.c) into DIR and writes DIR/mono.config,
# a copy of Mono's config whose gdiplus/gdi32 dllmaps point at it. Use: MONO_CONFIG=DIR/mono.config mono ...
set -euo pipefail
dir="$(cd "${1:?usage: build.sh DIR}" && pwd)"
gcc -shared -fPIC -O2 -o "$dir/libgdiplus-transform.so" "$(dirname "$0")/gdiplus_transform.c" "$(dirname "$0")/gdiplus_printtext.c" -Wl,--no-as-needed -l:libgdiplus.so.0 -l:libcairo.so.2
sed "s#target=\"libgdiplus.so.0\"#target=\"$dir/libgdiplus-transform.so\"#" /etc/mono/config > "$dir/mono.config"
