# Substitui o servidor SMTP do provedor de e-mail: um servidor SMTP de verdade (aiosmtpd, do Debian)
# que guarda cada mensagem recebida num arquivo .eml da pasta dada, com o envelope (remetente e
# destinatários) em cabeçalhos X-MailFrom e X-RcptTo no topo.
# Uso: /usr/bin/python3 servidor_smtp.py [porta] [pasta]  (padrão: $SMTP_PORTA ou 2525, $SMTP_PASTA ou stubs/gerados/correio)
import os, sys, time, itertools
from aiosmtpd.controller import Controller

porta = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("SMTP_PORTA", "2525"))
pasta = os.path.abspath(sys.argv[2] if len(sys.argv) > 2 else os.environ.get("SMTP_PASTA", os.path.join(os.path.dirname(__file__), "..", "gerados", "correio")))
os.makedirs(pasta, exist_ok=True)
contador = itertools.count(1)

class Guardar:
    async def handle_DATA(self, servidor, sessao, envelope):
        nome = os.path.join(pasta, "%d-%d-%d.eml" % (time.time(), os.getpid(), next(contador)))
        with open(nome + ".parcial", "wb") as f:
            f.write(("X-MailFrom: %s\r\nX-RcptTo: %s\r\n" % (envelope.mail_from, ", ".join(envelope.rcpt_tos))).encode())
            f.write(envelope.original_content)
        os.rename(nome + ".parcial", nome)
        return "250 OK"

controlador = Controller(Guardar(), hostname="127.0.0.1", port=porta)
controlador.start()
print("SMTP em 127.0.0.1:%d guardando em %s" % (porta, pasta), flush=True)
try:
    while True:
        time.sleep(3600)
finally:
    controlador.stop()
