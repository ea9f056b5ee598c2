#!/usr/bin/env bash
# Inicia (ou reinicia) o substituto ServicosGoverno em 127.0.0.1:${SERVICOS_GOVERNO_PORTA:-8877}, em segundo plano.
set -euo pipefail
cd "$(dirname "$0")"
PORTA="${SERVICOS_GOVERNO_PORTA:-8877}"
if [ -f bin/servidor.pid ] && kill "$(cat bin/servidor.pid)" 2>/dev/null; then
  for i in $(seq 20); do kill -0 "$(cat bin/servidor.pid)" 2>/dev/null || break; sleep 0.2; done
  kill -9 "$(cat bin/servidor.pid)" 2>/dev/null || true
fi
nohup mono bin/Debug/ServicosGoverno.exe "$PORTA" > bin/servidor.log 2>&1 &
echo $! > bin/servidor.pid
for i in $(seq 50); do kill -0 "$(cat bin/servidor.pid)" 2>/dev/null && (exec 3<>/dev/tcp/127.0.0.1/$PORTA) 2>/dev/null && exit 0; sleep 0.2; done
cat bin/servidor.log; exit 1
