#!/usr/bin/env bash
# Stand-in for the Windows font table: Common.ExportDrawText (PDF export) finds a font's file as the
# value "<Name>[ Bold][ Italic] (TrueType)" of HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts
# under %windir%\fonts. This writes that key, for the DejaVu fonts, into a Mono registry at
# DIR/registry and makes DIR/windows/fonts point at their folder.
# Use: MONO_REGISTRY_PATH=DIR/registry windir=DIR/windows MONO_IOMAP=all mono ...
set -euo pipefail
dir="$(cd "${1:?usage: setup.sh DIR}" && pwd)"
fonts=/usr/share/fonts/truetype/dejavu
key="$dir/registry/LocalMachine/software/microsoft/windows nt/currentversion/fonts"
mkdir -p "$key" "$dir/windows"
ln -sfn "$fonts" "$dir/windows/fonts"
{
  echo "<values>"
  for f in "$fonts"/*.ttf; do
    file="$(basename "$f")"
    name="$(echo "${file%.ttf}" | sed -e 's/Oblique/Italic/; s/-/ /; s/\([a-z]\)\([A-Z]\)/\1 \2/g; s/Deja Vu/DejaVu/')"
    echo "<value name=\"$name (TrueType)\" type=\"string\">$file</value>"
  done
  echo "</values>"
} > "$key/values.xml"
