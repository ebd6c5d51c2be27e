#!/usr/bin/env bash
# Starts the plug-in in the host stand-in, against the stand-in directory server on 127.0.0.1:
#   bash run.sh          the plug-in's window; type actions (see README)
#   bash run.sh setup    the plug-in's setup dialog (under Xvfb where there is no display)
# PORT (default 8123) is the server's port, SETTINGS (default ./settings) the host's settings folder;
# a settings folder without shoutcastdir.xml gets one that points the plug-in at the server.
set -euo pipefail
cd "$(dirname "$0")"
port=${PORT:-8123}
settings=${SETTINGS:-settings}
dotnet build -nologo -v q >&2
mkdir -p "$settings"
[ -f "$settings/shoutcastdir.xml" ] || printf '<profile>\n  <section name="shoutcast">\n    <entry name="BaseAddress">http://127.0.0.1:%s/sbin/</entry>\n  </section>\n</profile>\n' "$port" > "$settings/shoutcastdir.xml"
mono stubs/DirectoryServer/bin/Debug/net48/DirectoryServer.exe "$port" > "$settings/server.log" &
server=$!
trap 'kill $server' EXIT
sleep 1
display=()
[ "${1:-}" != setup ] || [ -n "${DISPLAY:-}" ] || display=(xvfb-run -a)
MONO_IOMAP=all "${display[@]}" mono stubs/HostRunner/bin/Debug/net48/HostRunner.exe \
  src/ShoutcastDirectoryPlugin/bin/Debug/net48/ShoutcastDirectoryPlugin.dll "$settings" "$@"
