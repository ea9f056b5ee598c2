/*
 * Tests the PGDAS18 integrator in two ways. ProgramaTeste starts IntegradorPGDAS18.exe under mono
 * in a fresh working folder, with http_proxy pointing at the ServicosGoverno port, then reads the
 * pgdas18_retorno.xml it writes there. PGDAS18Teste drives PGDAS18 and Form_WebBrowser inside this
 * process after pointing WebRequest.DefaultWebProxy at the same port. Each PGDAS18 must go through
 * ImportarXml and Calcular before the window, SubmitForm or Download uses it. The two classes
 * share Porta and Entrada.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using CefSharp.WinForms;
using IntegradorPGDAS18.Controller;
using IntegradorPGDAS18.View;
using Xunit;

namespace Testes.IntegradorPGDAS18
{
    /// <summary>Contra o PGDAS-D do ServicosGoverno (porta SERVICOS_GOVERNO_PORTA, 8877 por padrão), a que o programa chega por http_proxy.</summary>
    public class ProgramaTeste
    {
        /// <summary>
        /// The environment variable overrides the port, and 8877 is used when it is unset; both
        /// test classes read this value.
        /// </summary>
        public static readonly string Porta = Environment.GetEnvironmentVariable("SERVICOS_GOVERNO_PORTA") ?? "8877";
        /// <summary>
        /// Goes up three folders from the test binaries to reach the sample input, which both
        /// classes load.
        /// </summary>
        public static readonly string Entrada = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "IntegradorPGDAS18", "exemplo", "entrada.xml"));

        static Process Iniciar(string pasta, string porta, params string[] argumentos)
        {
            // The arguments are joined without quotes, so callers quote paths themselves. Standard
            // error is redirected so failures can report it.
            var inicio = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IntegradorPGDAS18.exe") + "\" " + string.Join(" ", argumentos))
            { WorkingDirectory = pasta, UseShellExecute = false, RedirectStandardError = true };
            // The program reaches the service only through this proxy; passing port "1" is how the
            // offline test makes every request fail.
            inicio.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + porta;
            // Makes Mono match paths without regard to letter case or separator style.
            inicio.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(inicio);
        }

        static XElement Retorno(string pasta, Process processo)
        {
            string arquivo = Path.Combine(pasta, "pgdas18_retorno.xml");
            // Polls up to 300 times, 200 ms apart, which gives about 60 s; the Sleep runs after
            // each failed attempt.
            for (int i = 0; i < 300; i++, Thread.Sleep(200))
            {
                // The filter swallows the load error while the process still runs or the file
                // exists, since it may be half written. If the process has exited and there is no
                // file, the error is raised at once instead of waiting.
                try { return XElement.Load(arquivo); }
                catch (Exception) when (!processo.HasExited || File.Exists(arquivo)) { }
            }
            // After the loop, the program's standard error becomes the timeout message.
            throw new TimeoutException(processo.StandardError.ReadToEnd());
        }

        static string NovaPasta()
        {
            // A unique folder per run keeps each test's pgdas18_retorno.xml apart from the others.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pgdas18-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        [Fact]
        public void CalculaGravaRetornoEAbreJanela()
        {
            string pasta = NovaPasta();
            // Entrada is quoted here because Iniciar does not quote its arguments.
            using (var processo = Iniciar(pasta, Porta, "\"" + Entrada + "\""))
            {
                try
                {
                    XElement retorno = Retorno(pasta, processo);
                    Assert.Equal("N", (string)retorno.Element("Erro"));
                    Assert.Equal("Valor do DAS: R$ 2.371,92, vencimento 20/02/2018", (string)retorno.Element("Mensagem"));
                    Assert.Equal("012018", (string)retorno.Element("PeriodoApuracao"));
                    // Each Receita is rendered as "Anexo Aliquota ValorDevido" in document order.
                    // 1477.20 + 894.72 = 2371.92, which matches ValorTotal below.
                    Assert.Equal(new[] { "I 4.9240 1477.20", "III 7.4560 894.72" },
                        retorno.Elements("Receita").Select(r => r.Attribute("Anexo").Value + " " + r.Attribute("Aliquota").Value + " " + r.Attribute("ValorDevido").Value));
                    Assert.Equal(2371.92m, (decimal)retorno.Element("ValorTotal"));
                    // If the process is still alive after 3 s, the browser window stayed open; the
                    // finally block kills it.
                    Assert.False(processo.WaitForExit(3000), "a janela do navegador deveria ficar aberta");
                }
                finally { if (!processo.HasExited) processo.Kill(); }
            }
        }

        [Fact]
        public void SemServicoGravaIndisponivelENaoAbreJanela()
        {
            string pasta = NovaPasta();
            // Nothing listens on port 1, so the program must give up on its own within 60 s,
            // record Erro "S" and omit ValorTotal.
            using (var processo = Iniciar(pasta, "1", "\"" + Entrada + "\""))
            {
                Assert.True(processo.WaitForExit(60000));
                XElement retorno = XElement.Load(Path.Combine(pasta, "pgdas18_retorno.xml"));
                Assert.Equal("S", (string)retorno.Element("Erro"));
                Assert.StartsWith("Serviço indisponível", (string)retorno.Element("Mensagem"));
                Assert.Null(retorno.Element("ValorTotal"));
            }
        }

        [Fact]
        public void SemArgumentoAbreTesteDeConexao()
        {
            // With no input file the program must stay up for 5 s; if it exited, its standard
            // error becomes the failure message.
            using (var processo = Iniciar(NovaPasta(), Porta))
            {
                try { Assert.False(processo.WaitForExit(5000), processo.HasExited ? processo.StandardError.ReadToEnd() : ""); }
                finally { if (!processo.HasExited) processo.Kill(); }
            }
        }
    }

    /// <summary>
    /// Parallel runs are disabled because DefaultWebProxy is static and shared by every test in the
    /// process.
    /// </summary>
    [CollectionDefinition("PGDAS18 no processo", DisableParallelization = true)]
    public class NoProcesso { }

    /// <summary>PGDAS18 e Form_WebBrowser neste processo, com o proxy padrão apontado para o ServicosGoverno (sozinhos, sem outros testes ao lado).</summary>
    [Collection("PGDAS18 no processo")]
    public class PGDAS18Teste : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the proxy that was in
        /// place before the swap; Dispose puts it back after each test.
        /// </summary>
        readonly IWebProxy proxyAnterior = WebRequest.DefaultWebProxy;

        /// <summary>
        /// int.Parse throws if SERVICOS_GOVERNO_PORTA is not a number.
        /// </summary>
        public PGDAS18Teste() { WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", int.Parse(ProgramaTeste.Porta)); }

        public void Dispose() { WebRequest.DefaultWebProxy = proxyAnterior; }

        /// <summary>
        /// Loads the sample input and, when elemento is given, replaces that element's text; the
        /// element must exist. The result is saved to a temporary file for ImportarXml, and the
        /// file is deleted after Calcular.
        /// </summary>
        static PGDAS18 Calculado(string elemento = null, string valor = null)
        {
            XElement entrada = XElement.Load(ProgramaTeste.Entrada);
            if (elemento != null) entrada.Element(elemento).Value = valor;
            string arquivo = Path.GetTempFileName();
            entrada.Save(arquivo);
            var pgdas18 = new PGDAS18();
            pgdas18.ImportarXml(arquivo);
            pgdas18.Calcular();
            File.Delete(arquivo);
            return pgdas18;
        }

        /// <summary>
        /// Shows the window and pumps the message queue once. The tests search the single WebView's
        /// Text for the "script:" and "cookies:" markers.
        /// </summary>
        static string Navegar(PGDAS18 pgdas18)
        {
            using (var janela = new Form_WebBrowser(pgdas18))
            {
                janela.Show();
                Application.DoEvents();
                return janela.Controls.OfType<WebView>().Single().Text;
            }
        }

        [Theory]
        [InlineData("CodigoAcesso", "000000000000", "Dados de acesso inválidos")]
        [InlineData("PeriodoApuracao", "132018", "Período de apuração inválido")]
        public void RecusaDoSiteViraErroEAJanelaNaoPreenche(string elemento, string valor, string mensagem)
        {
            PGDAS18 pgdas18 = Calculado(elemento, valor);
            Assert.Equal("S", pgdas18.Erro);
            Assert.StartsWith(mensagem, pgdas18.Mensagem);
            // A refused calculation must leave the window without a fill script.
            Assert.DoesNotContain("script:", Navegar(pgdas18));
        }

        [Fact]
        public void JanelaContinuaASessaoEPreencheOPeriodo()
        {
            PGDAS18 pgdas18 = Calculado();
            // The window must forward both the session cookie from the calculation and this added
            // Secure cookie.
            pgdas18.CookieContainer.Add(new Cookie("sessaoSegura", "1", "/", "www8.receita.fazenda.gov.br") { Secure = true }); // como o site costuma marcar
            string pagina = Navegar(pgdas18);
            Assert.Contains("cookies: sessaoPgdasd=", pagina);
            Assert.Contains("sessaoSegura=1", pagina);
            // The period is in MMYYYY form, so 012018 means January 2018.
            Assert.Contains("document.getElementById('pa').value = '012018'", pagina);
        }

        [Fact]
        public void SubmitFormEDownloadSalvamODas()
        {
            PGDAS18 pgdas18 = Calculado();
            // Posting the form saves exactly one DAS-PGDASD-<number>.pdf in the current directory,
            // and Single() enforces that there is one.
            pgdas18.SubmitForm("<form action=\"emissao/gerar\" method=\"post\"><input type=\"hidden\" name=\"pa\" value=\"012018\"><button>Gerar DAS</button></form>");
            string arquivo = Directory.GetFiles(Environment.CurrentDirectory, "DAS-PGDASD-*.pdf").Single();
            byte[] das = File.ReadAllBytes(arquivo);
            File.Delete(arquivo);
            // ISO-8859-1 maps each byte to one character, so the PDF bytes can be searched as text
            // without decoding errors.
            string texto = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(das);
            Assert.StartsWith("%PDF", texto);
            Assert.Contains("Valor total: R$ 2.371,92", texto);

            // The number after the prefix is fed to Download, which must write the same file again
            // with identical bytes.
            string numero = Path.GetFileNameWithoutExtension(arquivo).Substring("DAS-PGDASD-".Length);
            pgdas18.Download("https://www8.receita.fazenda.gov.br/SimplesNacional/Aplicacoes/ATSPO/pgdasd2018.app/emissao/das?numero=" + numero);
            Assert.Equal(das, File.ReadAllBytes(arquivo));
            File.Delete(arquivo);
            // An unknown number such as 0 comes back as a WebException carrying a 404 response.
            var erro = Assert.Throws<WebException>(() => pgdas18.Download("https://www8.receita.fazenda.gov.br/SimplesNacional/Aplicacoes/ATSPO/pgdasd2018.app/emissao/das?numero=0"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)erro.Response).StatusCode);
        }
    }
}
