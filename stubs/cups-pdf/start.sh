#!/usr/bin/env bash
# Stand-in for a printer: a CUPS PDF printer (Debian's printer-driver-cups-pdf) as the default queue
# "PDF"; each job lands as a PDF in ~/PDF. Starts cupsd where it isn't running and adds the queue once.
set -euo pipefail
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 50); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.2; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF
