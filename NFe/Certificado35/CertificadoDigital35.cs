/*
 * Lets the user pick a certificate from the current user's personal store through a Windows
 * dialog. It stores the chosen certificate, subject and validity window in the properties and
 * returns whether the certificate has not yet expired.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace NFe.Certificado35
{
    public class CertificadoDigital35
    {
        public X509Certificate2 oCertificado { get; private set; }

        public bool lLocalizouCertificado { get; private set; }

        public DateTime dValidadeInicial { get; private set; }

        public DateTime dValidadeFinal { get; private set; }

        public string sSubject { get; private set; }

        public bool SelecionarCertificado35() {
            bool bRetorno = false;
            X509Certificate2 objetoX509Certificado2 = new X509Certificate2();
            X509Store storegetlocalCertificado = new X509Store("MY", StoreLocation.CurrentUser);
            // OpenExistingOnly makes Open throw instead of creating the store when it does not
            // exist.
            storegetlocalCertificado.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection x509Certificate2Collection = storegetlocalCertificado.Certificates;
            X509Certificate2Collection collection1 = x509Certificate2Collection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
            X509Certificate2Collection collection2 = x509Certificate2Collection.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
            // The dialog lists only certificates whose key usage includes digital signature;
            // cancelling it gives an empty collection and a false result.
            X509Certificate2Collection collection3 = X509Certificate2UI.SelectFromCollection(collection2, "Certificado(s) Digital(is) disponível(is)", "Selecione o certificado digital para uso no aplicativo", X509SelectionFlag.SingleSelection);
            if (collection3.Count == 0) {
                bRetorno = false;
            } else {
                objetoX509Certificado2 = collection3[0];
                oCertificado = objetoX509Certificado2;
                bRetorno = true;
                sSubject = oCertificado.Subject;
                dValidadeInicial = oCertificado.NotBefore;
                dValidadeFinal = oCertificado.NotAfter;

                // Compare is positive once now is past NotAfter, for example a NotAfter of
                // yesterday; the properties still hold the expired certificate, but the method
                // returns false.
                if (DateTime.Compare(DateTime.Now, dValidadeFinal) > 0) {
                    var sRetorno = "Certificado digital Vencido em " + dValidadeFinal;
                    bRetorno = false;
                }
            }
            return bRetorno;
        }
    }
}
