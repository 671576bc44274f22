#!/bin/sh
# A stand-in for the maker's native audio library (a null device), not the real one.
# Builds the null-device AudioEngine stand-in: libAudioEngine.so next to this script.
cd "$(dirname "$0")" && gcc -shared -fPIC -O2 -pthread -Wall -Wextra -o libAudioEngine.so AudioEngine.c -lm
