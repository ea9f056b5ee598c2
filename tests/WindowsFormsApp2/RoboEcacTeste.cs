using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Testes.WindowsFormsApp2
{
    /// <summary>
    /// O programa numa pasta que stubs/preparar-ecac.sh prepara (chromedriver e Chromium do Debian, proxy para o
    /// ServicosGoverno de SERVICOS_GOVERNO_PORTA), contra o e-CAC do substituto e os DARFs de stubs/ServicosGoverno/Ecac/darfs.txt.
    /// </summary>
    public class RoboEcacTeste
    {
        static string Preparar(params string[] dados)
        {
            string pasta = Path.Combine(Path.GetTempPath(), "ecac-" + Path.GetRandomFileName()), raiz = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(raiz, "testar.sh"))) raiz = Path.GetDirectoryName(raiz.TrimEnd('/'));
            using (Process preparar = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(raiz, "stubs", "preparar-ecac.sh") + "\" " + pasta + " " + string.Join(" ", dados)) { UseShellExecute = false }))
                Assert.True(preparar.WaitForExit(60000) && preparar.ExitCode == 0);
            return pasta;
        }

        /// <summary>Roda o programa na pasta; a saída de erro dele vai na mensagem quando o resultado não é o esperado.</summary>
        static void Executar(string pasta, bool falha = false)
        {
            var inicio = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WindowsFormsApp2.exe") + "\"") { UseShellExecute = false, WorkingDirectory = pasta, RedirectStandardError = true };
            inicio.EnvironmentVariables["MONO_IOMAP"] = "all";
            inicio.EnvironmentVariables["LANG"] = "pt_BR.UTF-8";
            using (Process programa = Process.Start(inicio))
            {
                var erro = programa.StandardError.ReadToEndAsync();
                if (!programa.WaitForExit(180000)) { programa.Kill(); Assert.True(false, "o programa não terminou"); }
                Assert.True(falha == (programa.ExitCode != 0), erro.Result);
            }
        }

        static string Arquivos(string pasta, string nome) { return Path.Combine(pasta, "C:", "VELTAREX", "unique", "ECAC", "arquivos", nome); }

        /// <summary>Por código de acesso: a empresa, os DARFs do período com os dias de atraso, os comprovantes e as multas dos pagos fora do dia.</summary>
        [Fact]
        public void LogaPorCodigoListaDarfsBaixaComprovantesELeMultas()
        {
            string pasta = Preparar("1", "1", "01/01/2020", "30/06/2020");
            File.WriteAllText(Arquivos(pasta, "antigo.txt"), "de outra execução");
            Directory.CreateDirectory(Arquivos(pasta, Path.Combine("antiga", "sub")));
            Executar(pasta);

            Assert.Equal("EMPRESA DE TESTE LTDA", (string)XElement.Load(Arquivos(pasta, "arquivocnpj.xml")).Element("Empresa"));
            var darfs = XElement.Load(Arquivos(pasta, "arquivo.xml")).Elements("darf").ToList();
            Assert.Equal(new[] { "0", "15", "91", "-2" }, darfs.Select(d => (string)d.Element("DiasAtraso")));
            Assert.Equal(new[] { "06/03/2020", "20/02/2020", "8109", "250,00" }, new[] { "DataPagamento", "DataVencimento", "Tributacao", "Valor" }.Select(n => (string)darfs[1].Element(n)));
            Assert.StartsWith("%PDF", File.ReadAllText(Arquivos(pasta, "comprovantes.pdf")));
            Assert.False(File.Exists(Arquivos(pasta, "antigo.txt")) || Directory.Exists(Arquivos(pasta, "antiga")) || File.Exists(Arquivos(pasta, "infounique.xml")));

            // Os pagos fora do vencimento (também o antecipado) têm o saldo lido: principal, multa, juros e total.
            var multa = XElement.Load(Arquivos(pasta, "arquivomulta.xml"));
            Assert.Equal(4, multa.Elements("darf").Count());
            Assert.Equal(new[] { "07.01.20065.0000002-3 250,00 12,38 2,50 264,88", "07.01.20176.0000003-1 1.000,00 200,00 40,00 1.240,00", "07.01.20113.0000004-0 300,00 0,00 0,00 300,00" },
                multa.Elements("multa").Select(m => string.Join(" ", m.Elements().Select(e => e.Value))));
        }

        /// <summary>Pelo certificado (gov.br), sem pedir comprovantes, num período sem DARF: a lista vazia e nenhuma multa.</summary>
        [Fact]
        public void LogaPorCertificadoEmPeriodoSemDarf()
        {
            string pasta = Preparar("0", "0", "01/01/2021", "31/12/2021");
            Executar(pasta);
            Assert.Equal("EMPRESA DE TESTE LTDA", (string)XElement.Load(Arquivos(pasta, "arquivocnpj.xml")).Element("Empresa"));
            Assert.Empty(XElement.Load(Arquivos(pasta, "arquivo.xml")).Elements());
            Assert.False(File.Exists(Arquivos(pasta, "arquivomulta.xml")) || File.Exists(Arquivos(pasta, "comprovantes.pdf")));
        }

        /// <summary>Um infounique.xml sem um dos dados para a execução antes de esvaziar a pasta e de abrir o navegador.</summary>
        [Fact]
        public void DadoFaltandoParaAntesDeApagar()
        {
            string pasta = Preparar();
            var info = XElement.Load(Arquivos(pasta, "infounique.xml"));
            info.Element("dados").Element("senhaacess").Remove();
            info.Save(Arquivos(pasta, "infounique.xml"));
            Executar(pasta, true);
            Assert.True(File.Exists(Arquivos(pasta, "infounique.xml")));
            Assert.False(File.Exists(Arquivos(pasta, "arquivocnpj.xml")));
        }
    }
}
