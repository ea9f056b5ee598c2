/*
 * Integration tests for EmailControl: sending through a local SMTP server that writes each
 * received message to an .eml file, filtering recipients, attaching files one by one or zipped,
 * logging under temp/, and reading and writing the XML parameter files. Every message gets a
 * unique subject, so Recebida finds exactly its own message among those left by earlier runs. The
 * constructor recreates temp and config in the working directory before each test, because
 * EmailControl writes there. The log and retornoEmail.txt persist across tests and runs, so their
 * checks look only at substrings or the last lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using EmailDll.controller;
using Xunit;

namespace Testes.EmailDllcontroller
{
    /// <summary>
    /// Contra o servidor SMTP que stubs/preparar.sh inicia (SMTP_HOST, SMTP_PORTA; ele guarda as mensagens em
    /// SMTP_PASTA ou stubs/gerados/correio). temp/, config/ e retornoEmail.txt ficam na pasta de trabalho do teste.
    /// </summary>
    public class EmailControlTeste
    {
        /// <summary>
        /// The sender address, which the first test also expects among the recipients.
        /// </summary>
        const string Remetente = "remetente@empresa.com.br";

        static string Conf(string nome, string padrao) { return Environment.GetEnvironmentVariable(nome) ?? padrao; }

        /// <summary>
        /// SMTP_PASTA wins; otherwise walks up from the test binaries to the folder holding
        /// testar.sh and uses stubs/gerados/correio below it, or gives null if neither is found.
        /// </summary>
        static string PastaCorreio()
        {
            var pasta = Environment.GetEnvironmentVariable("SMTP_PASTA");
            for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); pasta == null && d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "testar.sh"))) pasta = Path.Combine(d.FullName, "stubs", "gerados", "correio");
            return pasta;
        }

        public EmailControlTeste()
        {
            // As pastas que o programa espera achar na sua pasta de trabalho (a biblioteca não as cria).
            Directory.CreateDirectory("temp");
            Directory.CreateDirectory("config");
        }

        /// <summary>
        /// The subject carries a new GUID so the stored message can be matched; porta is overridden
        /// to aim at a closed or SSL port.
        /// </summary>
        static EmailControl NovoEmail(string emails, string anexo = null, string porta = null, string usuario = Remetente)
        {
            return new EmailControl { usuario = usuario, senha = "senha", smtp = Conf("SMTP_HOST", "127.0.0.1"), porta = porta ?? Conf("SMTP_PORTA", "2525"),
                emails = emails, anexo = anexo, assunto = "teste" + Guid.NewGuid().ToString("N"), messagem = "<p>Segue</p>" };
        }

        /// <summary>A mensagem que o servidor guardou com o assunto deste e-mail, ou null.</summary>
        static string Recebida(EmailControl email)
        {
            // SingleOrDefault gives null when the server stored nothing with this subject and
            // throws if two messages share it.
            return Directory.GetFiles(PastaCorreio(), "*.eml").Select(File.ReadAllText).SingleOrDefault(t => t.Contains(email.assunto));
        }

        static string Log()
        {
            // Today's log file: temp/, then a month-and-year folder, then logmail followed by day,
            // month and year, matching where EmailControl is expected to write.
            return File.ReadAllText(Path.Combine("temp", DateTime.Now.ToString("MMyyyy"), "logmail" + DateTime.Now.ToString("ddMMyyyy") + ".txt"));
        }

        /// <summary>
        /// Each file gets its own new temporary folder, so repeated names such as anexo1.xml never
        /// collide.
        /// </summary>
        static string Arquivo(string nome, string conteudo)
        {
            var pasta = Path.Combine(Path.GetTempPath(), "email-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, nome), conteudo);
            return Path.Combine(pasta, nome);
        }

        /// <summary>
        /// Writes a parameters.xml with fixed values; extra goes just before the ssl element, so
        /// tests can add optional elements such as smtp_login or provedor.
        /// </summary>
        static string Parametros(string extra, string ssl = "S", string mensagem = "Mensagem")
        {
            return Arquivo("parametros.xml", "<nfe><email><parametros><smtp>smtp.empresa.com.br</smtp><port>587</port><email_emitente>" + Remetente +
                "</email_emitente><senha>segredo</senha><email_destino>a@cliente.com.br;b@cliente.com.br</email_destino><anexo>nota.xml</anexo>" +
                "<assunto>Assunto</assunto><mensagem>" + mensagem + "</mensagem>" + extra + "<ssl>" + ssl + "</ssl></parametros></email></nfe>");
        }

        static string[] NomesAnexos(string mensagem)
        {
            // Collects the filename= values from the MIME headers, quoted or not, in the order
            // they appear.
            return Regex.Matches(mensagem, "filename=\"?([^\"\r\n;]+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// Creates the given number of small XML files named anexo1.xml, anexo2.xml and so on,
        /// returning their full paths.
        /// </summary>
        static string[] Anexos(int quantos)
        {
            return Enumerable.Range(1, quantos).Select(i => Arquivo("anexo" + i + ".xml", "<n>" + i + "</n>")).ToArray();
        }

        [Fact]
        public void EnviaSoAosValidosMaisORemetente()
        {
            // Entries are split on ';' and trimmed: the leading newline before b is dropped, while
            // ' invalido', 'c@@...' and the comma-joined d/e entry are each rejected whole.
            var email = NovoEmail("a@cliente.com.br; invalido;\nb@cliente.com.br;c@@cliente.com.br;d@cliente.com.br,e@cliente.com.br");
            Assert.True(EmailControl.EnviaEmail(email));
            // Only a and b pass, and the sender is appended as the last recipient.
            Assert.Contains("X-RcptTo: a@cliente.com.br, b@cliente.com.br, " + Remetente + "\r\n", Recebida(email));
            // The log line ends with the raw recipient string as given, followed by the success
            // text.
            Assert.EndsWith("[" + email.emails + "][E-mail enviado com sucesso.]", Log().TrimEnd());

            var suporte = NovoEmail("a@cliente.com.br", usuario: "suporte@empresa.example");
            Assert.True(EmailControl.EnviaEmail(suporte));
            // With this sender address only the given recipient appears, without the sender.
            Assert.Contains("X-RcptTo: a@cliente.com.br\r\n", Recebida(suporte));

            var invalidos = NovoEmail("invalido; x@;\n");
            // When no entry is valid, EnviaEmail returns false and nothing reaches the server.
            Assert.False(EmailControl.EnviaEmail(invalidos));
            Assert.Null(Recebida(invalidos));
        }

        [Fact]
        public void AteSeisAnexosVaoUmAUm()
        {
            var arquivos = Anexos(6);
            var email = NovoEmail("a@cliente.com.br", string.Join(",", arquivos));
            Assert.True(EmailControl.EnviaEmail(email));
            // With six files, each travels as its own attachment under its own name and in the
            // given order.
            Assert.Equal(arquivos.Select(Path.GetFileName), NomesAnexos(Recebida(email)));
        }

        [Fact]
        public void SeteOuMaisAnexosVaoNumZipQueSeDescompacta()
        {
            // With temp gone, the zip found there afterwards can only have been written by
            // EnviaEmail itself.
            Directory.Delete("temp", true); // pasta de trabalho ainda sem temp/
            var arquivos = Anexos(7);
            var email = NovoEmail("a@cliente.com.br", string.Join(",", arquivos));
            Assert.True(EmailControl.EnviaEmail(email));
            var mensagem = Recebida(email);
            Assert.Equal(new[] { "arquivosXml.zip" }, NomesAnexos(mensagem));
            // Takes the base64 body that follows the zip's header; comparing its bytes with
            // temp/arquivosXml.zip proves the file left in temp is exactly the one sent.
            var base64 = Regex.Match(mensagem, "filename=\"?arquivosXml.zip\"?\r\n\r\n([A-Za-z0-9+/=\r\n]+)").Groups[1].Value;
            Assert.Equal(File.ReadAllBytes("temp/arquivosXml.zip"), Convert.FromBase64String(base64));

            var destino = Path.Combine(Path.GetTempPath(), "email-" + Guid.NewGuid().ToString("N"));
            // Unzipping must restore all seven files with the same contents and add nothing else.
            EmailControl.DescompactarDiretorio("temp/arquivosXml.zip", destino);
            foreach (var arquivo in arquivos)
                Assert.Equal(File.ReadAllText(arquivo), File.ReadAllText(Path.Combine(destino, Path.GetFileName(arquivo))));
            Assert.Equal(7, Directory.GetFiles(destino).Length);

            var faltando = NovoEmail("a@cliente.com.br", string.Join(",", arquivos) + ",/tmp/nao-existe.xml");
            // A missing attachment makes EnviaEmail throw instead of returning false, after it
            // writes the compression error to the log.
            Assert.Throws<FileNotFoundException>(() => EmailControl.EnviaEmail(faltando));
            Assert.Contains("[a@cliente.com.br][Erro ao compactar arquivo. System.IO.FileNotFoundException", Log());
        }

        [Fact]
        public void ServidorQueRecusaDaFalsoEAnotaOErro()
        {
            // Port 0 asks the system for a free port, which is released at once, so nothing is
            // listening on it and the connection is refused.
            var livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            var porta = ((IPEndPoint)livre.LocalEndpoint).Port.ToString();
            livre.Stop();
            var email = NovoEmail("a@cliente.com.br", Anexos(1)[0], porta);
            // A refused connection gives false, and the SmtpException is written to the log.
            Assert.False(EmailControl.EnviaEmail(email));
            Assert.Contains("[" + email.emails + "][System.Net.Mail.SmtpException", Log());
            File.WriteAllText(email.anexo, "<n>2</n>"); // o anexo não fica preso depois da falha

            var ssl = NovoEmail("a@cliente.com.br", porta: "465");
            ssl.ssl = true; // com o login e a senha dados (não há servidor em 465 aqui)
            // Sending with ssl set also gives false when nothing is listening on the port.
            Assert.False(EmailControl.EnviaEmail(ssl));
        }

        [Theory]
        [InlineData("<smtp_login>login.smtp</smtp_login>", "S", "login.smtp", true)]
        [InlineData("", "s", null, true)]
        [InlineData("", "N", null, false)]
        public void LeOsParametrosDoEmail(string extra, string ssl, string login, bool comSsl)
        {
            // ssl is true for 'S' or 's' and false for 'N'; smtp_login stays null when its element
            // is absent.
            var email = EmailControl.getConfigEmail(Parametros(extra, ssl));
            Assert.Equal(new[] { "smtp.empresa.com.br", "587", Remetente, "segredo", "a@cliente.com.br;b@cliente.com.br", "nota.xml", "Assunto", "Mensagem", login },
                new[] { email.smtp, email.porta, email.usuario, email.senha, email.emails, email.anexo, email.assunto, email.messagem, email.smtp_login });
            Assert.Equal(comSsl, email.ssl);
        }

        [Fact]
        public void SetConfigGravaEOsLeitoresLeemDeVolta()
        {
            // The parameterless getConfigEmail reads back what setConfig stored, including ssl.
            EmailControl.setConfig(EmailControl.getConfigEmail(Parametros("")));
            var lido = EmailControl.getConfigEmail();
            Assert.Equal(new[] { "smtp.empresa.com.br", "587", Remetente, "segredo" }, new[] { lido.smtp, lido.porta, lido.usuario, lido.senha });
            Assert.True(lido.ssl);

            var salvo = EmailControl.getConfigEmailSaved(Parametros("", "N", "Outra mensagem"));
            Assert.Equal(new[] { "smtp.empresa.com.br", Remetente, "a@cliente.com.br;b@cliente.com.br", "nota.xml", "Outra mensagem" },
                new[] { salvo.smtp, salvo.usuario, salvo.emails, salvo.anexo, salvo.messagem });
            // ssl is expected true even though this file says 'N'.
            Assert.True(salvo.ssl);
        }

        [Fact]
        public void ProvedorEAutoconfiguracao()
        {
            // The provedor element's text, or an empty string when the element is absent.
            Assert.Equal("Gmail", EmailControl.getProvedor(Parametros("<provedor>Gmail</provedor>")));
            Assert.Equal("", EmailControl.getProvedor(Parametros("")));

            // A known provider fills host, port 587 and ssl; an unknown one keeps port 587 but
            // gets no host and no ssl.
            var gmail = EmailControl.autoconfiguracao("Gmail");
            Assert.Equal(new object[] { "smtp.gmail.com", "587", true }, new object[] { gmail.smtp, gmail.porta, gmail.ssl });
            var outro = EmailControl.autoconfiguracao("outro");
            Assert.Equal(new object[] { null, "587", false }, new object[] { outro.smtp, outro.porta, outro.ssl });
        }

        [Fact]
        public void GerarRetornoSistemaAcrescentaLinhas()
        {
            EmailControl.gerarRetornoSistema("1", "Enviado");
            EmailControl.gerarRetornoSistema("0", "Falhou");
            // Each call appends one 'code|text' line, and only the last two lines are checked
            // because the file keeps lines from earlier runs.
            Assert.Equal(new[] { "1|Enviado", "0|Falhou" }, File.ReadAllLines("retornoEmail.txt").Skip(File.ReadAllLines("retornoEmail.txt").Length - 2));
        }
    }
}
