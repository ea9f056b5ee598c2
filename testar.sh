#!/usr/bin/env bash
# Instala o que falta, inicia os serviços locais, compila tudo e roda os testes no Mono.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/preparar.sh
export MONO_IOMAP=all
dotnet build Program.sln -nologo -v q
bash stubs/ServicosGoverno/iniciar.sh
xvfb-run -a dotnet test tests/Tests.csproj --no-build -nologo
