#!/usr/bin/env bash
# Installs what is missing, builds Flickr Baby and starts it; "bash run.sh test" runs its tests instead.
set -eu
cd "$(dirname "$0")"
command -v mono >/dev/null && command -v xvfb-run >/dev/null && command -v xauth >/dev/null ||
    { apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete xvfb xauth; }
x=; [ -n "${DISPLAY:-}" ] || x="xvfb-run -a"
if [ "${1:-}" = test ]; then
    $x dotnet test tests
else
    dotnet build src
    cd src/bin/Debug/net48 && $x mono Flickr_Baby.exe
fi
