/*
 * Example that reads SMTP settings from the parameter file named by the first argument (or the
 * default under examples/dados), prints server, port, sender and recipients, sends the message and
 * exits 0 only when EnviaEmail returns true.
 */
using System;
using EmailDll.controller;

namespace Exemplos
{
    /// <summary>EmailDll: email [arquivo de parâmetros] (padrão examples/dados/email-parametros.xml)</summary>
    public static class ExemploEmail
    {
        public static int Executar(string[] a)
        {
            var email = EmailControl.getConfigEmail(a.Length > 0 ? a[0] : "examples/dados/email-parametros.xml");
            Console.WriteLine("SMTP {0}:{1}, de {2} para {3}", email.smtp, email.porta, email.usuario, email.emails.Replace("\n", ""));
            var enviado = EmailControl.EnviaEmail(email);
            Console.WriteLine("Enviado: " + enviado);
            return enviado ? 0 : 1;
        }
    }
}
