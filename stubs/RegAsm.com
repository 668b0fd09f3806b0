#!/bin/sh
# Stand-in for RegAsm.com, the .NET assembly registration tool (Windows only), which Uninstall
# runs to unregister its shell menu. It changes nothing: it prints its name and arguments,
# tab-separated, on one line, and appends that line to $STUB_LOG when that is set. Like RegAsm,
# it fails when the assembly it is given (the argument that is not a /switch) is not found from
# its working folder; that error line goes the same ways.
line=$(printf '%s' "${0##*/}"; printf '\t%s' "$@")
echo "$line"
[ -z "$STUB_LOG" ] || echo "$line" >> "$STUB_LOG"
for arg in "$@"; do
    case "$arg" in
        /*) ;;
        *) if [ ! -f "$arg" ]; then
               line="${0##*/}: error: assembly '$arg' not found"
               echo "$line"
               [ -z "$STUB_LOG" ] || echo "$line" >> "$STUB_LOG"
               exit 100
           fi ;;
    esac
done
