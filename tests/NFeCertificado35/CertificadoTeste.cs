/*
 * Tests Certificado from Seltara_certificado. SelecionarCertificado records the chosen subject in
 * certificado.ini or, when given a CNPJ, in esocial/<cnpj>.ini. CarregaCertificado later reads
 * that subject back from the store, or loads a PFX with its password, filling oCertificado and
 * dValidadeFinal. Pasta gives each case a fresh folder that already contains esocial.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Testes.NFeCertificado35
{
    // Aqui dentro, e não no topo: Testes.Certificado (os testes do certificado) esconderia o nome.
    using Certificado = Seltara_certificado.Certificado;

    [Collection("Seletor de certificado")]
    public class CertificadoTeste
    {
        const string CNPJ = "11222333000181";

        static string Pasta()
        {
            // A random name under the temp folder keeps the ini files of each case apart.
            string ccaminho = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(ccaminho, "esocial"));
            return ccaminho;
        }

        [Fact]
        public void SelecionarGravaOIniQueCarregaCertificadoLe()
        {
            string ccaminho = Pasta();
            Certificado certificado = new Certificado();
            Assert.True(Seletor.Responder("Return", CNPJ, () => certificado.SelecionarCertificado(ccaminho)));
            // The trailing space in the CNPJ must not reach the file name, since
            // esocial/<cnpj>.ini is checked without it.
            Assert.True(Seletor.Responder("Return", CNPJ, () => certificado.SelecionarCertificado(ccaminho, CNPJ + " ")));
            string csubject = certificado.oCertificado.Subject;
            Assert.Contains(CNPJ, csubject);
            Assert.Equal(csubject, File.ReadAllText(Path.Combine(ccaminho, "certificado.ini")).Trim());
            Assert.Equal(csubject, File.ReadAllText(Path.Combine(ccaminho, "esocial", CNPJ + ".ini")).Trim());

            Certificado nfse = new Certificado(), esocial = new Certificado();
            X509Certificate2 lido = nfse.CarregaCertificado(ccaminho);
            Assert.Equal(csubject, lido.Subject);
            Assert.True(lido.HasPrivateKey);
            Assert.Equal(lido.NotAfter, nfse.dValidadeFinal);
            // With an empty PFX path and password, the subject comes from the per-CNPJ ini, and
            // the returned object is the same one stored in oCertificado.
            Assert.Same(esocial.CarregaCertificado(ccaminho, CNPJ, "", ""), esocial.oCertificado);
            Assert.Equal(csubject, esocial.oCertificado.Subject);

            // Esc: nada escolhido, nenhum .ini.
            string outra = Pasta();
            // Escape selects nothing, so no ini is written and loading from that folder returns
            // null.
            Assert.False(Seletor.Responder("Escape", null, () => new Certificado().SelecionarCertificado(outra, CNPJ)));
            Assert.False(File.Exists(Path.Combine(outra, "esocial", CNPJ + ".ini")));
            Assert.Null(new Certificado().CarregaCertificado(outra));
        }

        [Fact]
        public void CarregaCertificadoDoPfx()
        {
            Certificado certificado = new Certificado();
            X509Certificate2 lido = certificado.CarregaCertificado(Pasta(), CNPJ, Seletor.Gerado("ecnpj.pfx"), "seltara");
            Assert.True(lido.HasPrivateKey);
            Assert.Contains(CNPJ, certificado.oCertificado.Subject);
            Assert.Equal(lido.NotAfter, certificado.dValidadeFinal);
            // A wrong PFX password must throw a CryptographicException or a subclass of it.
            Assert.ThrowsAny<CryptographicException>(() => new Certificado().CarregaCertificado(Pasta(), CNPJ, Seletor.Gerado("ecnpj.pfx"), "errada"));
        }
    }
}
