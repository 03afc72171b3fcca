#!/bin/bash
# Starts VelbeTia as a user would: lays the stand-in DalraTor installation, makes a sample patch
# with gcab from the folders beside this script (C1 content, C2 code, C3 exe) in /tmp/VelbeTiaPatch
# and runs the updater from there. Its arguments go to VelbeTia.exe. Run as root after the build.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
PATCH=/tmp/VelbeTiaPatch
bash "$ROOT/stubs/DalraTor/install.sh"
rm -rf "$PATCH"
mkdir -p "$PATCH"
for N in 1 2 3
do
	(cd "$ROOT/example/C$N" && gcab -c "$PATCH/C$N.cab" $(find . -type f -printf '%P\n'))
done
cp "$ROOT/bin/VelbeTia.exe" "$ROOT/bin/UpdateErrMsg.xml" "$ROOT/example/update_config.xml" "$PATCH"/
cd "$PATCH"
MONO_IOMAP=all mono VelbeTia.exe "$@"
