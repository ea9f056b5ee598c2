// Substituto (stubs/): um servidor pequeno no lugar dos serviços do governo que não se têm aqui
// (eSocial, EFD-Reinf, NFS-e de Curitiba, Londrina e Maringá, PGDAS-D, e-CAC). Escuta em
// 127.0.0.1 como proxy HTTP: responde ao CONNECT com TLS, usando stubs/gerados/servidor.pfx
// (da AC de teste de stubs/certificados.sh), e atende também HTTP simples pelo mesmo proxy.
// Cada serviço é uma classe que implementa IServico; o servidor acha todas por reflexão.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;

namespace ServicosGoverno
{
    /// <summary>Um serviço do governo: diz se atende a requisição e a responde, guardando o seu estado.</summary>
    public interface IServico
    {
        bool Atende(Requisicao requisicao);
        void Responder(Requisicao requisicao, Resposta resposta);
    }

    public class Requisicao
    {
        public string Metodo, Host, Caminho, Consulta = "";
        public Dictionary<string, string> Cabecalhos = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Corpo = new byte[0];
        public bool Tls;
        /// <summary>O certificado que o cliente apresentou no TLS, ou null.</summary>
        public X509Certificate2 CertificadoCliente;

        public string Texto { get { return Encoding.UTF8.GetString(Corpo); } }
        public string Cabecalho(string nome) { string v; return Cabecalhos.TryGetValue(nome, out v) ? v : null; }
        public NameValueCollection Parametros { get { return HttpUtility.ParseQueryString(Consulta); } }
        public NameValueCollection Formulario { get { return HttpUtility.ParseQueryString(Texto); } }
        public string Cookie(string nome)
        {
            foreach (var par in (Cabecalho("Cookie") ?? "").Split(';'))
            {
                int i = par.IndexOf('=');
                if (i > 0 && par.Substring(0, i).Trim() == nome) return par.Substring(i + 1).Trim();
            }
            return null;
        }
    }

    public class Resposta
    {
        public int Status = 200;
        public string Tipo = "text/xml; charset=utf-8";
        public Dictionary<string, string> Cabecalhos = new Dictionary<string, string>();
        public List<string> Cookies = new List<string>();
        public byte[] Corpo = new byte[0];
        public void Texto(string texto, string tipo = null)
        {
            Corpo = Encoding.UTF8.GetBytes(texto);
            if (tipo != null) Tipo = tipo;
        }
    }

    public static class Servidor
    {
        static X509Certificate2 certificado;
        static List<IServico> servicos;

        public static int Main(string[] args)
        {
            int porta = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SERVICOS_GOVERNO_PORTA") ?? "8877");
            string pasta = Path.GetDirectoryName(typeof(Servidor).Assembly.Location);
            string pfx = args.Length > 1 ? args[1] : Path.Combine(pasta, "..", "..", "..", "gerados", "servidor.pfx");
            certificado = new X509Certificate2(pfx, "seltara", X509KeyStorageFlags.Exportable);
            servicos = typeof(Servidor).Assembly.GetTypes()
                .Where(t => typeof(IServico).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract)
                .Select(t => (IServico)Activator.CreateInstance(t)).ToList();

            var ouvinte = new TcpListener(IPAddress.Loopback, porta);
            ouvinte.Start();
            Console.WriteLine("ServicosGoverno em 127.0.0.1:{0} ({1} serviços)", porta, servicos.Count);
            while (true)
            {
                var cliente = ouvinte.AcceptTcpClient();
                new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
            }
        }

        static void Atender(TcpClient cliente)
        {
            try
            {
                using (cliente)
                {
                    Stream fluxo = cliente.GetStream();
                    bool tls = false;
                    string hostTls = null;
                    X509Certificate2 certCliente = null;
                    while (true)
                    {
                        var req = LerRequisicao(fluxo);
                        if (req == null) return;
                        if (req.Metodo == "CONNECT")
                        {
                            hostTls = req.Caminho.Split(':')[0];
                            Escrever(fluxo, "HTTP/1.1 200 Connection established\r\n\r\n");
                            var ssl = new SslStream(fluxo, false, (s, c, ch, e) => true);
                            ssl.AuthenticateAsServer(certificado, true, SslProtocols.Tls12, false);
                            if (ssl.RemoteCertificate != null) certCliente = new X509Certificate2(ssl.RemoteCertificate);
                            fluxo = ssl;
                            tls = true;
                            continue;
                        }
                        req.Tls = tls;
                        req.CertificadoCliente = certCliente;
                        if (hostTls != null) req.Host = hostTls;
                        var resp = new Resposta();
                        var servico = servicos.FirstOrDefault(s => s.Atende(req));
                        if (servico == null) { resp.Status = 404; resp.Texto("sem servico para " + req.Host + req.Caminho, "text/plain"); }
                        else
                        {
                            // Unlike the real services, each service here answers one request at a
                            // time. Requests on other connections to the same service wait on this
                            // lock.
                            try { lock (servico) servico.Responder(req, resp); }
                            catch (Exception e) { resp.Status = 500; resp.Texto(e.ToString(), "text/plain"); }
                        }
                        Console.WriteLine("{0} {1}{2} -> {3}", req.Metodo, req.Host, req.Caminho, resp.Status);
                        EscreverResposta(fluxo, resp);
                        if ("close".Equals(req.Cabecalho("Connection"), StringComparison.OrdinalIgnoreCase)) return;
                    }
                }
            }
            catch (Exception e) { Console.WriteLine("conexão: " + e.Message); }
        }

        static string LerLinha(Stream fluxo)
        {
            var linha = new List<byte>();
            int b;
            while ((b = fluxo.ReadByte()) >= 0)
            {
                if (b == '\n') break;
                if (b != '\r') linha.Add((byte)b);
            }
            if (b < 0 && linha.Count == 0) return null;
            return Encoding.UTF8.GetString(linha.ToArray());
        }

        static byte[] LerBytes(Stream fluxo, int total)
        {
            var dados = new byte[total];
            int lidos = 0, n;
            while (lidos < total && (n = fluxo.Read(dados, lidos, total - lidos)) > 0) lidos += n;
            return dados;
        }

        static Requisicao LerRequisicao(Stream fluxo)
        {
            string primeira = LerLinha(fluxo);
            while (primeira == "") primeira = LerLinha(fluxo);
            if (primeira == null) return null;
            var partes = primeira.Split(' ');
            var req = new Requisicao { Metodo = partes[0], Caminho = partes[1] };
            string linha;
            while (!string.IsNullOrEmpty(linha = LerLinha(fluxo)))
            {
                int i = linha.IndexOf(':');
                if (i > 0) req.Cabecalhos[linha.Substring(0, i).Trim()] = linha.Substring(i + 1).Trim();
            }
            if (req.Metodo == "CONNECT") return req;
            req.Host = (req.Cabecalho("Host") ?? "").Split(':')[0];
            if (req.Caminho.StartsWith("http://") || req.Caminho.StartsWith("https://"))
            {
                var uri = new Uri(req.Caminho);
                req.Host = uri.Host;
                req.Caminho = uri.PathAndQuery;
            }
            int q = req.Caminho.IndexOf('?');
            if (q >= 0) { req.Consulta = req.Caminho.Substring(q + 1); req.Caminho = req.Caminho.Substring(0, q); }

            if ("100-continue".Equals(req.Cabecalho("Expect"), StringComparison.OrdinalIgnoreCase))
                Escrever(fluxo, "HTTP/1.1 100 Continue\r\n\r\n");
            if ("chunked".Equals(req.Cabecalho("Transfer-Encoding"), StringComparison.OrdinalIgnoreCase))
            {
                var corpo = new MemoryStream();
                int tamanho;
                while ((tamanho = Convert.ToInt32(LerLinha(fluxo).Split(';')[0].Trim(), 16)) > 0)
                {
                    var pedaco = LerBytes(fluxo, tamanho);
                    corpo.Write(pedaco, 0, pedaco.Length);
                    LerLinha(fluxo);
                }
                while (!string.IsNullOrEmpty(LerLinha(fluxo))) { }
                req.Corpo = corpo.ToArray();
            }
            else if (req.Cabecalho("Content-Length") != null)
                req.Corpo = LerBytes(fluxo, int.Parse(req.Cabecalho("Content-Length")));
            return req;
        }

        static void Escrever(Stream fluxo, string texto)
        {
            var dados = Encoding.ASCII.GetBytes(texto);
            fluxo.Write(dados, 0, dados.Length);
            fluxo.Flush();
        }

        static void EscreverResposta(Stream fluxo, Resposta resp)
        {
            var cab = new StringBuilder();
            // The reason phrases are not the standard ones. Any status below 400 other than 200
            // reads Found, and any status from 400 up reads Erro, so clients must go by the
            // numeric code.
            cab.AppendFormat("HTTP/1.1 {0} {1}\r\n", resp.Status, resp.Status == 200 ? "OK" : resp.Status < 400 ? "Found" : "Erro");
            cab.AppendFormat("Content-Type: {0}\r\nContent-Length: {1}\r\n", resp.Tipo, resp.Corpo.Length);
            foreach (var c in resp.Cabecalhos) cab.AppendFormat("{0}: {1}\r\n", c.Key, c.Value);
            foreach (var c in resp.Cookies) cab.AppendFormat("Set-Cookie: {0}\r\n", c);
            cab.Append("\r\n");
            var dados = Encoding.UTF8.GetBytes(cab.ToString());
            fluxo.Write(dados, 0, dados.Length);
            fluxo.Write(resp.Corpo, 0, resp.Corpo.Length);
            fluxo.Flush();
        }
    }
}
