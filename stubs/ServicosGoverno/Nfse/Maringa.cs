// Substituto (stubs/): o web service de NFS-e de Maringá (ABRASF 2.0), ambiente de testes
// (isseteste.maringa.pr.gov.br/ws/), operações EnviarLoteRpsSincrono, CancelarNfse e
// ConsultarNfseFaixa, cada uma com o XML da mensagem em texto. Confere as assinaturas, numera e
// guarda as notas, cancela e consulta o que guardou.
using System;
using System.Text;
using System.Xml;

namespace ServicosGoverno.Nfse
{
    /// <summary>
    /// Answers the three operations from notes kept in memory by a Notas list, so every issued or
    /// cancelled NFS-e is lost when the process ends and numbering starts again at 1, unlike the
    /// real municipal service, which keeps its notes.
    /// </summary>
    public class Maringa : IServico
    {
        const string Ns = "http://www.abrasf.org.br/nfse.xsd";
        readonly Notas notas = new Notas();

        public bool Atende(Requisicao requisicao)
        {
            return requisicao.Host == "isseteste.maringa.pr.gov.br" && requisicao.Caminho.StartsWith("/ws");
        }

        public void Responder(Requisicao requisicao, Resposta resposta)
        {
            var operacao = Soap.Operacao(requisicao);
            string nome = operacao.LocalName, raiz = nome + "Resposta", resultado;
            var documento = Abrasf.Ler(Soap.Texto(operacao, "xml"));
            string erro;
            if (documento == null)
                resultado = Abrasf.Erro(raiz, Ns, "E160", "Arquivo em desacordo com o XML Schema", "Envie um XML bem formado");
            else if (nome != "ConsultarNfseFaixa" && !Assinatura.Valida(documento, out erro))
                resultado = Abrasf.Erro(raiz, Ns, "E505", erro, "Assine a mensagem com o certificado do prestador");
            else if (nome == "EnviarLoteRpsSincrono") resultado = Receber(documento, raiz);
            else if (nome == "CancelarNfse") resultado = Cancelar(documento, raiz);
            else if (nome == "ConsultarNfseFaixa") resultado = Consultar(documento, raiz);
            else resultado = Abrasf.Erro(raiz, Ns, "E999", "Operação não atendida: " + nome, "Use EnviarLoteRpsSincrono, CancelarNfse ou ConsultarNfseFaixa");
            resposta.Texto(Soap.Envelope("<ns2:" + nome + "Response xmlns:ns2=\"http://nfse.abrasf.org.br\"><return>" + Soap.Escapar(resultado)
                + "</return></ns2:" + nome + "Response>"));
        }

        string Receber(XmlDocument documento, string raiz)
        {
            var lote = (XmlElement)documento.GetElementsByTagName("LoteRps")[0];
            var declaracoes = documento.GetElementsByTagName("InfDeclaracaoPrestacaoServico");
            if (lote == null || declaracoes.Count == 0) return Abrasf.Erro(raiz, Ns, "E160", "Lote sem RPS", "Informe o LoteRps com ao menos um Rps");
            string cnpj = Abrasf.Valor(lote, "Cnpj");
            foreach (XmlElement declaracao in declaracoes)
                if (notas.RpsJaInformado(cnpj, Abrasf.Valor(declaracao, "Numero"), Abrasf.Valor(declaracao, "Serie")))
                    return Abrasf.Erro(raiz, Ns, "E10", "RPS já informado: " + Abrasf.Valor(declaracao, "Numero"), "Envie um RPS com número ainda não usado");
            string protocolo = notas.NovoProtocolo();
            var texto = new StringBuilder("<" + raiz + " xmlns=\"" + Ns + "\"><NumeroLote>" + Abrasf.Valor(lote, "NumeroLote") + "</NumeroLote><DataRecebimento>"
                + DateTime.Now.ToString("s") + "</DataRecebimento><Protocolo>" + protocolo + "</Protocolo><ListaNfse>");
            foreach (XmlElement declaracao in declaracoes)
            {
                var nota = notas.Emitir(cnpj, Abrasf.Valor(lote, "InscricaoMunicipal"), Abrasf.Valor(declaracao, "Numero"), Abrasf.Valor(declaracao, "Serie"));
                nota.Protocolo = protocolo;
                nota.Declaracao = declaracao.OuterXml;
                texto.Append(CompNfse(nota));
            }
            return texto.Append("</ListaNfse></" + raiz + ">").ToString();
        }

        static string CompNfse(Nota nota)
        {
            string texto = "<CompNfse><Nfse><InfNfse Id=\"nfse" + nota.Numero + "\"><Numero>" + nota.Numero + "</Numero><CodigoVerificacao>"
                + nota.CodigoVerificacao + "</CodigoVerificacao><DataEmissao>" + nota.DataEmissao.ToString("s") + "</DataEmissao>"
                + "<PrestadorServico><IdentificacaoPrestador><CpfCnpj><Cnpj>" + nota.Cnpj + "</Cnpj></CpfCnpj><InscricaoMunicipal>" + nota.InscricaoMunicipal
                + "</InscricaoMunicipal></IdentificacaoPrestador></PrestadorServico><OrgaoGerador><CodigoMunicipio>4115200</CodigoMunicipio><Uf>PR</Uf></OrgaoGerador>"
                + "<DeclaracaoPrestacaoServico>" + nota.Declaracao + "</DeclaracaoPrestacaoServico></InfNfse></Nfse>";
            if (nota.Cancelamento != null) texto += "<NfseCancelamento>" + Confirmacao(nota) + "</NfseCancelamento>";
            return texto + "</CompNfse>";
        }

        static string Confirmacao(Nota nota)
        {
            return "<Confirmacao Id=\"canc" + nota.Numero + "\"><Pedido>" + nota.PedidoCancelamento + "</Pedido><DataHora>"
                + nota.Cancelamento.Value.ToString("s") + "</DataHora></Confirmacao>";
        }

        string Cancelar(XmlDocument documento, string raiz)
        {
            var pedido = (XmlElement)documento.GetElementsByTagName("InfPedidoCancelamento")[0];
            if (pedido == null) return Abrasf.Erro(raiz, Ns, "E160", "Pedido sem InfPedidoCancelamento", "Informe a NFS-e a cancelar");
            var nota = notas.Achar(Abrasf.Valor(pedido, "Cnpj"), Abrasf.Inteiro(pedido, "Numero"));
            if (nota == null) return Abrasf.Erro(raiz, Ns, "E78", "NFS-e " + Abrasf.Valor(pedido, "Numero") + " inexistente para o prestador", "Confira o Numero e o Cnpj");
            if (nota.Cancelamento != null) return Abrasf.Erro(raiz, Ns, "E79", "Essa NFS-e já está cancelada", "Nada a fazer");
            nota.Cancelamento = DateTime.Now;
            nota.PedidoCancelamento = pedido.OuterXml;
            return "<" + raiz + " xmlns=\"" + Ns + "\"><RetCancelamento><NfseCancelamento>" + Confirmacao(nota) + "</NfseCancelamento></RetCancelamento></" + raiz + ">";
        }

        string Consultar(XmlDocument documento, string raiz)
        {
            string cnpj = Abrasf.Valor(documento, "Cnpj");
            int inicial = Abrasf.Inteiro(documento, "NumeroNfseInicial"), final = Abrasf.Inteiro(documento, "NumeroNfseFinal");
            if (final == 0) final = inicial;
            var lista = notas.Lista.FindAll(n => n.Cnpj == cnpj && n.Numero >= inicial && n.Numero <= final);
            if (lista.Count == 0) return Abrasf.Erro(raiz, Ns, "E78", "Nenhuma NFS-e na faixa " + inicial + " a " + final + " para o prestador", "Confira a Faixa e o Cnpj");
            var texto = new StringBuilder("<" + raiz + " xmlns=\"" + Ns + "\"><ListaNfse>");
            foreach (var nota in lista) texto.Append(CompNfse(nota));
            return texto.Append("</ListaNfse></" + raiz + ">").ToString();
        }
    }
}
