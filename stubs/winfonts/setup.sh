#!/usr/bin/env bash
# Stand-in for the Windows font table: Common.ExportDrawText (PDF export) finds a font's file as the
# value "<Name>[ Bold][ Italic] (TrueType)" of HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts
# under %windir%\fonts. This writes that key into a Mono registry at DIR/registry, with DIR/windows/fonts
# holding the files: the DejaVu fonts under their own names, and Arial, Times New Roman and Courier New
# as their metric-compatible Liberation fonts.
# Use: MONO_REGISTRY_PATH=DIR/registry windir=DIR/windows MONO_IOMAP=all mono ...
set -euo pipefail
dir="$(cd "${1:?usage: setup.sh DIR}" && pwd)"
key="$dir/registry/LocalMachine/software/microsoft/windows nt/currentversion/fonts"
rm -rf "$dir/windows"
mkdir -p "$key" "$dir/windows/fonts"
{
  echo "<values>"
  for f in /usr/share/fonts/truetype/dejavu/*.ttf; do
    file="$(basename "$f")"
    ln -s "$f" "$dir/windows/fonts/$file"
    name="$(echo "${file%.ttf}" | sed -e 's/Oblique/Italic/; s/-/ /; s/\([a-z]\)\([A-Z]\)/\1 \2/g; s/Deja Vu/DejaVu/')"
    echo "<value name=\"$name (TrueType)\" type=\"string\">$file</value>"
  done
  for pair in "Arial:Sans" "Times New Roman:Serif" "Courier New:Mono"; do
    for style in "Regular:" "Bold: Bold" "Italic: Italic" "BoldItalic: Bold Italic"; do
      file="Liberation${pair#*:}-${style%%:*}.ttf"
      ln -s "/usr/share/fonts/truetype/liberation/$file" "$dir/windows/fonts/$file"
      echo "<value name=\"${pair%%:*}${style#*:} (TrueType)\" type=\"string\">$file</value>"
    done
  done
  echo "</values>"
} > "$key/values.xml"
