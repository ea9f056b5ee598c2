/*
 * Exercises the EFD-Reinf entry points of Dll_esocial. Each test writes event XML into its working
 * folder with Gravar and sends it either directly or through Hospedeiro, which takes the operation
 * name and every argument as text. It then checks which folder the -ret.xml and the sent batch
 * land in, and reads return codes out of them with Campo. Success sends the batch to Backup and
 * refusal leaves it in temporario, so folder placement is asserted together with the codes. The
 * consults reuse protocol numbers returned by earlier sends in the same test.
 */
using System;
using System.IO;
using Peltedor;
using Xunit;
using static Testes.Peltedor.EsocialTeste;

namespace Testes.Peltedor
{
    /// <summary>EFD-Reinf: o leiaute 1.05 pelo SOAP (fechamento R-2099 e a sua consulta) e o 2.01 pelo REST assíncrono.</summary>
    public class ReinfTeste
    {
        readonly Dll_esocial dll = new Dll_esocial();
        readonly string ccaminho = Pasta();
        // Um contribuinte novo a cada teste: o serviço guarda os períodos que já foram fechados.
        readonly string nrInsc = "9" + (Guid.NewGuid().GetHashCode() & 0xFFFFFF).ToString("D7").Substring(0, 7);
        /// <summary>
        /// The CNPJ is the 8-character nrInsc plus a fixed six-digit suffix, 14 characters in all.
        /// nrInsc masks the hash to 0..16777215, pads it to at least 7 digits and keeps the first
        /// 7. For example 123 becomes "0000123", then "90000123", then "90000123000191"; 16777215
        /// becomes "1677721", then "91677721".
        /// </summary>
        string Cnpj { get { return nrInsc + "000191"; } }

        /// <summary>
        /// Builds an R-2099 closing event (v1_05_01) for this taxpayer, with every movement flag
        /// set to N, and writes it with Gravar under nome. perApur is inserted as given, so
        /// "janeiro/2024" reaches the validator unchanged.
        /// </summary>
        string Fechamento(string nome, string perApur = "2024-01")
        {
            return Gravar(ccaminho, nome, "<Reinf xmlns=\"http://www.reinf.esocial.gov.br/schemas/evtFechamento/v1_05_01\"><evtFechaEvPer id=\"" + NovoId(nrInsc)
                + "\"><ideEvento><perApur>" + perApur + "</perApur><tpAmb>2</tpAmb><procEmi>1</procEmi><verProc>1.0</verProc></ideEvento><ideContri><tpInsc>1</tpInsc><nrInsc>"
                + nrInsc + "</nrInsc></ideContri><infoFech><evtServTm>N</evtServTm><evtServPr>N</evtServPr><evtAssDespRec>N</evtAssDespRec><evtAssDespRep>N</evtAssDespRep>"
                + "<evtComProd>N</evtComProd><evtCPRB>N</evtCPRB><evtPgtos>N</evtPgtos></infoFech></evtFechaEvPer></Reinf>");
        }

        [Fact]
        public void FecharPeriodoEConsultarFechamento()
        {
            // Environment "2" goes as text here, where the direct calls pass the int 2.
            string retorno = Hospedeiro("EnvLotereinf", "2", Fechamento("r2099"), ccaminho, Cnpj, "1", "1", nrInsc, "1", Cnpj, "evtFechaEvPer", Pfx, "seltara");
            // The value returned is the path of the -ret.xml, named after the input plus
            // "-envLote-ret.xml" and placed in retorno.
            Assert.Equal(Devolvido(ccaminho, "retorno", "r2099-envLote-ret.xml"), retorno);
            Assert.Equal("0", Campo(retorno, "cdRetorno"));
            Assert.True(File.Exists(Devolvido(ccaminho, Backup, "r2099-envLote.xml")));
            // The protocol is kept for the consult loop below, where the service must recognise
            // it.
            string protocolo = Campo(retorno, "nrProtEntr");

            // O mesmo período outra vez: recusado, o lote fica em temporario.
            retorno = Hospedeiro("EnvLotereinf", "2", Fechamento("repetido"), ccaminho, Cnpj, "1", "1", nrInsc, "1", Cnpj, "evtFechaEvPer", Pfx, "seltara");
            // Refusal depends on nrInsc being new to this test; with a reused taxpayer the first
            // send would already be refused.
            Assert.Equal("1", Campo(retorno, "cdRetorno"));
            Assert.True(File.Exists(Devolvido(ccaminho, "temporario", "repetido-envLote.xml")));

            // A consulta do fechamento (SOAP) vai a backup com cdStatus 0; a de um protocolo desconhecido, a temporario.
            foreach (string[] caso in new[] { new[] { protocolo, Backup, "0" }, new[] { "2.000000.0", "temporario", "1" } })
            {
                // Both cases write the consult under the name "fechamento", so the second
                // iteration replaces the first input.
                string consulta = Gravar(ccaminho, "fechamento", "<Reinf><consultaLoteEventos><protocoloEnvio>" + caso[0] + "</protocoloEnvio></consultaLoteEventos></Reinf>");
                retorno = dll.ConsLoteReinf(2, consulta, ccaminho, Cnpj, Pfx, "seltara");
                Assert.Equal(Devolvido(ccaminho, caso[1], "fechamento-ret.xml"), retorno);
                // cdStatus is 0 for the stored protocol and 1 for the made-up "2.000000.0".
                Assert.Equal(caso[2], Campo(retorno, "cdStatus"));
            }
        }

        /// <summary>Evento fora do schema: o texto do validador no -ret.xml; sem o envelope Reinf a assinatura falha. Nada é enviado.</summary>
        [Fact]
        public void EventoQueNaoPassaNoSchemaOuNaAssinatura()
        {
            string retorno = Hospedeiro("EnvLotereinf", "2", Fechamento("invalido", "janeiro/2024"), ccaminho, Cnpj, "1", "1", nrInsc, "1", Cnpj, "evtFechaEvPer", Pfx, "seltara");
            Assert.Equal(Devolvido(ccaminho, "retorno", "invalido-ret.xml"), retorno);
            // retorno is a file path, so its contents are read before the check.
            Assert.Contains("perApur", File.ReadAllText(retorno));
            // O R-2055 tem o seu schema (que não vem com o Peltedor), não o dos totalizadores.
            string r2055 = Gravar(ccaminho, "r2055", "<Reinf xmlns=\"http://www.reinf.esocial.gov.br/schemas/evtAqProd/v1_05_01\"><evtAqProd id=\"" + NovoId(nrInsc) + "\"/></Reinf>");
            // The empty evtAqProd fails validation, and the message must name the acquisition xsd,
            // showing the event is checked against its own schema.
            retorno = Hospedeiro("EnvLotereinf", "2", r2055, ccaminho, Cnpj, "1", "1", nrInsc, "1", Cnpj, "evtAqProd", Pfx, "seltara");
            Assert.Contains("evtAquisicaoProdRural-v1_05_01.xsd", File.ReadAllText(retorno));

            // InnerXml of the root drops the Reinf element and keeps only evtFechaEvPer.
            string evento = Gravar(ccaminho, "semenvelope", Xml(Fechamento("r2099")).DocumentElement.InnerXml);
            retorno = dll.EnvLotereinf(2, evento, ccaminho, Cnpj, "1", "1", nrInsc, "1", Cnpj, "evtFechaEvPer", Pfx, "seltara");
            Assert.Equal(Devolvido(ccaminho, "retorno", "semenvelope-ret.xml"), retorno);
            Assert.Equal("Assinatura: 1", File.ReadAllText(retorno));
            // esocial/envio staying empty is how the test sees that nothing was sent after the
            // signing failure.
            Assert.Empty(Directory.GetFiles(Path.Combine(ccaminho, "esocial", "envio")));
        }

        [Fact]
        public void EnviarEConsultarLoteAssincrono()
        {
            // Layout v2_01_02 takes the asynchronous REST path instead of the SOAP one used by
            // v1_05_01.
            string r1000 = Gravar(ccaminho, "r1000", "<Reinf xmlns=\"http://www.reinf.esocial.gov.br/schemas/evtInfoContribuinte/v2_01_02\"><evtInfoContri id=\"" + NovoId(nrInsc)
                + "\"><ideEvento><tpAmb>2</tpAmb><procEmi>1</procEmi><verProc>1.0</verProc></ideEvento><ideContri><tpInsc>1</tpInsc><nrInsc>" + nrInsc + "</nrInsc></ideContri>"
                + "<infoContri><inclusao><idePeriodo><iniValid>2024-01</iniValid></idePeriodo><infoCadastro><classTrib>99</classTrib></infoCadastro></inclusao></infoContri></evtInfoContri></Reinf>");
            string retorno = Hospedeiro("EnvLotereinf", "2", r1000, ccaminho, Cnpj, "1", "1", nrInsc, "1", Cnpj, "evtInfoContri", Pfx, "seltara");
            Assert.Equal(Devolvido(ccaminho, "retorno", "r1000-envLote-ret.xml"), retorno);
            Assert.Equal("1", Campo(retorno, "cdResposta"));
            // O envelope assíncrono leva a raiz do CNPJ; cdResposta 1 (recebido) não é sucesso: o lote vai a temporario.
            Assert.Equal(nrInsc, Campo(Devolvido(ccaminho, "temporario", "r1000-envLote.xml"), "nrInsc"));

            string consulta = Gravar(ccaminho, "lote", "<Reinf><ConsultaLoteAssincrono><numeroProtocolo>" + Campo(retorno, "protocoloEntrega")
                + "</numeroProtocolo></ConsultaLoteAssincrono></Reinf>");
            retorno = Hospedeiro("ConsLoteReinf", "2", consulta, ccaminho, Cnpj, Pfx, "seltara");
            Assert.Equal(Devolvido(ccaminho, "temporario", "lote-ret.xml"), retorno);
            // The processed batch answers cdResposta 2 with cdRetorno 0, yet its -ret.xml is still
            // expected in temporario.
            Assert.Equal("2", Campo(retorno, "cdResposta"));
            Assert.Equal("0", Campo(retorno, "cdRetorno"));
        }
    }
}
