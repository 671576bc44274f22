#!/usr/bin/env bash
# Builds the client, the audio add-on, the stand-ins and the example, then runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Zaltara.slnx -nologo -v q
dotnet test tests/ZaltaraClient.Tests --no-build -nologo
