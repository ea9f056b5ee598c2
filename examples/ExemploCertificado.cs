/*
 * Example that opens the certificate selection through CertificadoDigital35, prints the chosen
 * subject and validity period, and exits 0 only for a chosen certificate that
 * SelecionarCertificado35 reported valid.
 */
using System;
using NFe.Certificado35;

namespace Exemplos
{
    /// <summary>NFeCertificado35: certificado (abre a janela de seleção; Enter escolhe, Esc cancela)</summary>
    public static class ExemploCertificado
    {
        public static int Executar(string[] a)
        {
            var certificado = new CertificadoDigital35();
            bool valido = certificado.SelecionarCertificado35();
            // A null subject, not the returned flag, is what sends a cancelled choice to the "none
            // chosen" message.
            if (certificado.sSubject == null)
            {
                Console.WriteLine("Nenhum certificado escolhido.");
                return 1;
            }
            Console.WriteLine("Certificado: " + certificado.sSubject);
            Console.WriteLine("Validade: " + certificado.dValidadeInicial + " a " + certificado.dValidadeFinal + (valido ? "" : " (vencido)"));
            return valido ? 0 : 1;
        }
    }
}
