#!/usr/bin/env bash
# Installs the Debian packages that the build, the tests and the program need, where missing.
# The .NET SDK (dotnet) is expected on the machine.
set -euo pipefail
packages="mono-devel libgdiplus xvfb xauth fonts-liberation"
missing=$(for package in $packages; do dpkg -s "$package" >/dev/null 2>&1 || echo "$package"; done)
if [ -n "$missing" ]; then
  sudo=""; [ "$(id -u)" -eq 0 ] || sudo="sudo"
  $sudo apt-get update -q
  # shellcheck disable=SC2086
  DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -q $missing
fi
