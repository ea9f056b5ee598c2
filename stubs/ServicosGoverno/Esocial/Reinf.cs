// Substituto (stubs/): os serviços da EFD-Reinf, em pré-produção e produção: os SOAP de
// *.receita.fazenda.gov.br (RecepcaoLoteReinf.ReceberLoteEventos, leiaute 1.05, e
// ConsultasReinf.ConsultaResultadoFechamento2099) e os REST assíncronos de *.receita.economia.gov.br
// (POST /recepcao/lotes, GET /consulta/lotes/<protocolo>, leiaute 2.01). Confere a assinatura de cada
// evento, dá protocolos e recibos, guarda os eventos por contribuinte e período, fecha (R-2099) e reabre
// (R-2098) os períodos e responde as consultas do que recebeu.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using ServicosGoverno.Nfse;
using E = ServicosGoverno.Esocial.Esocial;

namespace ServicosGoverno.Esocial
{
    /// <summary>
    /// Responder sends hosts ending in .economia.gov.br to Assincrono and the others to the SOAP
    /// operations. Both reception paths run each event through Processar, which checks it against
    /// the shared list of accepted events and the map of closed periods and builds its return XML.
    /// One counter, numero, feeds protocols, receipts and return ids, so they all advance from the
    /// same sequence. All of this state lives only in this instance's fields.
    /// </summary>
    public class Reinf : IServico
    {
        class Evento { public string Id, NrInsc, PerApur, TpEv, Protocolo, Recibo, Retorno; public bool Aceito; }
        class Lote { public string Protocolo, Contribuinte; public DateTime Recepcao; public List<Evento> Eventos = new List<Evento>(); }

        static readonly Dictionary<string, string> tipos = new Dictionary<string, string> {
            { "evtInfoContri", "1000" }, { "evtTabProcesso", "1070" }, { "evtServTom", "2010" }, { "evtServPrest", "2020" }, { "evtAssocDespRec", "2030" },
            { "evtAssocDespRep", "2040" }, { "evtComProd", "2050" }, { "evtAqProd", "2055" }, { "evtCPRB", "2060" }, { "evtPgtosDivs", "2070" },
            { "evtReabreEvPer", "2098" }, { "evtFechaEvPer", "2099" }, { "evtEspDesportivo", "3010" }, { "evtExclusao", "9000" } };
        readonly List<Evento> eventos = new List<Evento>();
        readonly Dictionary<string, Lote> lotes = new Dictionary<string, Lote>();
        /// <summary>Os períodos fechados: "nrInsc perApur" -> o R-2099 aceito.</summary>
        readonly Dictionary<string, Evento> fechados = new Dictionary<string, Evento>();
        long numero;

        public bool Atende(Requisicao r)
        {
            return r.Host.EndsWith("reinf.receita.fazenda.gov.br") && r.Caminho.EndsWith(".svc")
                || r.Host.EndsWith("reinf.receita.economia.gov.br") && (r.Caminho == "/recepcao/lotes" || r.Caminho.StartsWith("/consulta/lotes/"));
        }

        public void Responder(Requisicao r, Resposta s)
        {
            // Any client certificate passes here, since only its presence is checked; the real
            // service also requires a valid ICP-Brasil certificate, which this stub never
            // verifies.
            if (r.CertificadoCliente == null) { s.Status = 403; s.Texto("Certificado digital do cliente não apresentado", "text/plain"); return; }
            string tpAmb = r.Host.StartsWith("pre") ? "2" : "1";
            if (r.Host.EndsWith(".economia.gov.br")) { Assincrono(r, s, tpAmb); return; }
            XmlElement operacao = Soap.Operacao(r);
            string resultado;
            if (operacao.LocalName == "ReceberLoteEventos") resultado = Receber(E.Filho(E.Filho(operacao)), tpAmb);
            else if (operacao.LocalName == "ConsultaResultadoFechamento2099")
                resultado = Fechamento(Soap.Texto(operacao, "numeroInscricaoContribuinte"), Soap.Texto(operacao, "numeroProtocoloFechamento"));
            else throw new Exception("Operação não atendida: " + operacao.LocalName);
            s.Texto(Soap.Envelope("<" + operacao.LocalName + "Response xmlns=\"http://sped.fazenda.gov.br/\"><" + operacao.LocalName + "Result>"
                + resultado + "</" + operacao.LocalName + "Result></" + operacao.LocalName + "Response>"));
        }

        /// <summary>Leiaute 1.05: o lote é processado na recepção e a resposta traz o retorno de cada evento.</summary>
        string Receber(XmlElement mensagem, string tpAmb)
        {
            var lote = new Lote { Recepcao = DateTime.Now, Protocolo = Protocolo(tpAmb) };
            foreach (XmlElement evento in Eventos(mensagem, "loteEventos")) lote.Eventos.Add(Processar(evento, lote, "", "1_05_01", tpAmb));
            string status = lote.Eventos.Count == 0 ? "<cdStatus>2</cdStatus><descRetorno>Lote sem eventos.</descRetorno>"
                : lote.Eventos.All(e => e.Aceito) ? "<cdStatus>0</cdStatus><descRetorno>SUCESSO</descRetorno>" : "<cdStatus>1</cdStatus><descRetorno>Lote com eventos rejeitados.</descRetorno>";
            return "<Reinf xmlns=\"http://www.reinf.esocial.gov.br/schemas/retornoLoteEventos/v1_05_01\"><retornoLoteEventos><status>" + status
                + "</status><retornoEventos>" + string.Concat(lote.Eventos.Select(e => "<evento id=\"" + e.Id + "\">" + e.Retorno + "</evento>")) + "</retornoEventos></retornoLoteEventos></Reinf>";
        }

        /// <summary>O resultado (R-5011) do fechamento do contribuinte com o protocolo dado.</summary>
        string Fechamento(string nrInsc, string protocolo)
        {
            var fechamento = fechados.Values.FirstOrDefault(f => f.Protocolo == protocolo && f.NrInsc == nrInsc);
            string status = fechamento == null ? "<cdStatus>1</cdStatus><descRetorno>Nenhum fechamento do contribuinte " + nrInsc + " com o protocolo " + Soap.Escapar(protocolo) + ".</descRetorno>"
                : "<cdStatus>0</cdStatus><descRetorno>SUCESSO</descRetorno>";
            return "<Reinf xmlns=\"http://www.reinf.esocial.gov.br/schemas/retornoConsultaFechamento/v1_05_01\"><retornoConsulta><status>" + status + "</status>"
                + (fechamento == null ? "" : "<retornoEventos><evento id=\"" + fechamento.Id + "\">" + fechamento.Retorno + "</evento></retornoEventos>") + "</retornoConsulta></Reinf>";
        }

        /// <summary>Leiaute 2.01: POST recebe o lote e dá o protocolo; GET do protocolo devolve o lote processado.</summary>
        void Assincrono(Requisicao r, Resposta s, string tpAmb)
        {
            string corpo, contribuinte = "";
            Lote lote = null;
            if (r.Metodo == "POST")
            {
                var documento = Abrasf.Ler(r.Texto);
                var envio = documento == null ? null : E.Elemento(documento.DocumentElement, "envioLoteEventos");
                var recebidos = Eventos(envio, "eventos");
                contribuinte = E.Xml(envio, "ideContribuinte");
                if (recebidos.Count == 0 || recebidos.Count > 50)
                {
                    s.Status = 422;
                    corpo = Status(7, "Lote não recebido: " + (envio == null ? "XML sem envioLoteEventos." : "o lote deve ter de 1 a 50 eventos."));
                }
                else
                {
                    // The events are processed during the POST itself, so a GET right after
                    // already finds the final result; the real service processes lots
                    // asynchronously after receipt, so its consultation can still report a lot in
                    // processing.
                    lote = new Lote { Recepcao = DateTime.Now, Protocolo = Protocolo(tpAmb), Contribuinte = contribuinte };
                    foreach (XmlElement evento in recebidos) lote.Eventos.Add(Processar(evento, lote, E.Valor(envio, "nrInsc"), "2_01_02", tpAmb));
                    lotes[lote.Protocolo] = lote;
                    s.Status = 201;
                    corpo = Status(1, "Lote recebido com sucesso.") + Recepcao(lote);
                }
            }
            else
            {
                string protocolo = Uri.UnescapeDataString(r.Caminho.Substring("/consulta/lotes/".Length));
                if (!lotes.TryGetValue(protocolo, out lote)) { s.Status = 404; corpo = Status(7, "Protocolo " + protocolo + " não encontrado."); }
                else
                {
                    contribuinte = lote.Contribuinte;
                    corpo = (lote.Eventos.All(e => e.Aceito) ? Status(2, "Lote processado com sucesso.") : Status(3, "Lote processado com ocorrências.")) + Recepcao(lote)
                        + "<retornoEventos>" + string.Concat(lote.Eventos.Select(e => "<evento Id=\"" + e.Id + "\"><retornoEvento>" + e.Retorno + "</retornoEvento></evento>")) + "</retornoEventos>";
                }
            }
            s.Texto("<?xml version=\"1.0\" encoding=\"utf-8\"?><Reinf xmlns=\"http://www.reinf.esocial.gov.br/schemas/retornoLoteEventosAssincrono/v1_00_00\"><retornoLoteEventosAssincrono>"
                + contribuinte + corpo + "</retornoLoteEventosAssincrono></Reinf>", "application/xml; charset=utf-8");
        }

        /// <summary>Confere o evento e as regras do período; o aceito ganha recibo e fica guardado. O retorno é o R-5001 (ou o R-5011 do fechamento).</summary>
        Evento Processar(XmlElement evento, Lote lote, string nrInscLote, string versao, string tpAmb)
        {
            XmlElement interno = E.Filho(evento), corpo = E.Filho(interno);
            var e = new Evento { Id = evento.HasAttribute("Id") ? evento.GetAttribute("Id") : evento.GetAttribute("id"), Protocolo = lote.Protocolo };
            string erro = null, codigo = "MS0030", tipo;
            if (corpo == null) erro = "Evento vazio.";
            else
            {
                var documento = new XmlDocument { PreserveWhitespace = true };
                documento.LoadXml(interno.OuterXml);
                e.NrInsc = E.Valor(E.Elemento(corpo, "ideContri"), "nrInsc");
                e.PerApur = E.Valor(E.Elemento(corpo, "ideEvento"), "perApur");
                e.TpEv = tipos.TryGetValue(corpo.LocalName, out tipo) ? tipo : "";
                string chave = e.NrInsc + " " + e.PerApur;
                // Events are not validated against the Reinf XML schemas, as the real service
                // does; only the signature, the event type, the id, the contributor, duplicate ids
                // and the period's open or closed state are checked.
                if (!Assinatura.Valida(documento, out erro)) codigo = "MS0017";
                else if (e.TpEv == "") erro = "Evento desconhecido: " + corpo.LocalName + ".";
                else if (corpo.GetAttribute("id") != e.Id) erro = "O id do evento difere do id informado no lote.";
                else if (nrInscLote != "" && e.NrInsc != nrInscLote) erro = "O contribuinte do evento difere do contribuinte do lote.";
                else if (eventos.Exists(x => x.Id == e.Id)) erro = "Evento já recebido com este id.";
                else if (e.TpEv == "2099" && fechados.ContainsKey(chave)) { erro = "O período " + e.PerApur + " já está fechado."; codigo = "MS1040"; }
                else if (e.TpEv == "2098" && !fechados.ContainsKey(chave)) { erro = "O período " + e.PerApur + " não está fechado."; codigo = "MS1041"; }
                else if (e.TpEv.StartsWith("2") && e.TpEv != "2098" && e.TpEv != "2099" && fechados.ContainsKey(chave)) { erro = "O período " + e.PerApur + " está fechado."; codigo = "MS1042"; }
                else erro = null;
                if (erro == null)
                {
                    e.Aceito = true;
                    e.Recibo = (++numero) + "-" + tpAmb + "-" + e.TpEv + "-" + DateTime.Now.ToString("yyMM") + "-" + numero;
                    if (e.TpEv == "2099") fechados[chave] = e;
                    if (e.TpEv == "2098") fechados.Remove(chave);
                    eventos.Add(e);
                }
            }
            bool fechamento = e.TpEv == "2099";
            string elemento = fechamento ? "evtTotalContrib" : "evtTotal", totais = "<nrRecArqBase>" + e.Recibo + "</nrRecArqBase>";
            if (fechamento && e.Aceito)
                totais += "<indExistInfo>" + (eventos.Exists(x => x.NrInsc == e.NrInsc && x.PerApur == e.PerApur && x.TpEv.StartsWith("2") && x.TpEv != "2098" && x.TpEv != "2099") ? 1 : 3) + "</indExistInfo>";
            e.Retorno = "<Reinf xmlns=\"http://www.reinf.esocial.gov.br/schemas/" + (fechamento ? "evt5011TotalContribuinte" : "evt5001TotalContribuinte") + "/v" + versao + "\"><"
                + elemento + " id=\"ID" + (++numero).ToString("D34") + "\"><ideEvento><perApur>" + e.PerApur + "</perApur></ideEvento>" + E.Xml(corpo, "ideContri")
                + "<ideRecRetorno><ideStatus>" + (erro == null ? "<cdRetorno>0</cdRetorno><descRetorno>SUCESSO</descRetorno>"
                    : "<cdRetorno>1</cdRetorno><descRetorno>ERRO</descRetorno><regOcorrs><tpOcorr>1</tpOcorr><codResp>" + codigo + "</codResp><dscResp>" + Soap.Escapar(erro) + "</dscResp></regOcorrs>")
                + "</ideStatus></ideRecRetorno><infoRecEv><nrProtEntr>" + (fechamento ? lote.Protocolo : "") + "</nrProtEntr><dhProcess>" + DateTime.Now.ToString("s") + "</dhProcess><tpEv>"
                + e.TpEv + "</tpEv><idEv>" + e.Id + "</idEv><hash>" + (interno == null ? "" : E.Hash(interno.OuterXml)) + "</hash></infoRecEv>"
                + (e.Aceito ? "<" + (fechamento ? "infoTotalContrib" : "infoTotal") + ">" + totais + "</" + (fechamento ? "infoTotalContrib" : "infoTotal") + ">" : "")
                + "</" + elemento + "></Reinf>";
            return e;
        }

        static List<XmlElement> Eventos(XmlElement mensagem, string nome)
        {
            var lista = new List<XmlElement>();
            var pai = E.Elemento(mensagem, nome);
            if (pai != null) foreach (XmlNode no in pai.ChildNodes) if (no is XmlElement) lista.Add((XmlElement)no);
            return lista;
        }

        string Protocolo(string tpAmb) { return tpAmb + "." + DateTime.Now.ToString("yyyyMM") + "." + (++numero).ToString("D10"); }

        static string Status(int codigo, string descricao)
        {
            return "<status><cdResposta>" + codigo + "</cdResposta><descResposta>" + Soap.Escapar(descricao) + "</descResposta></status>";
        }

        static string Recepcao(Lote lote)
        {
            return "<dadosRecepcaoLote><dhRecepcao>" + lote.Recepcao.ToString("s") + "</dhRecepcao><versaoAplicativoRecepcao>1.0</versaoAplicativoRecepcao><protocoloEntrega>"
                + lote.Protocolo + "</protocoloEntrega></dadosRecepcaoLote>";
        }
    }
}
