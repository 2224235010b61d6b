#!/bin/bash
# Builds the program and starts it under Mono (on DISPLAY, or under xvfb-run when there is none).
set -e
cd "$(dirname "$0")"
dotnet build src -v q -nologo
if [ -n "$DISPLAY" ]; then
  mono src/bin/Debug/net48/AMP1-16-M.exe
else
  xvfb-run -a mono src/bin/Debug/net48/AMP1-16-M.exe
fi
