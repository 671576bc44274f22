#!/usr/bin/env bash
# Builds the native audio stand-in, the client, the audio add-on, the server stand-in and the
# example, then runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
stubs/AudioEngine/build.sh
dotnet build Zaltara.slnx -nologo -v q
dotnet test tests/ZaltaraClient.Tests --no-build -nologo
