#!/usr/bin/env bash
# Prepara esta máquina para os testes e exemplos: instala os pacotes do Debian e
# inicia os serviços locais (MariaDB, ...). Pode ser executado mais de uma vez.
set -euo pipefail
cd "$(dirname "$0")/.."

PACOTES="mono-complete xvfb xauth libgdiplus mariadb-server python3-aiosmtpd ca-certificates-mono openssl xdotool chromium chromium-driver libnss3-tools"
faltam=""
for p in $PACOTES; do dpkg -s "$p" >/dev/null 2>&1 || faltam="$faltam $p"; done
if [ -n "$faltam" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $faltam >/dev/null
fi

# MariaDB: banco e usuário dos testes e do exemplo (os mesmos valores que os testes leem
# de MYSQL_HOST, MYSQL_PORTA, MYSQL_USUARIO, MYSQL_SENHA e MYSQL_BANCO).
: "${MYSQL_USUARIO:=seltara}" "${MYSQL_SENHA:=seltara}" "${MYSQL_BANCO:=seltara_teste}"
if ! mysqladmin ping >/dev/null 2>&1; then
  (service mariadb start || service mysql start) >/dev/null
fi
mysql -u root <<SQL
CREATE DATABASE IF NOT EXISTS \`$MYSQL_BANCO\`;
CREATE USER IF NOT EXISTS '$MYSQL_USUARIO'@'localhost' IDENTIFIED BY '$MYSQL_SENHA';
CREATE USER IF NOT EXISTS '$MYSQL_USUARIO'@'127.0.0.1' IDENTIFIED BY '$MYSQL_SENHA';
GRANT ALL ON \`$MYSQL_BANCO\`.* TO '$MYSQL_USUARIO'@'localhost';
GRANT ALL ON \`$MYSQL_BANCO\`.* TO '$MYSQL_USUARIO'@'127.0.0.1';
SQL

# Servidor SMTP de teste (aiosmtpd; stubs/smtp/servidor_smtp.py) em 127.0.0.1:$SMTP_PORTA, se ainda não
# escuta; guarda cada mensagem recebida em stubs/gerados/correio/ (ou $SMTP_PASTA).
: "${SMTP_PORTA:=2525}"
if ! (exec 3<>/dev/tcp/127.0.0.1/$SMTP_PORTA) 2>/dev/null; then
  mkdir -p stubs/gerados
  nohup /usr/bin/python3 stubs/smtp/servidor_smtp.py "$SMTP_PORTA" > stubs/gerados/smtp.log 2>&1 &
  for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$SMTP_PORTA) 2>/dev/null && break; sleep 0.2; done
fi

# AC de teste, certificado de servidor do ServicosGoverno e e-CNPJ de teste.
bash stubs/certificados.sh
