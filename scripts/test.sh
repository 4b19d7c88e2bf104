#!/usr/bin/env bash
# Builds and runs the tests against the commission_test database.
set -euo pipefail
export CommissionConnectionString="Host=127.0.0.1;Port=55432;Database=commission_test;Username=postgres"
exec bash "$(dirname "$0")/start.sh" dotnet test tests -c Release
