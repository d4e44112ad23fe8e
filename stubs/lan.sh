#!/bin/bash
# Stand-in for the home Wi-Fi LAN: a network namespace holding only the phone (192.168.43.2, the
# address the hostname maps to) and the heater stand-in (192.168.43.50). Nothing leaves it.
# Usage: stubs/lan.sh <command> [args...]   (needs root)
set -e
NS=evrimex
ip netns list | grep -qw "$NS" || ip netns add "$NS"
if ! ip -n "$NS" link show wlan0 >/dev/null 2>&1; then
    ip -n "$NS" link set lo up
    ip -n "$NS" link add wlan0 type veth peer name lan0
    ip -n "$NS" addr add 192.168.43.2/24 dev wlan0
    ip -n "$NS" addr add 192.168.43.50/24 dev lan0
    ip -n "$NS" link set wlan0 up
    ip -n "$NS" link set lan0 up
fi
mkdir -p /etc/netns/$NS
printf '127.0.0.1 localhost\n192.168.43.2 %s\n' "$(hostname)" > /etc/netns/$NS/hosts
exec ip netns exec "$NS" "$@"
