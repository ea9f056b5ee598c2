/*
 * Signs three sample documents (NFSE, ESOCIAL, REINF) with AssinaturaDigital and the test e-CNPJ,
 * then verifies the output with SignedXml. Assinar returns a status code and leaves the signed
 * text in XMLStringAssinado. The second test checks the codes for a missing tag or a missing
 * private key.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Seltara_certificado;
using Xunit;

namespace Testes.NFeCertificado35
{
    public class AssinaturaDigitalTeste
    {
        const string NFSE = "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><LoteRps Id=\"L1\"><NumeroLote>1</NumeroLote></LoteRps></EnviarLoteRpsEnvio>";
        const string ESOCIAL = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><eSocial xmlns=\"http://www.esocial.gov.br/schema/evt/evtInfoEmpregador/v02_05_00\"><evtInfoEmpregador Id=\"ID1\"><tpAmb>2</tpAmb></evtInfoEmpregador></eSocial>";
        const string REINF = "<Reinf xmlns=\"http://www.reinf.esocial.gov.br/schemas/evtInfoContribuinte/v1_05_01\"><evtInfoContri id=\"ID2\"><tpAmb>2</tpAmb></evtInfoContri></Reinf>";

        static X509Certificate2 Ecnpj()
        {
            // Loads the test PFX from stubs/gerados with its password, so the certificate carries
            // a private key.
            return new X509Certificate2(Seletor.Gerado("ecnpj.pfx"), "seltara");
        }

        /// <summary>
        /// When lReinf is null the overload without the flag is used. The cases expect RSA-SHA1
        /// with "#L1" for NFSE, RSA-SHA256 with an empty URI for eSocial (false), and "#ID2" for
        /// Reinf (true).
        /// </summary>
        [Theory]
        [InlineData(NFSE, "EnviarLoteRpsEnvio", "LoteRps", null, "#L1", SignedXml.XmlDsigRSASHA1Url, SignedXml.XmlDsigSHA1Url)]
        [InlineData(ESOCIAL, "eSocial", "evtInfoEmpregador", false, "", SignedXml.XmlDsigRSASHA256Url, SignedXml.XmlDsigSHA256Url)]
        [InlineData(REINF, "Reinf", "evtInfoContri", true, "#ID2", SignedXml.XmlDsigRSASHA256Url, SignedXml.XmlDsigSHA256Url)]
        public void Assinar(string xml, string tagAssinatura, string tagAtributoId, bool? lReinf, string uri, string metodo, string resumo)
        {
            X509Certificate2 certificado = Ecnpj();
            AssinaturaDigital assinatura = new AssinaturaDigital();
            int codigo = lReinf == null ? assinatura.Assinar(xml, tagAssinatura, tagAtributoId, certificado)
                : assinatura.Assinar(xml, tagAssinatura, tagAtributoId, certificado, lReinf.Value);
            Assert.Equal(0, codigo);

            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(assinatura.XMLStringAssinado);
            // Takes the first Signature element in the XML-DSig namespace; it must be a child of
            // tagAssinatura.
            XmlElement elemento = (XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
            Assert.Equal(tagAssinatura, elemento.ParentNode.LocalName);
            SignedXml conferidor = new SignedXml(doc);
            conferidor.LoadXml(elemento);
            // The true argument checks only the signature and skips certificate chain validation.
            Assert.True(conferidor.CheckSignature(certificado, true));
            Reference referencia = (Reference)conferidor.SignedInfo.References[0];
            Assert.Equal(new[] { uri, metodo, resumo }, new[] { referencia.Uri, conferidor.SignedInfo.SignatureMethod, referencia.DigestMethod });
            // KeyInfo must hold exactly one X509Data, and its first certificate must be the
            // signer's.
            Assert.Equal(certificado.Thumbprint, ((X509Certificate2)conferidor.KeyInfo.OfType<KeyInfoX509Data>().Single().Certificates[0]).Thumbprint);
            // O eSocial tira do documento assinado exatamente esta declaração.
            Assert.Equal(xml.StartsWith("<?xml"), assinatura.XMLStringAssinado.StartsWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?>"));
        }

        /// <summary>
        /// Code 1 means the signature tag is absent, 2 means the Id tag is absent, and 3 means the
        /// certificate has no private key.
        /// </summary>
        [Theory]
        [InlineData("Pedido", "LoteRps", true, 1)]
        [InlineData("EnviarLoteRpsEnvio", "InfPedidoCancelamento", true, 2)]
        [InlineData("EnviarLoteRpsEnvio", "LoteRps", false, 3)]
        public void AssinarSemTagOuSemChave(string tagAssinatura, string tagAtributoId, bool comChave, int codigo)
        {
            // The .crt file carries only the public certificate, which is what produces code 3.
            X509Certificate2 certificado = comChave ? Ecnpj() : new X509Certificate2(Seletor.Gerado("ecnpj.crt"));
            AssinaturaDigital assinatura = new AssinaturaDigital();
            Assert.Equal(codigo, assinatura.Assinar(NFSE, tagAssinatura, tagAtributoId, certificado));
            // Both overloads must return the same code and leave XMLStringAssinado empty.
            Assert.Equal(codigo, assinatura.Assinar(NFSE, tagAssinatura, tagAtributoId, certificado, true));
            Assert.Equal("", assinatura.XMLStringAssinado);
        }
    }
}
