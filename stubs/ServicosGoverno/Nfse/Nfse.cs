// Substituto (stubs/): o que os serviços de NFS-e de Curitiba, Londrina e Maringá têm em comum
// neste servidor: ler a chamada SOAP, montar a resposta SOAP, as mensagens de erro ABRASF e as
// notas emitidas que cada prefeitura guarda enquanto o servidor roda.
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;

namespace ServicosGoverno.Nfse
{
    /// <summary>Uma NFS-e emitida e guardada pela prefeitura.</summary>
    public class Nota
    {
        public int Numero;
        public string CodigoVerificacao, Cnpj, InscricaoMunicipal, RpsNumero, RpsSerie, Protocolo;
        public DateTime DataEmissao;
        /// <summary>O InfRps/InfDeclaracaoPrestacaoServico enviado (XML), que a NFS-e repete.</summary>
        public string Declaracao;
        public DateTime? Cancelamento;
        public string PedidoCancelamento;
    }

    /// <summary>As notas de uma prefeitura: numeradas em ordem, cada uma com o seu código de verificação.</summary>
    public class Notas
    {
        public readonly List<Nota> Lista = new List<Nota>();
        int protocolo;
        static readonly Random sorteio = new Random();

        public Nota Emitir(string cnpj, string inscricao, string rpsNumero, string rpsSerie)
        {
            var nota = new Nota { Numero = Lista.Count + 1, Cnpj = cnpj, InscricaoMunicipal = inscricao, RpsNumero = rpsNumero, RpsSerie = rpsSerie, DataEmissao = DateTime.Now };
            const string letras = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var codigo = new StringBuilder();
            for (int i = 0; i < 9; i++) codigo.Append(letras[sorteio.Next(letras.Length)]);
            nota.CodigoVerificacao = codigo.ToString();
            Lista.Add(nota);
            return nota;
        }

        public string NovoProtocolo() { return DateTime.Now.ToString("yyyyMMdd") + (++protocolo).ToString("000000"); }

        public Nota Achar(string cnpj, int numero) { return Lista.Find(n => n.Cnpj == cnpj && n.Numero == numero); }

        public bool RpsJaInformado(string cnpj, string numero, string serie)
        {
            return Lista.Exists(n => n.Cnpj == cnpj && n.RpsNumero == numero && n.RpsSerie == serie);
        }
    }

    public static class Soap
    {
        /// <summary>O elemento da operação no Body (GerarNota, RecepcionarXml, ...).</summary>
        public static XmlElement Operacao(Requisicao requisicao)
        {
            var envelope = new XmlDocument { PreserveWhitespace = true };
            envelope.LoadXml(requisicao.Texto);
            foreach (XmlNode filho in envelope.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].ChildNodes)
                if (filho is XmlElement) return (XmlElement)filho;
            throw new Exception("Body SOAP vazio");
        }

        /// <summary>O filho de nome dado (sem namespace), seguindo o href da codificação SOAP.</summary>
        public static XmlElement Filho(XmlElement pai, string nome)
        {
            foreach (XmlNode no in pai.ChildNodes)
            {
                var filho = no as XmlElement;
                if (filho == null || filho.LocalName != nome) continue;
                string href = filho.GetAttribute("href");
                if (href.StartsWith("#"))
                    foreach (XmlElement e in pai.OwnerDocument.GetElementsByTagName("*"))
                        if (e.GetAttribute("id") == href.Substring(1)) return e;
                return filho;
            }
            return null;
        }

        public static string Texto(XmlElement pai, string nome)
        {
            var filho = pai == null ? null : Filho(pai, nome);
            return filho == null ? "" : filho.InnerText.Trim();
        }

        public static string Envelope(string corpo, string atributosBody = "")
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\""
                + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                + " xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\"><soap:Body" + atributosBody + ">" + corpo + "</soap:Body></soap:Envelope>";
        }

        public static string Escapar(string texto) { return SecurityElement.Escape(texto ?? ""); }
    }

    public static class Abrasf
    {
        /// <summary>Uma resposta de erro: &lt;raiz&gt;&lt;ListaMensagemRetorno&gt;&lt;MensagemRetorno&gt;Codigo, Mensagem, Correcao...</summary>
        public static string Erro(string raiz, string ns, string codigo, string mensagem, string correcao)
        {
            return "<" + raiz + " xmlns=\"" + ns + "\"><ListaMensagemRetorno><MensagemRetorno><Codigo>" + codigo + "</Codigo><Mensagem>"
                + Soap.Escapar(mensagem) + "</Mensagem><Correcao>" + Soap.Escapar(correcao) + "</Correcao></MensagemRetorno></ListaMensagemRetorno></" + raiz + ">";
        }

        /// <summary>Lê a mensagem enviada; null quando ela não é XML.</summary>
        public static XmlDocument Ler(string xml)
        {
            var documento = new XmlDocument { PreserveWhitespace = true };
            try { documento.LoadXml(xml); return documento; }
            catch (XmlException) { return null; }
        }

        /// <summary>O texto do primeiro elemento de nome dado dentro de pai (em qualquer nível).</summary>
        public static string Valor(XmlNode pai, string nome)
        {
            var lista = pai is XmlDocument ? ((XmlDocument)pai).GetElementsByTagName(nome) : ((XmlElement)pai).GetElementsByTagName(nome);
            return lista.Count > 0 ? lista[0].InnerText.Trim() : "";
        }

        public static int Inteiro(XmlNode pai, string nome)
        {
            int numero;
            return int.TryParse(Valor(pai, nome), out numero) ? numero : 0;
        }
    }
}
