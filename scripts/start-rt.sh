#!/usr/bin/env bash
# Builds and starts the RT controller under Xvfb (simulator mode unless Config says otherwise).
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/setup.sh
dotnet build 001_Torrozo/src/RT/RT.csproj -v q -nologo
cd 001_Torrozo/src/RT/bin/Debug/net48
MONO_IOMAP=all exec xvfb-run -a mono Triton160.RT.exe
