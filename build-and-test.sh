#!/usr/bin/env bash
# Builds the four projects, the stubs and the tests, then runs the tests under Mono (Xvfb for WinForms).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BeldeRen.slnx -c Release
xvfb-run -a dotnet test tests/BeldeRen.LandaZo.Revit.Addin.Tests -c Release --no-build
