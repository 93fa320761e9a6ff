#!/usr/bin/env bash
# Starts the SQL Server and notification service stand-ins, then the API on http://127.0.0.1:5000
# (environment Local); the stand-ins stop when the API stops. Mail goes to ./outbox.
set -e
cd "$(dirname "$0")"
dotnet build
dotnet stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll 14330 &
database=$!
dotnet stubs/NotificationServiceStandIn/bin/Debug/net10.0/NotificationServiceStandIn.dll 5080 outbox &
mail=$!
trap 'kill $database $mail' EXIT
ASPNETCORE_ENVIRONMENT=Local dotnet run --no-build --project 004_AuthenticationServiceAPI --urls http://127.0.0.1:5000
