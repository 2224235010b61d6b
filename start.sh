#!/bin/bash
# Builds the program and the stand-in unit, starts two stand-in units and the stand-in update
# site, then the program (on DISPLAY, or under xvfb-run when there is none); stops the stand-ins
# when the program exits.
set -e
cd "$(dirname "$0")"
dotnet build src -v q -nologo
dotnet build stubs/UnitStandIn -v q -nologo
unit=stubs/UnitStandIn/bin/Debug/net48/UnitStandIn.exe
mono $unit --ip 127.0.0.2 --name "Studio A" --mac 00-50-C2-00-00-02 & pids="$!"
mono $unit --ip 127.0.0.3 --name "Studio B" --mac 00-50-C2-00-00-03 --versions 770,769,772,771 & pids="$pids $!"
python3 -m http.server --bind 127.0.0.1 8765 --directory stubs/UpdateSite & pids="$pids $!"
trap 'kill $pids' EXIT
if [ -n "$DISPLAY" ]; then
  mono src/bin/Debug/net48/AMP1-16-M.exe
else
  xvfb-run -a mono src/bin/Debug/net48/AMP1-16-M.exe
fi
