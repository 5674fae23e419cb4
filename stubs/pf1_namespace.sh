#!/bin/sh
# Stand-in for a machine with a PF1 plugged into USB: runs a command in a private mount namespace
# whose /dev is a copy of this machine's, except that the machine's own serial ports (/dev/ttyS*)
# are covered by /dev/null, so that a port scan never writes to them, and that the pseudo-terminal
# named by PF1_PTY, if any (the PF1 device stand-in's), appears as /dev/ttyACM0, where a PF1 on USB
# would. Mono's SerialPort opens it through the modem-line shim given in LD_PRELOAD. /dev/ptmx
# becomes a link to pts/ptmx, so that new pseudo-terminals can still be made in the namespace.
#
#     PF1_PTY=/dev/pts/3 stubs/pf1_namespace.sh mono PF1_FUD.exe
exec unshare -m --propagation private sh -e -c '
  old=$(mktemp -d)
  mount --rbind /dev "$old"
  mount -t tmpfs -o mode=755 pf1dev /dev
  for f in "$old"/*; do
    n=${f##*/}
    if [ "$n" = ptmx ]; then ln -s pts/ptmx /dev/ptmx
    elif [ -L "$f" ]; then cp -P "$f" /dev/
    elif [ -d "$f" ]; then mkdir "/dev/$n"; mount --rbind "$f" "/dev/$n"
    else touch "/dev/$n"; mount --bind "$f" "/dev/$n"
    fi
  done
  for n in /dev/ttyS*; do [ -e "$n" ] && mount --bind "$old/null" "$n"; done
  if [ -n "$PF1_PTY" ]; then touch /dev/ttyACM0; mount --bind "$PF1_PTY" /dev/ttyACM0; fi
  exec "$@"
' pf1_namespace "$@"
