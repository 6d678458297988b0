#!/usr/bin/env bash
# Stops the service stand-ins started by start.sh, by their process id.
dir=${STUBS_DIR:-/tmp/backend-stubs}
[ -f "$dir/services.pid" ] || exit 0
kill "$(cat "$dir/services.pid")" 2>/dev/null || true
rm -f "$dir/services.pid"
