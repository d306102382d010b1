#!/usr/bin/env bash
# Starts DallaTor's service here, with what it needs from stubs/: the Dentrix database stand-in,
# the cloud API stand-in, the stored set-up (StandInSetup), then DallaTor.exe under mono-service on
# the program's copy of the Mono runtime. `stubs/service.sh stop` stops the service and the API
# stand-in. Logs: build/logs/DallaTor.log (the service) and build/run/ (the stand-ins).
# Settings: CLOUD_API_PORT (8645, as settings.xml's BaseApiURI), CLOUD_API_ACCOUNT (user:password),
# CLOUD_API_CONNECTOR (KEY:Location name) for the API stand-in.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
build=$root/build
run=$build/run
port=${CLOUD_API_PORT:-8645}
connector=${CLOUD_API_CONNECTOR:-MAPLE-MAIN:Maple Street Dental}

stop() {
  for pidfile in "$run/DallaTor.lock" "$run/cloud-api.pid"; do
    if [[ -f $pidfile ]]; then
      pid=$(cat "$pidfile")
      kill "$pid" 2>/dev/null || true
      for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
      rm -f "$pidfile"
    fi
  done
}

case "${1:-start}" in
  start)
    [[ -x $build/mono && -f $build/DallaTor.exe && -f $build/StandInSetup.exe ]] || dotnet build "$root/DallaTor.slnx"
    stop
    mkdir -p "$run"
    "$root/stubs/dentrix-db/start.sh"
    python3 "$root/stubs/cloud-api/server.py" --port "$port" --account "${CLOUD_API_ACCOUNT:-office@maple.example:maple-pass}" \
      --connector "$connector" >"$run/cloud-api.log" 2>&1 &
    echo $! >"$run/cloud-api.pid"
    for _ in $(seq 50); do curl -s -o /dev/null "http://localhost:$port/stand-in/records" && break; sleep 0.2; done
    "$build/mono" "$build/StandInSetup.exe" "${connector%%:*}"
    cd "$build"
    nohup ./mono /usr/lib/mono/4.5/mono-service.exe -d:"$build" -l:"$run/DallaTor.lock" DallaTor.exe >"$run/service.out" 2>&1 &
    echo "DallaTor service starting; log: $build/logs/DallaTor.log, API stand-in: http://localhost:$port/stand-in/records"
    ;;
  stop)
    stop
    ;;
  *)
    echo "usage: $0 [start|stop]" >&2
    exit 2
    ;;
esac
