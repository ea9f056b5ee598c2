/*
 * Drives the certificate selection window of Dll_esocial through Seletor.Responder, which answers
 * it with Return or Escape while the call runs. It checks the text each entry point returns and
 * the <CNPJ>.ini file where the chosen subject is recorded. The shared xUnit collection keeps
 * these tests from running in parallel with others that open the same window.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Peltedor;
using Testes.NFeCertificado35;
using Xunit;
using static Testes.Peltedor.EsocialTeste;

namespace Testes.Peltedor
{
    /// <summary>SelCertificado e Certificado35 pela janela de seleção (Enter escolhe a linha do CNPJ, Esc cancela).</summary>
    [Collection("Seletor de certificado")]
    public class SeletorTeste
    {
        [Fact]
        public void EscolherCertificadoPelaJanela()
        {
            Dll_esocial dll = new Dll_esocial();
            string ccaminho = Pasta(), ini = Path.Combine(ccaminho, "esocial", CNPJ + ".ini");
            // The expected strings are built from this certificate's own subject and dates, so
            // they hold for any test certificate.
            X509Certificate2 ecnpj = new X509Certificate2(Pfx, "seltara");

            string retorno = Seletor.Responder("Return", CNPJ, () => dll.SelCertificado(ccaminho, CNPJ));
            Assert.Equal("Certificado : " + ecnpj.Subject + " Dt Validade: " + ecnpj.NotAfter.ToShortDateString(), retorno);
            Assert.Equal(ecnpj.Subject, File.ReadAllText(ini).Trim());

            // The ini is deleted first so the cancel case can show that Escape writes nothing.
            File.Delete(ini);
            Assert.Equal("Certificado não selecionado.", Seletor.Responder("Escape", null, () => dll.Certificado35(ccaminho, CNPJ)));
            Assert.False(File.Exists(ini));
            retorno = Seletor.Responder("Return", CNPJ, () => dll.Certificado35(ccaminho, CNPJ));
            // Certificado35 prints NotBefore after "Dt Validade", whereas SelCertificado printed
            // NotAfter.
            Assert.Equal("Certificado : " + ecnpj.Subject + " Dt Validade: " + ecnpj.NotBefore.ToShortDateString(), retorno);
            Assert.Equal(ecnpj.Subject, File.ReadAllText(ini).Trim());
        }
    }
}
