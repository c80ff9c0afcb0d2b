#!/bin/sh
# Installs what a fresh Debian machine lacks to build, test and start the game: Mono to run it,
# ODE's runtime library for the physics, Xvfb for a display, and the tools to drive and look at it.
set -e
apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete libode8 xvfb xauth xdotool imagemagick fonts-dejavu-core
