#!/usr/bin/env bash
# Substituto: a AC de teste, o certificado de servidor do stubs/ServicosGoverno (os endereços do
# governo que o código usa) e um e-CNPJ de teste. Nada disso vale fora desta máquina.
# Grava em stubs/gerados/ (fora do git), confia na AC (update-ca-certificates, que o Mono
# sincroniza) e põe o e-CNPJ no repositório MY do usuário no Mono. Só refaz o que falta.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p gerados && cd gerados
SENHA=seltara
# O Mono só lê PFX no formato antigo.
PFX="-certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout pass:$SENHA"

# O nome da AC muda a cada geração: o Mono guarda as ACs confiadas pelo hash do nome e não
# trocaria uma AC antiga pela nova de mesmo nome.
if [ ! -f ca.crt ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -keyout ca.key -out ca.crt \
    -subj "/C=BR/O=Teste/CN=AC de Teste ServicosGoverno $(date +%Y%m%d%H%M%S)" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
  rm -f servidor.pfx ecnpj.pfx vencido.pfx
fi

# Uma chave RSA que o Mono lê com o certificado: ele perde a chave privada quando um dos seus números
# tem um zero à esquerda (mais curto que o normal), o que sai em umas poucas de cada cem chaves.
chave() { # arquivo
  until openssl genrsa -out "$1" 2048 2>/dev/null && openssl rsa -in "$1" -text -noout | python3 -c '
import re, sys
t = {n: len(bytes.fromhex(re.sub(r"[\s:]", "", h)).lstrip(b"\0")) for n, h in re.findall(r"^(\w+):\s*\n((?:\s+[0-9a-f:]+\n)+)", sys.stdin.read(), re.M)}
sys.exit(t["privateExponent"] != t["modulus"] or any(t[c] != t["modulus"] // 2 for c in ("prime1", "prime2", "exponent1", "exponent2", "coefficient")))'; do :; done
}

emitir() { # nome, assunto, extensões
  chave "$1.key"
  openssl req -new -key "$1.key" -out "$1.csr" -subj "$2" 2>/dev/null
  printf '%b' "$3" > "$1.ext"
  openssl x509 -req -in "$1.csr" -CA ca.crt -CAkey ca.key -CAcreateserial -sha256 -days 825 \
    -extfile "$1.ext" -out "$1.crt" 2>/dev/null
  openssl pkcs12 -export -inkey "$1.key" -in "$1.crt" -certfile ca.crt -out "$1.pfx" $PFX
  rm -f "$1.csr" "$1.ext"
}

# Os endereços do governo que o código usa; o certificado é refeito quando a lista muda.
NOMES="DNS:localhost,IP:127.0.0.1,DNS:*.gov.br,DNS:*.esocial.gov.br,DNS:*.producaorestrita.esocial.gov.br,DNS:*.envio.esocial.gov.br,DNS:*.consulta.esocial.gov.br,DNS:*.download.esocial.gov.br,DNS:*.receita.fazenda.gov.br,DNS:*.receita.economia.gov.br,DNS:*.curitiba.pr.gov.br,DNS:*.maringa.pr.gov.br,DNS:*.londrina.pr.gov.br,DNS:*.acesso.gov.br,DNS:*.sso.acesso.gov.br"
if [ ! -f servidor.pfx ] || [ "$(cat servidor.nomes 2>/dev/null)" != "$NOMES" ]; then
  emitir servidor "/C=BR/O=Teste/CN=ServicosGoverno" "basicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\nsubjectAltName=$NOMES\n"
  echo "$NOMES" > servidor.nomes
fi
if [ ! -f ecnpj.pfx ]; then
  emitir ecnpj "/C=BR/O=ICP-Brasil/OU=Certificado PJ A1/CN=EMPRESA DE TESTE LTDA:11222333000181" "basicConstraints=CA:FALSE\nkeyUsage=digitalSignature,nonRepudiation,keyEncipherment\nextendedKeyUsage=clientAuth,emailProtection\n"
fi
# Um e-CNPJ vencido em 2021 (fora do repositório MY: o teste que precisa dele o põe e tira).
if [ ! -f vencido.pfx ]; then
  chave vencido.key
  openssl req -new -key vencido.key -out vencido.csr -subj "/C=BR/O=ICP-Brasil/OU=Certificado PJ A1/CN=EMPRESA VENCIDA LTDA:44555666000172" 2>/dev/null
  printf '[ca]\ndefault_ca=ac\n[ac]\ndatabase=vencido.idx\nnew_certs_dir=vencido.d\ndefault_md=sha256\npolicy=p\nrand_serial=yes\n[p]\ncommonName=supplied\n[ext]\nbasicConstraints=CA:FALSE\nkeyUsage=digitalSignature,nonRepudiation,keyEncipherment\n' > vencido.cnf
  : > vencido.idx; mkdir -p vencido.d
  openssl ca -batch -config vencido.cnf -extensions ext -cert ca.crt -keyfile ca.key -in vencido.csr -out vencido.crt \
    -startdate 20200101000000Z -enddate 20210101000000Z -preserveDN -notext 2>/dev/null
  openssl pkcs12 -export -inkey vencido.key -in vencido.crt -certfile ca.crt -out vencido.pfx $PFX
  rm -rf vencido.csr vencido.cnf vencido.idx* vencido.d
fi

if [ "$(id -u)" = 0 ] && ! cmp -s ca.crt /usr/local/share/ca-certificates/servicosgoverno.crt; then
  cp ca.crt /usr/local/share/ca-certificates/servicosgoverno.crt
  update-ca-certificates >/dev/null 2>&1
fi
# O repositório fica só com o e-CNPJ de agora (um de uma execução anterior sai).
# (o certmgr mostra o número de série com os bytes na ordem inversa)
SERIE=$(openssl x509 -in ecnpj.crt -noout -serial | cut -d= -f2 | fold -w2 | tac | tr -d '\n')
LISTA=$(certmgr -list -c My 2>/dev/null || true)
if ! echo "$LISTA" | grep -i "Serial Number: *$SERIE" >/dev/null; then
  for hash in $(echo "$LISTA" | grep -A4 "11222333000181" | sed -n 's/.*Unique Hash: *//p'); do
    certmgr -del -c My "$hash" >/dev/null || true
  done
  certmgr -importKey -c -p "$SENHA" My ecnpj.pfx >/dev/null
  certmgr -add -c My ecnpj.crt >/dev/null
fi
# O código abre o repositório "MY"; no Mono é a pasta My, e aqui maiúsculas contam.
MONOCERTS="${XDG_CONFIG_HOME:-$HOME/.config}/.mono/certs"
[ -e "$MONOCERTS/MY" ] || ln -s My "$MONOCERTS/MY"
