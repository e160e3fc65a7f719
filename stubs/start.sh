#!/usr/bin/env bash
# Starts wp8svc under mono-service, with the stand-ins of stubs/ for what a Windows machine with
# the desktop client would have: the installer's registry values in Mono's registry, an install
# folder (StartCalreza.exe, PopupWindow.exe, Version.ini), a data folder, the WMI device folder
# and the push server. Runs in the foreground until Ctrl-C or SIGTERM (which runs OnStop).
# Usage: stubs/start.sh [FOLDER]   (default /tmp/wp8svc; PUSH_PORT, default 8931)
set -euo pipefail
cd "$(dirname "$0")/.."
home=$(realpath -m "${1:-/tmp/wp8svc}")
port=${PUSH_PORT:-8931}
dotnet build -nologo -v q src/wp8svc.csproj -o "$home/bin" >/dev/null
dotnet build -nologo -v q stubs/PushServer/PushServer.csproj -o "$home/pushserver" >/dev/null

mkdir -p "$home/install" "$home/data/CalrezaClient/Data" "$home/devices"
cp "$home/bin/StartCalreza.exe" "$home/bin/PopupWindow.exe" "$home/install/"
[ -f "$home/install/Version.ini" ] || printf '[Info]\nVersion=4.9.0\n' > "$home/install/Version.ini"
touch "$home/messages.txt"

# Uninstall\calreza under HKLM\SOFTWARE, in Wow6432Node on a 64-bit system (as WMI's AddressWidth)
key=software/microsoft/windows/currentversion/uninstall/calreza
[ "$(getconf LONG_BIT)" = 64 ] && key=software/wow6432node/${key#software/}
mkdir -p "$home/registry/LocalMachine/$key"
cat > "$home/registry/LocalMachine/$key/values.xml" <<XML
<values>
<value name="Path" type="string">$home/install</value>
<value name="localAppData" type="string">$home/data</value>
</values>
XML

export MONO_REGISTRY_PATH=$home/registry MONO_IOMAP=all WMI_PNP_DEVICES=$home/devices
export http_proxy=http://127.0.0.1:$port
mono "$home/pushserver/PushServer.exe" "$port" "$home/messages.txt" &
push=$!
rm -f "$home/wp8svc.lock"
mono-service --debug -l:"$home/wp8svc.lock" "$home/bin/wp8svc.exe" &
service=$!
trap 'kill -TERM $service 2>/dev/null' INT TERM
trap 'kill $push 2>/dev/null' EXIT
echo "wp8svc runs (pid $service); devices: $home/devices, messages: $home/messages.txt"
while kill -0 $service 2>/dev/null; do wait $service || true; done
