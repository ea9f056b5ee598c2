using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using RenroVio;

namespace Exemplos
{
    /// <summary>
    /// RenroVio: nfse &lt;curitiba|londrina|maringa&gt; &lt;gerar|consultar|cancelar&gt; &lt;arquivo.xml&gt; &lt;pasta&gt; [usuario senha]
    /// Faz o que o sistema hospedeiro faz: prepara a pasta de trabalho (retorno, temporario,
    /// Nfse-Configura.xml com o proxy, certificado.ini), põe nela o XML de entrada e chama o
    /// ISeltara da cidade em homologação (nambiente 2); mostra o -ret.xml.
    /// </summary>
    public static class ExemploNfse
    {
        public static int Executar(string[] a)
        {
            ISeltara cidade = a[0] == "curitiba" ? new Curitiba_NFSe() : a[0] == "londrina" ? (ISeltara)new Londrina_NFSe() : new Maringa_NFSe();
            string pasta = Path.GetFullPath(a[3]);
            Directory.CreateDirectory(Path.Combine(pasta, "retorno"));
            Directory.CreateDirectory(Path.Combine(pasta, "temporario"));
            if (!File.Exists(Path.Combine(pasta, "Nfse-Configura.xml")))
                File.WriteAllText(Path.Combine(pasta, "Nfse-Configura.xml"), "<Nfse_configuracoes><Proxy>true</Proxy><ProxyServidor>127.0.0.1</ProxyServidor>"
                    + "<ProxyPorta>" + (Environment.GetEnvironmentVariable("SERVICOS_GOVERNO_PORTA") ?? "8877") + "</ProxyPorta></Nfse_configuracoes>");
            if (!File.Exists(Path.Combine(pasta, "certificado.ini")))
            {
                // O certificado que o hospedeiro configurou: o primeiro válido, com chave, do repositório MY.
                var repositorio = new X509Store("MY", StoreLocation.CurrentUser);
                repositorio.Open(OpenFlags.ReadOnly);
                foreach (var certificado in repositorio.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false))
                    if (certificado.HasPrivateKey) { File.WriteAllText(Path.Combine(pasta, "certificado.ini"), certificado.Subject); break; }
                repositorio.Close();
            }
            string nome = Path.GetFileNameWithoutExtension(a[2]);
            string arquivo = pasta + "\\" + nome + ".xml";
            File.Copy(a[2], Path.Combine(pasta, nome + ".xml"), true);
            string usuario = a.Length > 5 ? a[4] : "", senha = a.Length > 5 ? a[5] : "";

            if (a[1] == "gerar") cidade.Gerar(2, a[0], usuario, senha, arquivo, pasta);
            else if (a[1] == "cancelar") cidade.Cancelar(2, a[0], usuario, senha, arquivo, pasta);
            else cidade.Consultar(2, a[0], usuario, senha, arquivo, pasta);

            string retorno = Path.Combine(pasta, "retorno", nome + "-ret.xml");
            Console.WriteLine(File.Exists(retorno) ? File.ReadAllText(retorno) : "sem " + retorno);
            return File.Exists(retorno) ? 0 : 1;
        }
    }
}
