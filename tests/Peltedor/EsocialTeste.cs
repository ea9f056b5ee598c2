using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Peltedor;
using Testes.NFeCertificado35;
using Xunit;

namespace Testes.Peltedor
{
    /// <summary>
    /// Cada teste tem a pasta de trabalho do hospedeiro: esocial\envio, retorno e temporario e o
    /// e-social-Configura.xml com o proxy no ServicosGoverno (127.0.0.1:SERVICOS_GOVERNO_PORTA, 8877 por padrão).
    /// O certificado é o e-CNPJ de teste, dado como PFX e senha ou pelo esocial\&lt;cnpj&gt;.ini.
    /// Os envios que validam no schema e as chamadas REST da EFD-Reinf rodam no hospedeiro (o Exemplos.exe):
    /// o ValidarXML procura esocial\schemas na pasta do executável, e o PostRequest vai pelo http_proxy.
    /// </summary>
    public class EsocialTeste
    {
        public const string CNPJ = "11222333000181";
        internal static readonly string Porta = Environment.GetEnvironmentVariable("SERVICOS_GOVERNO_PORTA") ?? "8877";
        internal static readonly string Pfx = Seletor.Gerado("ecnpj.pfx");
        static readonly Random sorteio = new Random();
        readonly Dll_esocial dll = new Dll_esocial();
        readonly string ccaminho = Pasta();

        internal static string Pasta()
        {
            string ccaminho = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            foreach (string pasta in new[] { "envio", "retorno", "temporario" }) Directory.CreateDirectory(Path.Combine(ccaminho, "esocial", pasta));
            File.WriteAllText(Path.Combine(ccaminho, "e-social-Configura.xml"), "<e-social_configuracoes><Proxy>true</Proxy><ProxyServidor>127.0.0.1</ProxyServidor><ProxyPorta>"
                + Porta + "</ProxyPorta><ProxyUsuario></ProxyUsuario></e-social_configuracoes>");
            return ccaminho;
        }

        /// <summary>Um Id de evento novo (o serviço recusa Id repetido): ID, tpInsc, inscrição em 14 dígitos, data e hora, sequência.</summary>
        internal static string NovoId(string nrInsc)
        {
            lock (sorteio) return "ID1" + nrInsc.PadRight(14, '0') + DateTime.Now.ToString("yyyyMMddHHmmss") + sorteio.Next(100000).ToString("D5");
        }

        /// <summary>Chama o método do Dll_esocial no hospedeiro, com http_proxy no ServicosGoverno; devolve o que ele devolve.</summary>
        internal static string Hospedeiro(params string[] argumentos)
        {
            ProcessStartInfo inicio = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Exemplos.exe") + "\" esocial "
                + string.Join(" ", argumentos.Select(a => "\"" + a + "\""))) { UseShellExecute = false, RedirectStandardOutput = true };
            inicio.EnvironmentVariables["MONO_IOMAP"] = "all";
            inicio.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + Porta;
            using (Process hospedeiro = Process.Start(inicio))
            {
                if (!hospedeiro.WaitForExit(120000)) hospedeiro.Kill();
                return hospedeiro.StandardOutput.ReadToEnd().Trim();
            }
        }

        internal static string Gravar(string ccaminho, string nome, string xml)
        {
            string arquivo = Path.Combine(ccaminho, nome + ".xml");
            File.WriteAllText(arquivo, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml);
            return arquivo;
        }

        /// <summary>O caminho como o Dll_esocial o devolve: ccaminho\esocial\pasta\arquivo.</summary>
        internal static string Devolvido(string ccaminho, string pasta, string arquivo)
        {
            return ccaminho + @"\esocial\" + pasta + @"\" + arquivo;
        }

        internal static string Backup { get { return @"backup\" + DateTime.Now.ToString("yyyyMM"); } }

        internal static XmlDocument Xml(string arquivo)
        {
            XmlDocument documento = new XmlDocument();
            documento.Load(arquivo);
            return documento;
        }

        internal static string Campo(string arquivo, string nome)
        {
            XmlNodeList lista = Xml(arquivo).GetElementsByTagName(nome);
            return lista.Count == 0 ? null : lista[0].InnerText;
        }

        static string S1000(string id, string iniValid)
        {
            return "<eSocial xmlns=\"http://www.esocial.gov.br/schema/evt/evtInfoEmpregador/v_S_01_02_00\"><evtInfoEmpregador Id=\"" + id + "\"><ideEvento><tpAmb>2</tpAmb>"
                + "<procEmi>1</procEmi><verProc>1.0</verProc></ideEvento><ideEmpregador><tpInsc>1</tpInsc><nrInsc>11222333</nrInsc></ideEmpregador><infoEmpregador><inclusao>"
                + "<idePeriodo><iniValid>" + iniValid + "</iniValid></idePeriodo><infoCadastro><classTrib>99</classTrib><indDesFolha>0</indDesFolha><indOptRegEletron>1</indOptRegEletron>"
                + "</infoCadastro></inclusao></infoEmpregador></evtInfoEmpregador></eSocial>";
        }

        static string Download(string elemento, string chave, string valor)
        {
            return "<eSocial xmlns=\"http://www.esocial.gov.br/schema/download/solicitacao/v1_0_0\"><download><ideEmpregador><tpInsc>1</tpInsc><nrInsc>11222333</nrInsc></ideEmpregador><"
                + elemento + "><" + chave + ">" + valor + "</" + chave + "></" + elemento + "></download></eSocial>";
        }

        [Fact]
        public void EnviarConsultarEBaixarEvento()
        {
            string id = NovoId("11222333");
            string retorno = Hospedeiro("EnvLote", "2", Gravar(ccaminho, "s1000", S1000(id, "2024-01")), ccaminho, CNPJ, "1", "1", "11222333", "1", CNPJ, "evtInfoEmpregador", Pfx, "seltara");
            Assert.Equal(Devolvido(ccaminho, "retorno", "s1000-envLote-ret.xml"), retorno);
            Assert.Equal("201", Campo(retorno, "cdResposta"));
            Assert.True(File.Exists(Devolvido(ccaminho, Backup, "s1000-envLote.xml")));
            Assert.False(File.Exists(Devolvido(ccaminho, "envio", "s1000-envLote.xml")));

            // Daqui em diante o certificado vem do repositório, pelo assunto gravado em esocial\<cnpj>.ini.
            File.WriteAllText(Path.Combine(ccaminho, "esocial", CNPJ + ".ini"), new X509Certificate2(Pfx, "seltara").Subject);
            string consulta = Gravar(ccaminho, "consulta", "<eSocial xmlns=\"http://www.esocial.gov.br/schema/lote/eventos/envio/consulta/retornoProcessamento/v1_0_0\">"
                + "<consultaLoteEventos><protocoloEnvio>" + Campo(retorno, "protocoloEnvio") + "</protocoloEnvio></consultaLoteEventos></eSocial>");
            retorno = dll.ConsLote(2, consulta, ccaminho, CNPJ);
            Assert.Equal(Devolvido(ccaminho, Backup, "consulta-ret.xml"), retorno);
            Assert.Equal(id, ((XmlElement)Xml(retorno).GetElementsByTagName("evento")[0]).GetAttribute("Id"));
            string recibo = Campo(retorno, "nrRecibo");
            Assert.NotNull(recibo);

            foreach (string pedido in new[] { Download("solicDownloadEvtsPorId", "id", id), Download("SolicDownloadEventosPorNrRecibo", "nrRec", recibo) })
            {
                retorno = dll.DownloadEventoesocial(2, Gravar(ccaminho, "download", pedido), ccaminho, CNPJ, "download");
                Assert.Equal(Devolvido(ccaminho, "retorno", "download-envLote-ret.xml"), retorno);
                Assert.Equal("201", Campo(retorno, "cdResposta"));
                Assert.Equal(id, ((XmlElement)Xml(retorno).GetElementsByTagName("evtInfoEmpregador")[0]).GetAttribute("Id"));
                Assert.Equal(recibo, Campo(retorno, "nrRec"));
            }

            // Protocolo que o serviço não deu: o retorno da consulta fica em temporario.
            File.WriteAllText(consulta, File.ReadAllText(consulta).Replace(Campo(consulta, "protocoloEnvio"), "1.2.000000.0"));
            retorno = dll.ConsLote(2, consulta, ccaminho, CNPJ);
            Assert.Equal(Devolvido(ccaminho, "temporario", "consulta-ret.xml"), retorno);
            Assert.Equal("501", Campo(retorno, "cdResposta"));
        }

        /// <summary>
        /// Evento fora do schema (também dentro de outra raiz), ou sem o schema na pasta esocial\schemas:
        /// o -ret.xml traz o texto do validador e nada é enviado.
        /// </summary>
        [Theory]
        [InlineData("evtInfoEmpregador", "janeiro/2024", "iniValid", "")]
        [InlineData("evtInfoEmpregador", "janeiro/2024", "iniValid", "lote")]
        [InlineData("evtTabEstab", "2024-01", "evtTabEstab.xsd", "")]
        public void EventoQueNaoPassaNoSchema(string evento, string iniValid, string erro, string raiz)
        {
            string xml = S1000(NovoId("11222333"), iniValid).Replace("evtInfoEmpregador", evento);
            if (raiz != "") xml = "<" + raiz + ">" + xml + "</" + raiz + ">";
            string retorno = Hospedeiro("EnvLote", "2", Gravar(ccaminho, "evento", xml), ccaminho, CNPJ, "1", "1", "11222333", "1", CNPJ, evento, Pfx, "seltara");
            Assert.Equal(Devolvido(ccaminho, "retorno", "evento-ret.xml"), retorno);
            Assert.Contains(erro, File.ReadAllText(retorno));
            Assert.True(File.Exists(Devolvido(ccaminho, "temporario", "evento.xml")));
            Assert.Empty(Directory.GetFiles(Path.Combine(ccaminho, "esocial", "envio")));
        }

        [Fact]
        public void VersaoEConfigurar()
        {
            string versao = dll.versao_dll();
            Assert.StartsWith("Versao: 2.17\nDt Compilado: 12/01/2024\nCaminho execução: ", versao);
            Assert.EndsWith("Peltedor.dll", versao);
            Assert.Equal(ccaminho, dll.configurar(2, "", ccaminho));
        }

        [Fact]
        public void CriptografarEDescriptografar()
        {
            string cifrado = dll.Crypto("senha do banco", "frase secreta");
            Assert.NotEqual(cifrado, dll.Crypto("senha do banco", "frase secreta"));
            Assert.Equal("senha do banco", dll.Descrypto(cifrado, "frase secreta"));
            // Com a frase errada o enchimento quase sempre não confere; quando confere, o texto não é o original.
            string errado = null;
            Exception falha = Record.Exception(() => errado = dll.Descrypto(cifrado, "outra frase"));
            Assert.True(falha is CryptographicException || errado != "senha do banco");
        }
    }
}
