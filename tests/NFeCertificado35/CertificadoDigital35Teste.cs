/*
 * Drives SelecionarCertificado35 through Seletor.Responder while an expired e-CNPJ sits in the
 * CurrentUser My store next to the valid one. Return on the valid CNPJ gives true. Escape gives
 * false and no subject. Return on the expired one gives false but still fills the subject and
 * validity dates. The finally block removes the expired certificate even when an assertion fails.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using NFe.Certificado35;
using Xunit;

namespace Testes.NFeCertificado35
{
    [Collection("Seletor de certificado")]
    public class CertificadoDigital35Teste
    {
        [Theory]
        [InlineData("Return", "11222333000181", true)]
        [InlineData("Escape", null, false)]
        [InlineData("Return", "44555666000172", false)]
        public void SelecionarCertificado35(string tecla, string linha, bool esperado)
        {
            // O e-CNPJ vencido só fica no repositório durante o teste.
            X509Certificate2 vencido = new X509Certificate2(Seletor.Gerado("vencido.crt"));
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(vencido);
            try
            {
                CertificadoDigital35 certificado = new CertificadoDigital35();
                // Responder presses the key in the selection window and returns the method's
                // result.
                Assert.Equal(esperado, Seletor.Responder(tecla, linha, certificado.SelecionarCertificado35));
                if (linha == null)
                    Assert.Null(certificado.sSubject);
                else
                {
                    Assert.Contains(linha, certificado.sSubject);
                    Assert.Equal(certificado.oCertificado.NotBefore, certificado.dValidadeInicial);
                    Assert.Equal(certificado.oCertificado.NotAfter, certificado.dValidadeFinal);
                    // The dates come from the chosen certificate, so only the expired choice ends
                    // before now.
                    Assert.Equal(esperado, certificado.dValidadeFinal > DateTime.Now);
                }
            }
            finally
            {
                store.Remove(vencido);
                store.Close();
            }
        }
    }
}
