#!/usr/bin/env bash
# Starts the app: the backend first, then the example, which plays Android and launches
# MainActivity. An optional argument is the notification type the app is opened with.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/setup.sh
bash scripts/backend.sh
export DORRIDEX_PARSE_SERVER="${DORRIDEX_PARSE_SERVER:-http://127.0.0.1:1337/1/}"
export DORRIDEX_GEOCODER_URL="${DORRIDEX_GEOCODER_URL:-http://127.0.0.1:8787/maps/api/geocode/json}"
export DORRIDEX_GPS="${DORRIDEX_GPS-48.8566,2.3522}"
export DORRIDEX_CAMERA="${DORRIDEX_CAMERA-$PWD/example/pictures/camera.jpg}"
export DORRIDEX_GALLERY="${DORRIDEX_GALLERY-$PWD/example/pictures/camera.jpg}"
export DORRIDEX_DATA="${DORRIDEX_DATA:-$HOME/.dorridex}"
dotnet run --project example/Example.csproj -- "$@"
