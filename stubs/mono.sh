#!/usr/bin/env bash
# Runs a program under Mono with this machine's stand-ins, set up in DIR: the GdipTransformPoints and
# GdipDrawString stand-ins (stubs/gdiplus, through MONO_CONFIG), the Windows font table (stubs/winfonts,
# through MONO_REGISTRY_PATH and windir) and, where CUPS is installed, the PDF printer (stubs/cups-pdf).
# Without an X display it runs inside xvfb-run. Use: bash stubs/mono.sh DIR PROGRAM.exe [ARGS...]
set -euo pipefail
stubs="$(cd "$(dirname "$0")" && pwd)"
dir="$(cd "${1:?usage: mono.sh DIR PROGRAM [ARGS...]}" && pwd)"
shift
bash "$stubs/gdiplus/build.sh" "$dir"
bash "$stubs/winfonts/setup.sh" "$dir"
if command -v cupsd >/dev/null; then bash "$stubs/cups-pdf/start.sh"; fi
export MONO_CONFIG="$dir/mono.config" MONO_REGISTRY_PATH="$dir/registry" windir="$dir/windows" MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then exec mono "$@"; else exec xvfb-run -a mono "$@"; fi
