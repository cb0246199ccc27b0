# Sourced by the README's commands: points the program at the stand-ins in stubs/ (the card reader
# library with its device file, and the browser, found through Mono's registry).
stubs=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
export LD_LIBRARY_PATH="$stubs/winscard${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export MONO_REGISTRY_PATH="${TMPDIR:-/tmp}/hrj-registry"
export MONO_IOMAP=all
key="$MONO_REGISTRY_PATH/LocalMachine/software/microsoft/windows/currentversion/app paths/chrome.exe"
mkdir -p "$key"
printf '<values>\n  <value name="" type="string">%s/browser</value>\n</values>\n' "$stubs" > "$key/values.xml"
export HRJ_STANDIN_DEVICE="${HRJ_STANDIN_DEVICE-$stubs/devices/c215s.dev}"
export HRJ_BROWSER_LOG="${HRJ_BROWSER_LOG:-${TMPDIR:-/tmp}/hrj-browser.log}"
