#!/bin/sh
# Stand-in for RegAsm.com, the .NET assembly registration tool (Windows only), which Uninstall
# runs to unregister its shell menu. It changes nothing: it prints its name and arguments,
# tab-separated, on one line, and appends that line to $STUB_LOG when that is set.
line=$(printf '%s' "${0##*/}"; printf '\t%s' "$@")
echo "$line"
[ -z "$STUB_LOG" ] || echo "$line" >> "$STUB_LOG"
