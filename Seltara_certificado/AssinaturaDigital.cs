using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Seltara_certificado
{
    /// <summary>
    /// Assinatura XML-DSig envelopada, com o certificado no KeyInfo, posta no fim do primeiro
    /// elemento tagAssinatura. Assinar devolve 0 e o documento assinado em XMLStringAssinado;
    /// 1 sem o elemento tagAssinatura, 2 sem o elemento tagAtributoId, 3 sem chave privada,
    /// 4 erro ao ler o XML ou ao assinar.
    /// </summary>
    public class AssinaturaDigital
    {
        public string XMLStringAssinado { get; private set; }

        /// <summary>NFS-e (ABRASF): referência "#" + Id do elemento tagAtributoId, RSA-SHA1 e SHA-1.</summary>
        public int Assinar(string xmlString, string tagAssinatura, string tagAtributoId, X509Certificate2 certificado)
        {
            return Assinar(xmlString, tagAssinatura, tagAtributoId, certificado, true, SignedXml.XmlDsigRSASHA1Url, SignedXml.XmlDsigSHA1Url);
        }

        /// <summary>
        /// eSocial (lReinf false): referência "" (o documento todo); EFD-Reinf (lReinf true):
        /// "#" + id do elemento tagAtributoId. Ambos RSA-SHA256 e SHA-256.
        /// </summary>
        public int Assinar(string xmlString, string tagAssinatura, string tagAtributoId, X509Certificate2 certificado, bool lReinf)
        {
            return Assinar(xmlString, tagAssinatura, tagAtributoId, certificado, lReinf, SignedXml.XmlDsigRSASHA256Url, SignedXml.XmlDsigSHA256Url);
        }

        private int Assinar(string xmlString, string tagAssinatura, string tagAtributoId, X509Certificate2 certificado, bool lReferenciaId, string cmetodo, string cresumo)
        {
            XMLStringAssinado = "";
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlString);
                XmlElement elementoAssinatura = (XmlElement)doc.GetElementsByTagName(tagAssinatura)[0];
                XmlElement elementoId = (XmlElement)doc.GetElementsByTagName(tagAtributoId)[0];
                if (elementoAssinatura == null)
                    return 1;
                if (elementoId == null)
                    return 2;
                if (certificado == null || !certificado.HasPrivateKey)
                    return 3;

                Reference referencia = new Reference("");
                if (lReferenciaId)
                    referencia.Uri = "#" + (elementoId.HasAttribute("Id") ? elementoId.GetAttribute("Id") : elementoId.GetAttribute("id"));
                referencia.DigestMethod = cresumo;
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());

                SignedXml assinatura = new SignedXml(doc);
                assinatura.SigningKey = certificado.PrivateKey;
                assinatura.SignedInfo.SignatureMethod = cmetodo;
                assinatura.AddReference(referencia);
                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificado));
                assinatura.KeyInfo = keyInfo;
                assinatura.ComputeSignature();

                elementoAssinatura.AppendChild(doc.ImportNode(assinatura.GetXml(), true));
                XMLStringAssinado = doc.OuterXml;
                return 0;
            }
            catch (Exception)
            {
                return 4;
            }
        }
    }
}
