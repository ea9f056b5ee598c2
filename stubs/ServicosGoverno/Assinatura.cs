// Substituto (stubs/): a conferência de assinatura XML-DSig que os serviços do governo fazem ao
// receber um documento assinado (NFS-e, eSocial, EFD-Reinf). Confere cada Signature do documento
// com o certificado que vem no seu KeyInfo.
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ServicosGoverno
{
    public static class Assinatura
    {
        /// <summary>
        /// Confere todas as assinaturas do documento. A referência "#x" é o elemento de Id/id x;
        /// a referência "" é o documento todo. Quando a assinatura está num elemento interno e não
        /// confere no documento todo, confere sobre o elemento que a contém (um evento assinado
        /// sozinho e depois posto num lote).
        /// Devolve false e diz em erro o que está errado.
        /// </summary>
        public static bool Valida(XmlDocument documento, out string erro)
        {
            var assinaturas = documento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (assinaturas.Count == 0) { erro = "Documento sem assinatura digital"; return false; }
            foreach (XmlElement assinatura in assinaturas)
            {
                if (!ValidaUma(documento, assinatura, out erro)) return false;
            }
            erro = "";
            return true;
        }

        static bool ValidaUma(XmlDocument documento, XmlElement assinatura, out string erro)
        {
            var conferidor = new SignedXml(documento);
            try { conferidor.LoadXml(assinatura); }
            catch (Exception e) { erro = "Assinatura malformada: " + e.Message; return false; }

            X509Certificate2 certificado = null;
            foreach (KeyInfoClause clausula in conferidor.KeyInfo)
            {
                var dados = clausula as KeyInfoX509Data;
                if (dados != null && dados.Certificates != null && dados.Certificates.Count > 0)
                    certificado = (X509Certificate2)dados.Certificates[0];
            }
            if (certificado == null) { erro = "Assinatura sem o certificado no KeyInfo"; return false; }

            if (Confere(conferidor, certificado)) { erro = ""; return true; }

            // Assinatura interna (um evento assinado sozinho e depois posto num lote, onde o seu Id
            // pode repetir-se): confere sobre o elemento que a contém, como era ao ser assinado.
            var pai = assinatura.ParentNode as XmlElement;
            if (pai != null && pai != documento.DocumentElement)
            {
                var parte = new XmlDocument { PreserveWhitespace = true };
                parte.LoadXml(pai.OuterXml);
                var outro = new SignedXml(parte);
                var espacos = new XmlNamespaceManager(parte.NameTable);
                espacos.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
                outro.LoadXml((XmlElement)parte.DocumentElement.SelectSingleNode("ds:Signature", espacos));
                if (Confere(outro, certificado)) { erro = ""; return true; }
            }
            foreach (Reference referencia in conferidor.SignedInfo.References)
            {
                string uri = referencia.Uri ?? "";
                if (uri.StartsWith("#") && documento.SelectSingleNode("//*[@Id='" + uri.Substring(1) + "' or @id='" + uri.Substring(1) + "']") == null)
                {
                    erro = "Referência da assinatura não encontrada: " + uri;
                    return false;
                }
            }
            erro = "Assinatura digital inválida (o documento foi alterado depois de assinado ou a assinatura não confere com o certificado "
                + certificado.Subject + ")";
            return false;
        }

        static bool Confere(SignedXml conferidor, X509Certificate2 certificado)
        {
            try { return conferidor.CheckSignature(certificado, true); }
            catch (Exception) { return false; }
        }
    }
}
