#!/bin/sh
# Builds every part into bin/ and runs all tests under Mono and Xvfb. The tests keep Mono's machine
# hive in a folder of their own; the user hive goes to a fresh HOME for the test run.
set -e
cd "$(dirname "$0")"
dotnet build Security.slnx
home=$(mktemp -d)
HOME="$home" MONO_IOMAP=all xvfb-run -a dotnet test Security.slnx --no-build
