#!/usr/bin/env bash
# Starts the program under Mono, from its output folder, which holds its settings file
# (infoBox.config) and the knowledge-base file, with the stand-ins it needs.
set -euo pipefail
. "$(dirname "$0")/kb-env.sh"
install_packages
build
KB_SQL_DATA=${KB_SQL_DATA:-$HOME/.kb-sqlserver}
start_stand_ins
cd "$ROOT/src/bin/$CONFIGURATION/net48"
mono KBWindowsApp.exe
