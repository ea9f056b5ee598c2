// Substituto (stubs/): o web service de NFS-e de Curitiba (ABRASF 1.0), ambiente de testes
// (pilotoisscuritiba.curitiba.pr.gov.br/nfse_ws/nfsews.asmx), operação RecepcionarXml(metodo, xml)
// com os métodos RecepcionarLoteRps, ConsultarLoteRps, ConsultarNfse e CancelarNfse. Confere as
// assinaturas, numera e guarda as notas, cancela e consulta o que guardou.
using System;
using System.Text;
using System.Xml;

namespace ServicosGoverno.Nfse
{
    /// <summary>
    /// Responder unwraps the RecepcionarXml call, and Executar parses the inner XML, checks the
    /// signature only for reception and cancellation, then dispatches by method name. Errors come
    /// back as ABRASF error messages under the method's response root, and the whole result is
    /// escaped into RecepcionarXmlResult. Notes live in this instance's Notas.
    /// </summary>
    public class Curitiba : IServico
    {
        const string Ns = "http://isscuritiba.curitiba.pr.gov.br/iss/nfse.xsd";
        readonly Notas notas = new Notas();

        public bool Atende(Requisicao requisicao)
        {
            return requisicao.Host == "pilotoisscuritiba.curitiba.pr.gov.br" && requisicao.Caminho.ToLower() == "/nfse_ws/nfsews.asmx";
        }

        public void Responder(Requisicao requisicao, Resposta resposta)
        {
            var operacao = Soap.Operacao(requisicao);
            string metodo = Soap.Texto(operacao, "metodo");
            string resultado = Executar(metodo, Soap.Texto(operacao, "xml"));
            resposta.Texto(Soap.Envelope("<RecepcionarXmlResponse xmlns=\"http://www.e-governeapps2.com.br/\"><RecepcionarXmlResult>"
                + Soap.Escapar(resultado) + "</RecepcionarXmlResult></RecepcionarXmlResponse>"));
        }

        string Executar(string metodo, string xml)
        {
            string raiz = metodo == "RecepcionarLoteRps" ? "EnviarLoteRpsResposta" : metodo + "Resposta";
            var documento = Abrasf.Ler(xml);
            if (documento == null) return Abrasf.Erro(raiz, Ns, "E160", "Arquivo em desacordo com o XML Schema", "Envie um XML bem formado");
            string erro;
            if ((metodo == "RecepcionarLoteRps" || metodo == "CancelarNfse") && !Assinatura.Valida(documento, out erro))
                return Abrasf.Erro(raiz, Ns, "E505", erro, "Assine a mensagem com o certificado do prestador");
            switch (metodo)
            {
                case "RecepcionarLoteRps": return Receber(documento, raiz);
                case "ConsultarLoteRps": return Consultar(documento, raiz, true);
                case "ConsultarNfse": return Consultar(documento, raiz, false);
                case "CancelarNfse": return Cancelar(documento, raiz);
            }
            return Abrasf.Erro(raiz, Ns, "E999", "Método não reconhecido: " + metodo, "Use RecepcionarLoteRps, ConsultarLoteRps, ConsultarNfse ou CancelarNfse");
        }

        string Receber(XmlDocument documento, string raiz)
        {
            var lote = (XmlElement)documento.GetElementsByTagName("LoteRps")[0];
            var rpss = documento.GetElementsByTagName("InfRps");
            if (lote == null || rpss.Count == 0) return Abrasf.Erro(raiz, Ns, "E160", "Lote sem RPS", "Informe o LoteRps com ao menos um Rps");
            string cnpj = Abrasf.Valor(lote, "Cnpj");
            foreach (XmlElement rps in rpss)
                if (notas.RpsJaInformado(cnpj, Abrasf.Valor(rps, "Numero"), Abrasf.Valor(rps, "Serie")))
                    return Abrasf.Erro(raiz, Ns, "E10", "RPS já informado: " + Abrasf.Valor(rps, "Numero"), "Envie um RPS com número ainda não usado");
            string protocolo = notas.NovoProtocolo();
            // Each RPS becomes a note at reception, so ConsultarLoteRps finds them at once; ABRASF
            // 1.0 lot reception is asynchronous, so the real service can answer that the lot is
            // not yet processed.
            foreach (XmlElement rps in rpss)
            {
                var nota = notas.Emitir(cnpj, Abrasf.Valor(lote, "InscricaoMunicipal"), Abrasf.Valor(rps, "Numero"), Abrasf.Valor(rps, "Serie"));
                nota.Protocolo = protocolo;
                nota.Declaracao = rps.OuterXml;
            }
            return "<" + raiz + " xmlns=\"" + Ns + "\"><NumeroLote>" + Abrasf.Valor(lote, "NumeroLote") + "</NumeroLote><DataRecebimento>"
                + DateTime.Now.ToString("s") + "</DataRecebimento><Protocolo>" + protocolo + "</Protocolo></" + raiz + ">";
        }

        string Consultar(XmlDocument documento, string raiz, bool porProtocolo)
        {
            string cnpj = Abrasf.Valor(documento, "Cnpj"), protocolo = Abrasf.Valor(documento, "Protocolo");
            int numero = Abrasf.Inteiro(documento, "NumeroNfse");
            var lista = notas.Lista.FindAll(n => n.Cnpj == cnpj && (porProtocolo ? n.Protocolo == protocolo : numero == 0 || n.Numero == numero));
            if (lista.Count == 0)
                return porProtocolo ? Abrasf.Erro(raiz, Ns, "E86", "Número do protocolo de recebimento do lote inexistente para o prestador", "Confira o Protocolo e o Cnpj")
                    : Abrasf.Erro(raiz, Ns, "E78", "Nenhuma NFS-e encontrada para o prestador", "Confira o NumeroNfse e o Cnpj");
            var texto = new StringBuilder("<" + raiz + " xmlns=\"" + Ns + "\"><ListaNfse>");
            foreach (var nota in lista)
            {
                texto.Append("<CompNfse><Nfse><InfNfse Id=\"nfse" + nota.Numero + "\"><Numero>" + nota.Numero + "</Numero><CodigoVerificacao>"
                    + nota.CodigoVerificacao + "</CodigoVerificacao><DataEmissao>" + nota.DataEmissao.ToString("s") + "</DataEmissao>"
                    + "<IdentificacaoRps><Numero>" + nota.RpsNumero + "</Numero><Serie>" + Soap.Escapar(nota.RpsSerie) + "</Serie><Tipo>1</Tipo></IdentificacaoRps>"
                    + "<PrestadorServico><IdentificacaoPrestador><Cnpj>" + nota.Cnpj + "</Cnpj><InscricaoMunicipal>" + nota.InscricaoMunicipal
                    + "</InscricaoMunicipal></IdentificacaoPrestador></PrestadorServico>" + nota.Declaracao + "</InfNfse></Nfse>");
                if (nota.Cancelamento != null)
                    texto.Append("<NfseCancelamento><Confirmacao><Pedido>" + nota.PedidoCancelamento + "</Pedido><DataHoraCancelamento>"
                        + nota.Cancelamento.Value.ToString("s") + "</DataHoraCancelamento></Confirmacao></NfseCancelamento>");
                texto.Append("</CompNfse>");
            }
            return texto.Append("</ListaNfse></" + raiz + ">").ToString();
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
            return "<" + raiz + " xmlns=\"" + Ns + "\"><Cancelamento><Confirmacao Id=\"canc" + nota.Numero + "\"><Pedido>" + pedido.OuterXml
                + "</Pedido><DataHoraCancelamento>" + nota.Cancelamento.Value.ToString("s") + "</DataHoraCancelamento></Confirmacao></Cancelamento></" + raiz + ">";
        }
    }
}
