#!/usr/bin/env bash
# Installs what is missing, builds Flickr Baby and its stand-ins (stubs/) and starts it with them;
# "bash run.sh test" runs its tests the same way. FLICKR_PORT sets the Flickr stand-in's port.
set -eu
cd "$(dirname "$0")"
command -v mono >/dev/null && command -v xvfb-run >/dev/null && command -v xauth >/dev/null ||
    { apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete xvfb xauth; }
mkdir -p stubs/bin
gcc -shared -fPIC -o stubs/bin/libuser32.so stubs/user32.c
# Build before http_proxy points at the stand-in: the package restore must reach the registry.
if [ "${1:-}" = test ]; then dotnet build tests; else dotnet build src; fi
port=${FLICKR_PORT:-8123}
python3 stubs/flickr.py "$port" 2>stubs/bin/flickr.log &
trap "kill $!" EXIT
until (echo >/dev/tcp/127.0.0.1/"$port") 2>/dev/null; do sleep 0.2; done
export http_proxy=http://127.0.0.1:$port LD_LIBRARY_PATH=$PWD/stubs/bin
x=; [ -n "${DISPLAY:-}" ] || x="xvfb-run -a"
if [ "${1:-}" = test ]; then
    $x dotnet test tests --no-build
else
    cd src/bin/Debug/net48 && $x mono Flickr_Baby.exe
fi
