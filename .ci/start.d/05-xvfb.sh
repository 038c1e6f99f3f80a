#!/usr/bin/env bash
# X display :99 for the WinForms parts (001, and the licence timer and notifier of 007).
pgrep -f "Xvfb :99" >/dev/null && exit 0
Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &
for i in $(seq 1 50); do [ -e /tmp/.X11-unix/X99 ] && exit 0; sleep 0.2; done
exit 1
