#!/usr/bin/env bash
# Starts MS_Startup here with its stand-ins (needs a DISPLAY; under Xvfb: xvfb-run -a stubs/start.sh).
# Builds when needed; runs the SQL Server stand-in on 127.0.0.1:1433, which msclient.xml's localhost reaches, and stops
# it when the program exits; keeps Mono's registry in the output folder, with the keys an Office install leaves
# (Click-to-Run Access pointing at the Access stand-in, Access's trusted locations); fills an empty license path in
# msclient.xml with stubs/server (ms.xml).
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
out=$root/src/MS_Startup/bin/Debug/net48
[ -f "$out/MS_Startup.exe" ] || dotnet build "$root/src/MS_Startup"

python3 "$root/stubs/sqlserver/sqlserver.py" 1433 msuser 'Ms-Sql#2026' "$root/stubs/sqlserver/goldmine.sql" "$root/stubs/sqlserver/goldmine11sp3.sql" &
sqlserver=$!
trap 'kill $sqlserver' EXIT

# Mono keeps the registry in folders, key names in lower case: HKLM under MONO_REGISTRY_PATH, HKCU under $HOME/.mono
registry=$out/registry
export MONO_REGISTRY_PATH=$registry/machine XAUTHORITY=${XAUTHORITY:-$HOME/.Xauthority}
trusted="software/microsoft/office/16.0/access/security/trusted locations"
mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/$trusted" "$registry/home/.mono/registry/CurrentUser/$trusted" \
    "$MONO_REGISTRY_PATH/LocalMachine/software/wow6432node/microsoft/office/16.0/clicktorunstore/applications"
cat > "$MONO_REGISTRY_PATH/LocalMachine/software/wow6432node/microsoft/office/16.0/clicktorunstore/applications/values.xml" <<VALUES
<values>
<value name="Access" type="string">$root/stubs/access/MSACCESS.exe</value>
</values>
VALUES

sed -i -E "s#<licensepath ?/>|<licensepath></licensepath>#<licensepath>$root/stubs/server</licensepath>#" "$out/msclient.xml"
HOME=$registry/home MONO_IOMAP=all mono "$out/MS_Startup.exe"
