/*
 * Runs the Curitiba, Maringá and Londrina NFS-e clients through their ISeltara Gerar, Consultar
 * and Cancelar operations against ServicosGoverno. Each call writes the input XML into a per-test
 * folder, invokes the operation with that path, reads back the -ret.xml it leaves in retorno and
 * queries it with Campo. Guardado checks whether the input was kept in backup/<year+month> or left
 * in temporario. RPS numbers come from a shared counter, so no two sends repeat one. The last test
 * covers the Funcoes helpers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml;
using RenroVio;
using Testes.NFeCertificado35;
using Xunit;

namespace Testes.RenroVio
{
    /// <summary>
    /// Cada teste tem a sua pasta de trabalho, como a do hospedeiro: retorno, temporario, o
    /// Nfse-Configura.xml com o proxy no ServicosGoverno (127.0.0.1:SERVICOS_GOVERNO_PORTA, 8877 por
    /// padrão) e o certificado.ini com o e-CNPJ de teste que stubs/certificados.sh pôs no repositório MY.
    /// </summary>
    public class NfseTeste : IDisposable
    {
        /// <summary>
        /// Curitiba posts in its own namespace and Maringá in the ABRASF one; the templates and
        /// consult bodies below build on these.
        /// </summary>
        const string Curitiba = "http://isscuritiba.curitiba.pr.gov.br/iss/nfse.xsd", Abrasf = "http://www.abrasf.org.br/nfse.xsd";
        /// <summary>
        /// Curitiba batch in the flat InfRps layout; {RPS} must be filled by NovoRps before
        /// sending.
        /// </summary>
        const string LoteCuritiba = "<EnviarLoteRpsEnvio xmlns=\"" + Curitiba + "\"><LoteRps Id=\"lote1\"><NumeroLote>1</NumeroLote><Cnpj>11222333000181</Cnpj>"
            + "<InscricaoMunicipal>123456</InscricaoMunicipal><QuantidadeRps>1</QuantidadeRps><ListaRps><Rps><InfRps Id=\"rps1\"><IdentificacaoRps><Numero>{RPS}</Numero>"
            + "<Serie>T</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>2024-05-10T09:30:00</DataEmissao><NaturezaOperacao>1</NaturezaOperacao>"
            + "<OptanteSimplesNacional>2</OptanteSimplesNacional><IncentivadorCultural>2</IncentivadorCultural><Status>1</Status><Servico><Valores>"
            + "<ValorServicos>100.00</ValorServicos><IssRetido>2</IssRetido></Valores><ItemListaServico>1.07</ItemListaServico><Discriminacao>Teste</Discriminacao>"
            + "<CodigoMunicipio>4106902</CodigoMunicipio></Servico><Prestador><Cnpj>11222333000181</Cnpj></Prestador></InfRps></Rps></ListaRps></LoteRps></EnviarLoteRpsEnvio>";
        /// <summary>
        /// Maringá uses the 2.01 layout, where the RPS sits inside InfDeclaracaoPrestacaoServico
        /// and the CNPJ inside CpfCnpj.
        /// </summary>
        const string LoteMaringa = "<EnviarLoteRpsEnvio xmlns=\"" + Abrasf + "\"><LoteRps Id=\"lote1\" versao=\"2.01\"><NumeroLote>1</NumeroLote><CpfCnpj><Cnpj>11222333000181</Cnpj>"
            + "</CpfCnpj><QuantidadeRps>1</QuantidadeRps><ListaRps><Rps><InfDeclaracaoPrestacaoServico Id=\"rps1\"><Rps><IdentificacaoRps><Numero>{RPS}</Numero>"
            + "<Serie>T</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>2024-05-10</DataEmissao><Status>1</Status></Rps><Competencia>2024-05-10</Competencia>"
            + "<Servico><Valores><ValorServicos>100.00</ValorServicos></Valores><IssRetido>2</IssRetido><ItemListaServico>1.07</ItemListaServico>"
            + "<Discriminacao>Teste</Discriminacao><CodigoMunicipio>4115200</CodigoMunicipio><ExigibilidadeISS>1</ExigibilidadeISS></Servico><Prestador><CpfCnpj>"
            + "<Cnpj>11222333000181</Cnpj></CpfCnpj></Prestador><OptanteSimplesNacional>2</OptanteSimplesNacional><IncentivoFiscal>2</IncentivoFiscal>"
            + "</InfDeclaracaoPrestacaoServico></Rps></ListaRps></LoteRps></EnviarLoteRpsEnvio>";
        /// <summary>
        /// {NOTA} takes the number returned by the send or consult. Curitiba also carries the
        /// municipal registration and a cancel code, which the Maringá request does not.
        /// </summary>
        const string CancelaCuritiba = "<CancelarNfseEnvio xmlns=\"" + Curitiba + "\"><Pedido><InfPedidoCancelamento Id=\"canc1\"><IdentificacaoNfse><Numero>{NOTA}</Numero>"
            + "<Cnpj>11222333000181</Cnpj><InscricaoMunicipal>123456</InscricaoMunicipal><CodigoMunicipio>4106902</CodigoMunicipio></IdentificacaoNfse>"
            + "<CodigoCancelamento>1</CodigoCancelamento></InfPedidoCancelamento></Pedido></CancelarNfseEnvio>";
        const string CancelaMaringa = "<CancelarNfseEnvio xmlns=\"" + Abrasf + "\"><Pedido><InfPedidoCancelamento Id=\"canc1\"><IdentificacaoNfse><Numero>{NOTA}</Numero>"
            + "<CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj><CodigoMunicipio>4115200</CodigoMunicipio></IdentificacaoNfse></InfPedidoCancelamento></Pedido></CancelarNfseEnvio>";
        /// <summary>
        /// Placeholders: {RPS} via NovoRps, {MUN} for the municipality, {SERVICO} for extra service
        /// elements and {TOMADOR} for the customer document. ValorDeducoes has a comma decimal,
        /// which the mapping theory replaces with its deducoes argument and the plain flow removes.
        /// </summary>
        const string RpsLondrina = "<GerarNfseEnvio><Rps><Numero>{RPS}</Numero><Serie>T</Serie><DataEmissao>2024-05-10</DataEmissao></Rps><Prestador><Cnpj>11222333000181</Cnpj>"
            + "<InscricaoMunicipal>123456</InscricaoMunicipal></Prestador><Servico><ValorServicos>1000.50</ValorServicos><ValorDeducoes>200,25</ValorDeducoes><ValorPis>0</ValorPis>"
            + "<ValorCofins>0</ValorCofins><ValorInss>0</ValorInss><ValorIr>0</ValorIr><ValorCsll>0</ValorCsll><Aliquota>5.00</Aliquota><ItemListaServico>107</ItemListaServico>"
            + "<Discriminacao>Teste</Discriminacao><CodigoMunicipio>{MUN}</CodigoMunicipio>{SERVICO}</Servico><Tomador>{TOMADOR}<RazaoSocial>CLIENTE</RazaoSocial>"
            + "</Tomador><OptanteSimplesNacional>2</OptanteSimplesNacional></GerarNfseEnvio>";
        /// <summary>
        /// One body serves both Consultar and Cancelar for Londrina, with only {NOTA} filled in.
        /// </summary>
        const string PedidoLondrina = "<Pedido><Cnpj>11222333000181</Cnpj><InscricaoMunicipal>123456</InscricaoMunicipal><Numero>{NOTA}</Numero><xJust>Teste</xJust></Pedido>";
        /// <summary>
        /// Cpf and Senha are the third and fourth arguments of every operation call; only the
        /// refusal test passes a different password.
        /// </summary>
        const string Cpf = "12345678909", Senha = "seltara";

        /// <summary>
        /// The same port goes into Nfse-Configura.xml and into the machine proxy of
        /// ComProxyDaMaquina.
        /// </summary>
        static readonly string Porta = Environment.GetEnvironmentVariable("SERVICOS_GOVERNO_PORTA") ?? "8877";
        /// <summary>
        /// The counter is static and advanced with Interlocked, so parallel tests and every theory
        /// row get distinct RPS numbers; the service refuses a repeat with E10. A start of at most
        /// 999,999,999 leaves ample room below int.MaxValue (2,147,483,647).
        /// </summary>
        static int rps = new Random().Next(1, 1000000000);
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own random folder.
        /// </summary>
        readonly string pasta = Path.Combine(Path.GetTempPath(), "nfse" + Guid.NewGuid().ToString("N"));

        public NfseTeste()
        {
            // backup is not created here.
            Directory.CreateDirectory(Path.Combine(pasta, "retorno"));
            Directory.CreateDirectory(Path.Combine(pasta, "temporario"));
            File.WriteAllText(Path.Combine(pasta, "Nfse-Configura.xml"), "<Nfse_configuracoes><Proxy>true</Proxy><ProxyServidor>127.0.0.1</ProxyServidor><ProxyPorta>"
                + Porta + "</ProxyPorta></Nfse_configuracoes>");
            var repositorio = new X509Store("MY", StoreLocation.CurrentUser);
            repositorio.Open(OpenFlags.ReadOnly);
            // Matches on a subject containing the test CNPJ with validOnly false, so an untrusted
            // test certificate still matches. Indexing [0] throws if none is found, which fails
            // the constructor before the test body runs.
            File.WriteAllText(Path.Combine(pasta, "certificado.ini"), repositorio.Certificates.Find(X509FindType.FindBySubjectName, "11222333000181", false)[0].Subject);
            repositorio.Close();
        }

        /// <summary>
        /// Recursive delete, including whatever the operations moved into backup and temporario.
        /// </summary>
        public void Dispose() { Directory.Delete(pasta, true); }

        /// <summary>
        /// Each call takes the next counter value; with the counter at 41, it yields 42 and the
        /// following call 43.
        /// </summary>
        static string NovoRps(string xml) { return xml.Replace("{RPS}", Interlocked.Increment(ref rps).ToString()); }

        /// <summary>Põe a entrada na pasta, como o hospedeiro, chama a operação e devolve o texto do -ret.xml.</summary>
        string Executar(Action<int, string, string, string, string, string> operacao, string nome, string xml, string senha = Senha)
        {
            File.WriteAllText(Path.Combine(pasta, nome + ".xml"), xml);
            // Environment 2 and an empty second argument are fixed. The input path is joined with
            // a backslash, not Path.Combine.
            operacao(2, "", Cpf, senha, pasta + "\\" + nome + ".xml", pasta);
            // File.ReadAllText throws if the operation wrote no -ret.xml, which fails the test at
            // that point.
            return File.ReadAllText(Path.Combine(pasta, "retorno", nome + "-ret.xml"));
        }

        static string Campo(string retorno, string tag)
        {
            var documento = new XmlDocument();
            documento.LoadXml(retorno);
            // Returns the text of the first element with that name. XmlNodeList gives null past
            // its end, so a missing tag ends in a NullReferenceException.
            return documento.GetElementsByTagName(tag)[0].InnerText;
        }

        bool Guardado(string pastaDestino, string nome)
        {
            // backup is split by month through AnoMesSalvo(DateTime.Now), giving for instance
            // backup/202412/lote.xml; any other destination is used as given.
            return File.Exists(Path.Combine(pasta, pastaDestino == "backup" ? Path.Combine("backup", Funcoes.AnoMesSalvo(DateTime.Now)) : pastaDestino, nome + ".xml"));
        }

        [Fact]
        public void Curitiba_GerarConsultarCancelar()
        {
            ISeltara curitiba = new Curitiba_NFSe();
            string retorno = Executar(curitiba.Gerar, "lote", NovoRps(LoteCuritiba));
            Assert.Equal("101", Campo(retorno, "cStat"));
            // The Curitiba send returns only a protocol; the note number comes from the consult.
            string protocolo = Campo(retorno, "nProt");
            Assert.True(Guardado("backup", "lote"));

            retorno = Executar(curitiba.Consultar, "consulta", "<ConsultarLoteRpsEnvio xmlns=\"" + Curitiba + "\"><Prestador><Cnpj>11222333000181</Cnpj>"
                + "</Prestador><Protocolo>" + protocolo + "</Protocolo></ConsultarLoteRpsEnvio>");
            Assert.Equal("101", Campo(retorno, "cStat"));
            int nota = int.Parse(Campo(retorno, "nNota"));
            Assert.True(nota > 0);
            Assert.Equal(9, Campo(retorno, "nProt").Length);

            // Cancelling the number from the consult returns 135 and echoes that number.
            retorno = Executar(curitiba.Cancelar, "cancela", CancelaCuritiba.Replace("{NOTA}", nota.ToString()));
            Assert.Equal("135", Campo(retorno, "cStat"));
            Assert.Equal(nota.ToString(), Campo(retorno, "nNota"));
            Assert.True(Guardado("backup", "cancela"));
        }

        [Fact]
        public void Maringa_GerarConsultarCancelar()
        {
            ISeltara maringa = new Maringa_NFSe();
            string retorno = Executar(maringa.Gerar, "lote", NovoRps(LoteMaringa));
            // Maringá returns the note number on the send, so the consult asks for a range
            // starting at it.
            Assert.Equal("100", Campo(retorno, "cStat"));
            string nota = Campo(retorno, "nNota");
            Assert.Equal(9, Campo(retorno, "nProt").Length);
            Assert.True(Guardado("backup", "lote"));

            retorno = Executar(maringa.Consultar, "consulta", "<ConsultarNfseFaixaEnvio xmlns=\"" + Abrasf + "\"><Prestador><CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj>"
                + "</Prestador><Faixa><NumeroNfseInicial>" + nota + "</NumeroNfseInicial></Faixa><Pagina>1</Pagina></ConsultarNfseFaixaEnvio>");
            Assert.Equal("101", Campo(retorno, "cStat"));
            Assert.Equal(nota, Campo(retorno, "nNota"));

            retorno = Executar(maringa.Cancelar, "cancela", CancelaMaringa.Replace("{NOTA}", nota));
            Assert.Equal("135", Campo(retorno, "cStat"));
            Assert.Equal(nota, Campo(retorno, "nNota"));
            Assert.True(Guardado("backup", "cancela"));
        }

        /// <summary>Cancelar e Consultar de Londrina não leem o Nfse-Configura.xml: vão pelo proxy da máquina (http_proxy).</summary>
        void ComProxyDaMaquina(Action acao)
        {
            var anterior = WebRequest.DefaultWebProxy;
            // DefaultWebProxy is process-wide; the finally restores the previous one even if the
            // action throws.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", int.Parse(Porta)) { BypassProxyOnLocal = true };
            try { acao(); }
            finally { WebRequest.DefaultWebProxy = anterior; }
        }

        [Fact]
        public void Londrina_GerarConsultarCancelar()
        {
            ISeltara londrina = new Londrina_NFSe();
            // ValorDeducoes is removed and a CNPJ customer is added with ExigibilidadeISS 1,
            // giving an RPS the service accepts.
            string retorno = Executar(londrina.Gerar, "rps", NovoRps(RpsLondrina).Replace("{MUN}", "4113700").Replace("{SERVICO}", "<ExigibilidadeISS>1</ExigibilidadeISS>")
                .Replace("{TOMADOR}", "<Cnpj>99888777000166</Cnpj>").Replace("<ValorDeducoes>200,25</ValorDeducoes>", ""));
            Assert.Equal("1", Campo(retorno, "cStat"));
            string nota = Campo(retorno, "nNota"), codigo = Campo(retorno, "nProt");
            // The print link must contain "/nNota/nProt" taken from the same reply.
            Assert.Contains("/" + nota + "/" + codigo, Campo(retorno, "xLink"));
            Assert.True(Guardado("backup", "rps"));

            // retorno is assigned inside the lambda, so the asserts after it see the cancel reply.
            ComProxyDaMaquina(() =>
            {
                retorno = Executar(londrina.Consultar, "consulta", PedidoLondrina.Replace("{NOTA}", nota));
                Assert.Equal("1", Campo(retorno, "cStat"));
                Assert.Contains("<Situacao>Emitida</Situacao>", retorno);
                retorno = Executar(londrina.Cancelar, "cancela", PedidoLondrina.Replace("{NOTA}", nota));
            });
            Assert.Equal("1", Campo(retorno, "cStat"));
            Assert.Equal(nota, Campo(retorno, "nNota"));
            Assert.True(Guardado("backup", "cancela"));
        }

        [Theory]
        [InlineData("curitiba")]
        [InlineData("maringa")]
        public void EntradaForaDoSchema_ErrosNoRet(string cidade)
        {
            ISeltara servico = cidade == "curitiba" ? (ISeltara)new Curitiba_NFSe() : new Maringa_NFSe();
            // "um" breaks the integer type of QuantidadeRps in both layouts, so validation fails
            // before anything is sent.
            string lote = NovoRps(cidade == "curitiba" ? LoteCuritiba : LoteMaringa).Replace("<QuantidadeRps>1<", "<QuantidadeRps>um<");
            string retorno = Executar(servico.Gerar, "lote", lote);
            Assert.StartsWith("XML INCONSISTENTE!", retorno);
            Assert.Matches("Linha: 1 Coluna: [0-9]+ Erro: .*QuantidadeRps", retorno);
            Assert.True(Guardado("temporario", "lote"));
        }

        [Fact]
        public void PedidoRecusado_ErroDoServicoNoRet()
        {
            // An unknown note number is refused with E78 and the input stays in temporario.
            string retorno = Executar(new Curitiba_NFSe().Cancelar, "curitiba", CancelaCuritiba.Replace("{NOTA}", "999999999"));
            Assert.Equal("E78", Campo(retorno, "cStat"));
            Assert.Contains("999999999 inexistente", Campo(retorno, "xMotivo"));
            Assert.True(Guardado("temporario", "curitiba"));

            string lote = NovoRps(LoteMaringa);
            Executar(new Maringa_NFSe().Gerar, "maringa", lote);
            // The same batch and file name a second time: the first send succeeded, so this one
            // gets E10.
            retorno = Executar(new Maringa_NFSe().Gerar, "maringa", lote);
            Assert.Equal("E10", Campo(retorno, "cStat"));
            Assert.Contains("RPS já informado", Campo(retorno, "xMotivo"));
            Assert.True(Guardado("temporario", "maringa"));

            // Sent with the password "errada" and empty service and customer placeholders; the
            // expected result is cStat 10.
            retorno = Executar(new Londrina_NFSe().Gerar, "londrina", NovoRps(RpsLondrina).Replace("{MUN}", "4113700").Replace("{SERVICO}", "")
                .Replace("{TOMADOR}", ""), "errada");
            Assert.Equal("10", Campo(retorno, "cStat"));
            Assert.True(Guardado("temporario", "londrina"));
        }

        /// <summary>Sem resposta do serviço (o proxy numa porta fechada): a janela de erro, e o -ret.xml com a mensagem.</summary>
        [Fact]
        public void ServicoForaDoAr_ErroNoRet()
        {
            // Nothing listens on port 1 of loopback, so the send gets no answer.
            File.WriteAllText(Path.Combine(pasta, "Nfse-Configura.xml"), "<Nfse_configuracoes><Proxy>true</Proxy><ProxyServidor>127.0.0.1</ProxyServidor><ProxyPorta>1</ProxyPorta></Nfse_configuracoes>");
            // Return closes the error window the client opens, letting Executar go on to read the
            // -ret.xml.
            string retorno = Seletor.Responder("Return", null, () => Executar(new Maringa_NFSe().Gerar, "maringa", NovoRps(LoteMaringa)));
            Assert.Equal("9999", Campo(retorno, "cStat"));
            Assert.NotEmpty(Campo(retorno, "xMotivo"));
            Assert.True(Guardado("temporario", "maringa"));
        }

        /// <summary>
        /// O que Londrina_NFSe põe no tcDescricaoRps, visto na consulta da nota emitida (o serviço a
        /// guarda): valores com vírgula, deduções na base, códigos de situação de 4113700, tipo do tomador.
        /// Cultura pt-BR, a do hospedeiro.
        /// </summary>
        [Theory]
        [InlineData("4113700", "<IssRetido>1</IssRetido><ValorIss>40.01</ValorIss><ExigibilidadeISS>1</ExigibilidadeISS>", "<Cnpj>99888777000166</Cnpj><CodigoMunicipio>4113700</CodigoMunicipio>", "tp", "800,25", "40,01", 3)]
        [InlineData("4113700", "<ExigibilidadeISS>6</ExigibilidadeISS>", "<Cnpj>99888777000166</Cnpj><CodigoMunicipio>3550308</CodigoMunicipio>", "tf", "0,00", "", 4)]
        [InlineData("4113700", "<ExigibilidadeISS>1</ExigibilidadeISS><NaturezaOperacao>3</NaturezaOperacao>", "<Cpf>11144477735</Cpf>", "is", "800,25", "", 2)]
        [InlineData("4113700", "<ResponsavelRetencao>1</ResponsavelRetencao>", "<Cpf>11144477735</Cpf>", "tt", "800,25", "", 2)]
        [InlineData("4113700", "<RegimeEspecialTributacao>5</RegimeEspecialTributacao>", "<Cpf>11144477735</Cpf>", "tf", "0,00", "", 2)]
        [InlineData("4113700", "<ResponsavelRetencao>1</ResponsavelRetencao>", "<Cpf>11144477735</Cpf>", "tt", "800,25", "", 2, "200.25")]
        [InlineData("4106902", "<ExigibilidadeISS>1</ExigibilidadeISS>", "<Cpf>11144477735</Cpf>", null, null, null, 0)]
        public void Londrina_MapeiaEntradaNoRps(string municipio, string servico, string tomador, string situacao, string baseCalculo, string retencao, int tipoTomador, string deducoes = "200,25")
        {
            // The previous culture is restored in finally because the thread may go on to run
            // other tests.
            var cultura = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                // Replacing "200,25" with deducoes lets the row with "200.25" try a dot decimal.
                string retorno = Executar(new Londrina_NFSe().Gerar, "rps", NovoRps(RpsLondrina).Replace("{MUN}", municipio).Replace("{SERVICO}", servico).Replace("{TOMADOR}", tomador)
                    .Replace("200,25", deducoes));
                // Only the 4106902 row has a null situacao.
                if (situacao == null)
                {
                    // Fora de 4113700 o código numérico vai como veio, e o serviço o recusa.
                    Assert.Equal("22", Campo(retorno, "cStat"));
                    Assert.Contains("'1'", Campo(retorno, "xMotivo"));
                    return;
                }
                Assert.Equal("1", Campo(retorno, "cStat"));
                // The note is read back with Consultar through the machine proxy; the reply shows
                // what Londrina_NFSe stored.
                ComProxyDaMaquina(() => retorno = Executar(new Londrina_NFSe().Consultar, "consulta", PedidoLondrina.Replace("{NOTA}", Campo(retorno, "nNota"))));
                // The stored values are in pt-BR form: 1000.50 comes back as "1000,50" and 5.00 as
                // "5,00".
                Assert.Equal("1000,50", Campo(retorno, "valor"));
                Assert.Equal("5,00", Campo(retorno, "aliquota"));
                Assert.Equal(situacao, Campo(retorno, "situacao"));
                // For the first row, base = 1000.50 − 200.25 = 800.25, shown as "800,25" with
                // either decimal separator in the input, and ValorIss 40.01 gives retencao_iss
                // "40,01". Rows expecting "0,00" have no taxable base.
                Assert.Equal(baseCalculo, Campo(retorno, "base"));
                Assert.Equal(retencao, Campo(retorno, "retencao_iss"));
                Assert.Equal(tipoTomador.ToString(), Campo(retorno, "tomador_tipo"));
            }
            finally { Thread.CurrentThread.CurrentCulture = cultura; }
        }

        [Fact]
        public void Funcoes_NomeMoverAnoMesProxy()
        {
            // The extension match ignores case: ".XML" is stripped when ".xml" is given.
            Assert.Equal("nota-01", Funcoes.ExtrairNomeArq(pasta + "\\nota-01.XML", ".xml"));
            // A name that does not end in the given suffix throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => Funcoes.ExtrairNomeArq(pasta + "\\a.xml", "-ret.xml"));

            string origem = Path.Combine(pasta, "origem.xml"), destino = Path.Combine(pasta, "temporario", "destino.xml");
            File.WriteAllText(origem, "novo");
            File.WriteAllText(destino, "antigo");
            // Move replaces an existing destination: "antigo" is overwritten with "novo" and the
            // source is gone.
            Funcoes.Move(origem, destino);
            Assert.False(File.Exists(origem));
            Assert.Equal("novo", File.ReadAllText(destino));

            // O motivo e o link vão como texto no -ret.xml.
            File.WriteAllText(origem, "");
            // The motive contains <, > and &, and the link contains & in its query. Both must come
            // back unchanged from the parsed -ret.xml, so resposta_xml escapes them.
            Funcoes.resposta_xml(2, "E1", 0, "", pasta, origem, "Valor <0> & recusado", DateTime.Now, "https://nfse/imprimir?nota=1&codigo=2", " ");
            Assert.Equal("Valor <0> & recusado", Campo(File.ReadAllText(Path.Combine(pasta, "retorno", "origem-ret.xml")), "xMotivo"));
            Assert.Equal("https://nfse/imprimir?nota=1&codigo=2", Campo(File.ReadAllText(Path.Combine(pasta, "retorno", "origem-ret.xml")), "xLink"));

            // Year padded to four digits, then month padded to two: year 2024 with month 12 gives
            // "202412", and year 987 with month 3 gives "098703".
            Assert.Equal("202412", Funcoes.AnoMesSalvo(new DateTime(2024, 12, 31)));
            Assert.Equal("098703", Funcoes.AnoMesSalvo(new DateTime(987, 3, 5)));

            var semUsuario = Funcoes.Proxy.DefinirProxy("127.0.0.1", " ", "x", 3128);
            Assert.Equal(new Uri("http://127.0.0.1:3128/"), semUsuario.Address);
            Assert.Null(semUsuario.Credentials);
            // When a user is given, the credentials are a NetworkCredential carrying that name and
            // password.
            var comUsuario = (NetworkCredential)Funcoes.Proxy.DefinirProxy("proxy.empresa", "joao", "segredo", 8080).Credentials;
            Assert.Equal("joao", comUsuario.UserName);
            Assert.Equal("segredo", comUsuario.Password);
        }
    }
}
