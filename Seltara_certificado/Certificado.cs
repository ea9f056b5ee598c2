using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Seltara_certificado
{
    /// <summary>
    /// O certificado digital da empresa, escolhido na janela sobre o repositório MY do usuário
    /// (o assunto fica gravado num .ini e o certificado é recarregado por ele) ou lido de um PFX.
    /// </summary>
    public class Certificado
    {
        public X509Certificate2 oCertificado { get; private set; }

        public DateTime dValidadeFinal { get; private set; }

        /// <summary>Escolha das NFS-e: o assunto vai para ccaminho\certificado.ini.</summary>
        public bool SelecionarCertificado(string ccaminho)
        {
            return Selecionar(ccaminho + @"\certificado.ini");
        }

        /// <summary>Escolha por CNPJ (eSocial, EFD-Reinf): o assunto vai para ccaminho\esocial\&lt;cnpj&gt;.ini.</summary>
        public bool SelecionarCertificado(string ccaminho, string ccnpj)
        {
            return Selecionar(ccaminho + @"\esocial\" + ccnpj.Trim() + ".ini");
        }

        /// <summary>O certificado do repositório cujo assunto está em ccaminho\certificado.ini; null se não há.</summary>
        public X509Certificate2 CarregaCertificado(string ccaminho)
        {
            return CarregaDoRepositorio(ccaminho + @"\certificado.ini");
        }

        /// <summary>
        /// O PFX em ccamcert aberto com csenhacert quando se dá um arquivo (senha errada lança
        /// CryptographicException); senão o do repositório cujo assunto está em esocial\&lt;cnpj&gt;.ini.
        /// </summary>
        public X509Certificate2 CarregaCertificado(string ccaminho, string ccnpj, string ccamcert, string csenhacert)
        {
            if (!string.IsNullOrEmpty(ccamcert))
                return Definir(new X509Certificate2(ccamcert, csenhacert));
            return CarregaDoRepositorio(ccaminho + @"\esocial\" + ccnpj.Trim() + ".ini");
        }

        private bool Selecionar(string carqini)
        {
            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection escolhidos = X509Certificate2UI.SelectFromCollection(store.Certificates, "Certificado(s) Digital(is) disponível(is)", "Selecione o certificado digital para uso no aplicativo", X509SelectionFlag.SingleSelection);
            store.Close();
            if (escolhidos.Count == 0)
                return false;
            Definir(escolhidos[0]);
            // A mesma linha que Dll_esocial.Certificado35 grava.
            using (StreamWriter sw = new StreamWriter(carqini, false, Encoding.Default))
            {
                sw.WriteLine(oCertificado.Subject);
            }
            return true;
        }

        private X509Certificate2 CarregaDoRepositorio(string carqini)
        {
            if (!File.Exists(carqini))
                return null;
            string csubject = File.ReadAllText(carqini, Encoding.Default).Trim();
            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection achados = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, csubject, false);
            store.Close();
            return achados.Count == 0 ? null : Definir(achados[0]);
        }

        private X509Certificate2 Definir(X509Certificate2 certificado)
        {
            oCertificado = certificado;
            dValidadeFinal = certificado.NotAfter;
            return certificado;
        }
    }

    /// <summary>Criada por todos os chamadores e nunca usada.</summary>
    public class Certificado2
    {
    }
}
