#!/bin/bash
# Lays the stand-in DalraTor installation (the course application is another program) where
# VelbeTia looks for it under Mono, /usr/share/DalraTor/, and creates its registry key
# SOFTWARE\Gardezo\DalraTor in Mono's registry. Run as root after the build, which makes DalraTor.exe.
set -e
cd "$(dirname "$0")"
DEST=/usr/share/DalraTor
rm -rf "$DEST"
mkdir -p "$DEST"
cp -r Website Updates ../../bin/DalraTor.exe "$DEST"/
mkdir -p /etc/mono/registry/LocalMachine/software/gardezo/dalrator
