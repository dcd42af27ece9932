#!/bin/bash
# Installs what a fresh Debian machine lacks (Mono, nginx, fastcgi-mono-server4, libgdiplus, fontconfig, a TrueType font),
# builds the whole solution with the .NET SDK and runs every test under Mono's xunit console
# runner. Ends with a line "N passed, N failed"; exits non-zero when the build breaks or a test
# fails. Test collections run one after another: several share process-wide state (the FIC host,
# the Fleet server address).
set -uo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
cd "$ROOT"

need=""
for p in mono-complete nginx mono-fastcgi-server4 libgdiplus fontconfig fonts-dejavu-core; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -qq && apt-get install -y -qq $need || { echo "apt-get install failed:$need" >&2; exit 1; }
fi

dotnet build WeltaVex.slnx -nologo -v q || { echo "0 passed, 0 failed"; echo "build failed" >&2; exit 1; }

export MONO_IOMAP=all
RUNNER="$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)"
out="$(mktemp)"
mono "$RUNNER" tests/bin/Debug/Tests.dll -noshadow -parallel none "$@" 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
summary="$(grep -E 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' "$out" | tail -1)"
rm -f "$out"
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
if [ -z "$summary" ]; then
    echo "0 passed, 1 failed"
    exit 1
fi
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
[ "$rc" = "0" ] && [ "$failed" = "0" ] && [ "$errors" = "0" ]
