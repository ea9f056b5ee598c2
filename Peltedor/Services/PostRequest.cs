using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace Peltedor.Services
{
    /// <summary>
    /// Chamadas REST da EFD-Reinf assíncrona (envio e consulta de lotes), com o certificado do cliente no TLS.
    /// Sem Proxy definido vale o proxy padrão (no Mono, a variável http_proxy).
    /// </summary>
    public class PostRequest : IRequest
    {
        public IWebProxy Proxy { get; set; }

        /// <summary>Envia o XML e devolve o texto da resposta.</summary>
        public string Post(string url, XmlDocument documento, X509Certificate2 certificado)
        {
            HttpWebRequest requisicao = Criar(url, certificado);
            requisicao.Method = "POST";
            requisicao.ContentType = "application/xml; charset=utf-8";
            byte[] corpo = Encoding.UTF8.GetBytes(documento.OuterXml);
            requisicao.ContentLength = corpo.Length;
            using (Stream fluxo = requisicao.GetRequestStream())
                fluxo.Write(corpo, 0, corpo.Length);
            return Resposta(requisicao);
        }

        /// <summary>Consulta a url e devolve o texto da resposta.</summary>
        public string Get(string url, X509Certificate2 certificado)
        {
            HttpWebRequest requisicao = Criar(url, certificado);
            requisicao.Method = "GET";
            return Resposta(requisicao);
        }

        private HttpWebRequest Criar(string url, X509Certificate2 certificado)
        {
            HttpWebRequest requisicao = (HttpWebRequest)WebRequest.Create(url);
            if (Proxy != null) requisicao.Proxy = Proxy;
            requisicao.ClientCertificates.Add(certificado);
            return requisicao;
        }

        // A resposta de erro do serviço (4xx/5xx) também traz o XML de retorno.
        private static string Resposta(HttpWebRequest requisicao)
        {
            WebResponse resposta;
            try { resposta = requisicao.GetResponse(); }
            catch (WebException e) when (e.Response != null) { resposta = e.Response; }
            using (resposta)
            using (StreamReader leitor = new StreamReader(resposta.GetResponseStream(), Encoding.UTF8))
                return leitor.ReadToEnd();
        }

        /// <summary>Liga useUnsafeHeaderParsing na configuração interna de System.Net, quando ela existe.</summary>
        public void SetAllowUnsafeHeaderParsing20()
        {
            Type tipo = typeof(WebRequest).Assembly.GetType("System.Net.Configuration.SettingsSectionInternal");
            object secao = tipo?.GetProperty("Section", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null, null);
            FieldInfo campo = tipo?.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
            if (secao != null && campo != null) campo.SetValue(secao, true);
        }

        public void Dispose()
        {
            Proxy = null;
        }
    }
}
