#!/usr/bin/env bash
# Substituto (stubs/): a máquina Windows do WindowsFormsApp2. Prepara uma pasta de trabalho onde,
# rodando nela com MONO_IOMAP=all, os caminhos que o código usa chegam ao chromedriver e ao Chromium do
# Debian, sem mudar o código. O Mono troca "\" por "/" e deixa o "C:", então C:\VELTAREX\... é a pasta
# "C:/VELTAREX/..." dentro desta; já o Process.Start do Mono (na pasta atual) e o chromedriver (no PATH)
# procuram o caminho inteiro como um nome de arquivo só. A pasta fica:
#   C:/VELTAREX/unique/ECAC/arquivos/infounique.xml   os dados da execução (argumentos abaixo)
#   "C:\\VELTAREX\\unique\\ECAC\\arquivos\\arquivo.xml" (e arquivocnpj, arquivomulta)   links para arquivos/
#   C:/VELTAREX/unique/ECAC/chromedriver e "C:\VELTAREX\unique\ECAC\chromedriver"   o chromedriver do Debian
#   "C:\Program Files\Google\Chrome\Application\chrome.exe"   o Chromium do Debian pelo proxy do
#        ServicosGoverno (127.0.0.1:$SERVICOS_GOVERNO_PORTA, 8877 por padrão)
#   perfil/   HOME do Chromium: .pki/nssdb confia na AC de teste; Downloads é a pasta arquivos (o
#        Chromium não aceita o C:\ de download.default_directory e baixa na pasta padrão)
# Uso: bash stubs/preparar-ecac.sh PASTA [tipogera] [tipo] [dataini] [datafin] [cnpjcpf] [codigoacess] [senhaacess]
set -euo pipefail
STUBS="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$1" && PASTA="$(cd "$1" && pwd)"
[ -f "$STUBS/gerados/ca.crt" ] || bash "$STUBS/certificados.sh"
ECAC="$PASTA/C:/VELTAREX/unique/ECAC"
mkdir -p "$ECAC/arquivos" "$PASTA/perfil/.pki/nssdb"

cat > "$ECAC/arquivos/infounique.xml" <<XML
<?xml version="1.0" encoding="utf-8"?>
<infounique>
  <dados>
    <tipo>${3:-1}</tipo>
    <dataini>${4:-01/01/2020}</dataini>
    <datafin>${5:-30/06/2020}</datafin>
    <tipogera>${2:-1}</tipogera>
    <cnpjcpf>${6:-11222333000181}</cnpjcpf>
    <codigoacess>${7:-123456789012}</codigoacess>
    <senhaacess>${8:-seltara}</senhaacess>
  </dados>
</infounique>
XML

cat > "$ECAC/chromedriver" <<SH
#!/bin/sh
# O chromedriver do Debian, achando o Chrome do Windows nesta pasta.
PATH='$PASTA':\$PATH exec /usr/bin/chromedriver "\$@"
SH
cat > "$PASTA/C:\\Program Files\\Google\\Chrome\\Application\\chrome.exe" <<SH
#!/bin/sh
# O Chrome do Windows: o Chromium do Debian pelo proxy do ServicosGoverno, confiando na AC de teste.
export HOME='$PASTA/perfil'
exec /usr/bin/chromium --proxy-server=http://127.0.0.1:\${SERVICOS_GOVERNO_PORTA:-8877} --disable-background-networking --disable-component-update --disable-sync --no-first-run "\$@"
SH
chmod +x "$ECAC/chromedriver" "$PASTA/C:\\Program Files\\Google\\Chrome\\Application\\chrome.exe"
ln -sfn "$ECAC/chromedriver" "$PASTA/C:\\VELTAREX\\unique\\ECAC\\chromedriver"
ln -sfn "$ECAC/arquivos" "$PASTA/perfil/Downloads"
# Os XML de saída o código grava em "C:\\VELTAREX\\...": o Mono não mapeia a barra dupla e cria o
# arquivo com o nome inteiro na pasta atual; estes links o levam para a pasta arquivos.
for arquivo in arquivocnpj.xml arquivo.xml arquivomulta.xml; do
  ln -sfn "$ECAC/arquivos/$arquivo" "$PASTA/C:\\\\VELTAREX\\\\unique\\\\ECAC\\\\arquivos\\\\$arquivo"
done

NSS="sql:$PASTA/perfil/.pki/nssdb"
[ -f "$PASTA/perfil/.pki/nssdb/cert9.db" ] || certutil -N -d "$NSS" --empty-password
certutil -D -d "$NSS" -n "AC de Teste ServicosGoverno" 2>/dev/null || true
certutil -A -d "$NSS" -n "AC de Teste ServicosGoverno" -t "C,," -i "$STUBS/gerados/ca.crt"
