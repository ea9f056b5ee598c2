// Substituto (stubs/): os web services do eSocial para o empregador, em produção restrita e produção
// (webservices.*.esocial.gov.br/servicos/empregador/...): WsEnviarLoteEventos, WsConsultarLoteEventos e
// WsSolicitarDownloadEventos (por Id e por recibo). Confere a assinatura de cada evento, dá um protocolo
// a cada lote e o processa em recibos; responde a consulta do protocolo com o resultado e o recibo de
// cada evento e o download com o evento guardado.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using ServicosGoverno.Nfse;

namespace ServicosGoverno.Esocial
{
    public class Esocial : IServico
    {
        class Evento { public string Id, NrInsc, Xml, Recibo, Retorno; }
        class Lote { public string Protocolo, TpAmb, Cabecalho; public DateTime Recepcao; public List<Evento> Eventos = new List<Evento>(); }

        /// <summary>
        /// Lots, events and the counter are held only in memory for as long as this object lives,
        /// so a new instance knows none of the protocols and receipts that the real eSocial would
        /// still answer for.
        /// </summary>
        readonly Dictionary<string, Lote> lotes = new Dictionary<string, Lote>();
        /// <summary>Os eventos aceitos, pelo Id e pelo número do recibo.</summary>
        readonly Dictionary<string, Evento> eventos = new Dictionary<string, Evento>();
        long numero;

        public bool Atende(Requisicao r)
        {
            return r.Host.EndsWith(".esocial.gov.br") && r.Caminho.StartsWith("/servicos/empregador/");
        }

        public void Responder(Requisicao r, Resposta s)
        {
            if (r.CertificadoCliente == null) { s.Status = 403; s.Texto("Certificado digital do cliente não apresentado", "text/plain"); return; }
            XmlElement operacao = Soap.Operacao(r);
            XmlElement mensagem = Filho(Filho(operacao));
            string tpAmb = r.Host.Contains(".producaorestrita.") ? "2" : "1", resultado;
            switch (operacao.LocalName)
            {
                case "EnviarLoteEventos": resultado = Enviar(mensagem, tpAmb); break;
                case "ConsultarLoteEventos": resultado = Consultar(mensagem); break;
                case "SolicitarDownloadEventosPorId": resultado = Baixar(mensagem, "id"); break;
                case "SolicitarDownloadEventosPorNrRecibo": resultado = Baixar(mensagem, "nrRec"); break;
                default: throw new Exception("Operação não atendida: " + operacao.LocalName);
            }
            s.Texto(Soap.Envelope("<" + operacao.LocalName + "Response xmlns=\"" + operacao.NamespaceURI + "\"><" + operacao.LocalName + "Result>"
                + resultado + "</" + operacao.LocalName + "Result></" + operacao.LocalName + "Response>"));
        }

        string Enviar(XmlElement mensagem, string tpAmb)
        {
            const string ns = "http://www.esocial.gov.br/schema/lote/eventos/envio/retornoEnvio/v1_1_0";
            XmlElement envio = Elemento(mensagem, "envioLoteEventos"), lista = Elemento(envio, "eventos");
            var recebidos = new List<XmlElement>();
            if (lista != null) foreach (XmlNode no in lista.ChildNodes) if (no is XmlElement) recebidos.Add((XmlElement)no);
            string grupo = envio == null ? "" : envio.GetAttribute("grupo");
            string erro = envio == null ? "falta envioLoteEventos" : recebidos.Count == 0 ? "lote sem eventos" : recebidos.Count > 50 ? "lote com mais de 50 eventos"
                : grupo != "1" && grupo != "2" && grupo != "3" ? "grupo de eventos inválido (" + grupo + ")" : null;
            var lote = new Lote { TpAmb = tpAmb, Recepcao = DateTime.Now, Cabecalho = Xml(envio, "ideEmpregador") + Xml(envio, "ideTransmissor") };
            if (erro != null) return Retorno(ns, "retornoEnvioLoteEventos", lote.Cabecalho + Status(401, "Lote Incorreto - " + erro + "."));
            lote.Protocolo = "1." + tpAmb + "." + DateTime.Now.ToString("yyyyMM") + "." + (++numero).ToString("D19");
            // Events are processed while the lot is being received, so a consultation right after
            // sending already has every result. The real eSocial processes lots later and answers
            // a consultation of a lot still in processing with a waiting status.
            foreach (XmlElement evento in recebidos) lote.Eventos.Add(Processar(evento, lote, Valor(Elemento(envio, "ideEmpregador"), "nrInsc")));
            lotes[lote.Protocolo] = lote;
            return Retorno(ns, "retornoEnvioLoteEventos", lote.Cabecalho + Status(201, "Lote Recebido com Sucesso.") + Recepcao(lote));
        }

        /// <summary>Valida o evento e, se está certo, dá-lhe um recibo e o guarda.</summary>
        Evento Processar(XmlElement evento, Lote lote, string nrInsc)
        {
            var e = new Evento { Id = evento.GetAttribute("Id") };
            XmlElement interno = Filho(evento), corpo = Filho(interno);
            string erro = null, codigo = "";
            if (corpo == null) { erro = "Evento vazio."; codigo = "101"; }
            else
            {
                var documento = new XmlDocument { PreserveWhitespace = true };
                documento.LoadXml(interno.OuterXml);
                e.Xml = interno.OuterXml;
                e.NrInsc = Valor(Elemento(corpo, "ideEmpregador"), "nrInsc");
                // Only the signature, the Id, the employer and an already received Id are checked
                // here, while the real eSocial also validates each event against its XSD schema
                // and its business rules.
                if (!Assinatura.Valida(documento, out erro)) codigo = "142";
                else if (corpo.GetAttribute("Id") != e.Id) { erro = "O Id do evento difere do Id informado no lote."; codigo = "103"; }
                else if (e.NrInsc != nrInsc) { erro = "O empregador do evento difere do empregador do lote."; codigo = "104"; }
                else if (eventos.ContainsKey(e.Id)) { erro = "Evento já recebido com este Id."; codigo = "105"; }
                else erro = null;
            }
            string processamento = erro == null ? "<cdResposta>201</cdResposta><descResposta>Sucesso.</descResposta>" : "<cdResposta>401</cdResposta><descResposta>Evento rejeitado.</descResposta>";
            processamento += "<versaoAppProcessamento>1.0</versaoAppProcessamento><dhProcessamento>" + DateTime.Now.ToString("s") + "</dhProcessamento>";
            if (erro != null)
                processamento += "<ocorrencias><ocorrencia><tipo>1</tipo><codigo>" + codigo + "</codigo><descricao>" + Soap.Escapar(erro) + "</descricao></ocorrencia></ocorrencias>";
            else
            {
                e.Recibo = "1." + lote.TpAmb + "." + (++numero).ToString("D19");
                eventos[e.Id] = eventos[e.Recibo] = e;
            }
            e.Retorno = "<eSocial xmlns=\"http://www.esocial.gov.br/schema/evt/retornoEvento/v1_2_1\"><retornoEvento Id=\"" + e.Id + "\">"
                + Xml(corpo, "ideEmpregador") + "<recepcao><tpAmb>" + lote.TpAmb + "</tpAmb><dhRecepcao>" + lote.Recepcao.ToString("s")
                + "</dhRecepcao><versaoAppRecepcao>1.0</versaoAppRecepcao><protocoloEnvioLote>" + lote.Protocolo + "</protocoloEnvioLote></recepcao><processamento>"
                + processamento + "</processamento>" + (e.Recibo == null ? "" : "<recibo><nrRecibo>" + e.Recibo + "</nrRecibo><hash>" + Hash(e.Xml) + "</hash></recibo>")
                + "</retornoEvento></eSocial>";
            return e;
        }

        string Consultar(XmlElement mensagem)
        {
            const string ns = "http://www.esocial.gov.br/schema/lote/eventos/envio/retornoProcessamento/v1_3_0";
            string protocolo = Valor(mensagem, "protocoloEnvio");
            Lote lote;
            if (!lotes.TryGetValue(protocolo, out lote))
                return Retorno(ns, "retornoProcessamentoLoteEventos", Status(501, "Solicitação de Consulta Incorreta - protocolo " + protocolo + " não encontrado."));
            var texto = new StringBuilder(lote.Cabecalho + Status(201, "Lote processado com sucesso.") + Recepcao(lote)
                + "<dadosProcessamentoLote><versaoAplicativoProcessamentoLote>1.0</versaoAplicativoProcessamentoLote></dadosProcessamentoLote><retornoEventos>");
            foreach (var e in lote.Eventos) texto.Append("<evento Id=\"" + e.Id + "\"><retornoEvento>" + e.Retorno + "</retornoEvento></evento>");
            return Retorno(ns, "retornoProcessamentoLoteEventos", texto + "</retornoEventos>");
        }

        /// <summary>O download: a solicitação assinada pede eventos do empregador pelo id ou pelo nrRec.</summary>
        string Baixar(XmlElement mensagem, string chave)
        {
            const string ns = "http://www.esocial.gov.br/schema/download/retornoSolicitacao/v1_0_0";
            string erro = "Solicitação vazia.";
            if (mensagem != null)
            {
                var documento = new XmlDocument { PreserveWhitespace = true };
                documento.LoadXml(mensagem.OuterXml);
                if (Assinatura.Valida(documento, out erro)) erro = null;
            }
            if (erro != null) return Retorno(ns, "download", Status(402, "Solicitação Incorreta - " + erro));
            string nrInsc = Valor(Elemento(mensagem, "ideEmpregador"), "nrInsc");
            var arquivos = new StringBuilder();
            foreach (XmlElement pedido in mensagem.GetElementsByTagName(chave))
            {
                Evento e;
                if (eventos.TryGetValue(pedido.InnerText.Trim(), out e) && e.NrInsc == nrInsc)
                    arquivos.Append("<arquivo><id>" + e.Id + "</id><nrRec>" + e.Recibo + "</nrRec><evt>" + e.Xml + "</evt><rec>" + e.Retorno + "</rec></arquivo>");
            }
            if (arquivos.Length == 0) return Retorno(ns, "download", Status(401, "Nenhum evento do empregador " + nrInsc + " encontrado para a solicitação."));
            return Retorno(ns, "download", Status(201, "Solicitação processada com sucesso.") + "<retornoSolicDownloadEvts>" + arquivos + "</retornoSolicDownloadEvts>");
        }

        static string Recepcao(Lote lote)
        {
            return "<dadosRecepcaoLote><dhRecepcao>" + lote.Recepcao.ToString("s") + "</dhRecepcao><versaoAplicativoRecepcao>1.0</versaoAplicativoRecepcao><protocoloEnvio>"
                + lote.Protocolo + "</protocoloEnvio></dadosRecepcaoLote>";
        }

        static string Status(int codigo, string descricao)
        {
            return "<status><cdResposta>" + codigo + "</cdResposta><descResposta>" + Soap.Escapar(descricao) + "</descResposta></status>";
        }

        static string Retorno(string ns, string elemento, string conteudo)
        {
            return "<eSocial xmlns=\"" + ns + "\"><" + elemento + ">" + conteudo + "</" + elemento + "></eSocial>";
        }

        internal static string Hash(string xml)
        {
            using (var sha = SHA256.Create()) return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(xml)));
        }

        /// <summary>O primeiro elemento filho.</summary>
        internal static XmlElement Filho(XmlElement pai)
        {
            if (pai != null) foreach (XmlNode no in pai.ChildNodes) if (no is XmlElement) return (XmlElement)no;
            return null;
        }

        /// <summary>O primeiro elemento de nome dado (sem namespace) em qualquer nível dentro de pai.</summary>
        internal static XmlElement Elemento(XmlElement pai, string nome)
        {
            return pai == null ? null : pai.LocalName == nome ? pai : (XmlElement)pai.SelectSingleNode(".//*[local-name()='" + nome + "']");
        }

        internal static string Valor(XmlElement pai, string nome)
        {
            var e = Elemento(pai, nome);
            return e == null ? "" : e.InnerText.Trim();
        }

        /// <summary>O elemento de nome dado, copiado sem o namespace, para repetir na resposta.</summary>
        internal static string Xml(XmlElement pai, string nome)
        {
            var e = Elemento(pai, nome);
            if (e == null) return "";
            var texto = new StringBuilder("<" + nome + ">");
            foreach (XmlNode no in e.ChildNodes) if (no is XmlElement) texto.Append("<" + no.LocalName + ">" + Soap.Escapar(no.InnerText) + "</" + no.LocalName + ">");
            return texto + "</" + nome + ">";
        }
    }
}
