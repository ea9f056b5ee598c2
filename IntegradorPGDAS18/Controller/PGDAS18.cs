/*
 * Reads the taxpayer identifiers, the period and the revenue per annex from an input XML, posts
 * them through three chained forms to the PGDAS-D 2018 application, scrapes the calculation
 * summary from the last page and writes a return XML. The expected call order is ImportarXml, then
 * Calcular, then GerarXmlRetorno. Every request uses the one CookieContainer, so the login cookies
 * from the first post reach the later posts and also SubmitForm and Download, which save the
 * returned file to the working directory. A failed step sets Erro to "S", fills Mensagem and stops
 * the chain.
 */
using IntegradorPGDAS18.Browser;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace IntegradorPGDAS18.Controller
{
    /// <summary>
    /// Declaração do PGDAS-D 2018: lê o arquivo de entrada, calcula no aplicativo da Receita (na sessão
    /// do <see cref="CookieContainer"/>, que o navegador embutido continua) e grava o retorno.
    /// </summary>
    public class PGDAS18
    {
        private const string SimplesNacional = "https://www8.receita.fazenda.gov.br/SimplesNacional/";
        private const string Aplicacao = SimplesNacional + "Aplicacoes/ATSPO/pgdasd2018.app/";
        /// <summary>
        /// Scraped numbers are in Brazilian format, so "1.234,56" parses as 1234.56 with this
        /// culture; the input file is read with the invariant culture instead.
        /// </summary>
        private static readonly CultureInfo Brasil = new CultureInfo("pt-BR");

        private string _cnpj, _cpf, _codigoAcesso;
        private decimal _receitaBrutaAcumulada, _valorTotal;
        private string _vencimento;
        private readonly List<KeyValuePair<string, decimal>> _receitas = new List<KeyValuePair<string, decimal>>();
        /// <summary>
        /// Rows stay as raw page text and are converted to decimal only in GerarXmlRetorno.
        /// </summary>
        private readonly List<string[]> _calculo = new List<string[]>();

        public PGDAS18()
        {
            // Each CookieWebClient below is given this same container, so cookies set by the
            // authentication response go with every later request.
            CookieContainer = new CookieContainer();
            // Starts empty, not null, so the return XML has a Mensagem even when Calcular never
            // set one.
            Mensagem = "";
        }

        public CookieContainer CookieContainer { get; private set; }
        public string PeriodoApuracao { get; private set; }
        public string Erro { get; private set; }
        public string Mensagem { get; private set; }

        public void ImportarXml(string caminho)
        {
            XElement xml = XElement.Load(caminho);
            _cnpj = (string)xml.Element("Cnpj");
            _cpf = (string)xml.Element("Cpf");
            _codigoAcesso = (string)xml.Element("CodigoAcesso");
            PeriodoApuracao = (string)xml.Element("PeriodoApuracao");
            // The input uses invariant format, for example "123456.78"; a missing element casts to
            // null and decimal.Parse then throws.
            _receitaBrutaAcumulada = decimal.Parse((string)xml.Element("ReceitaBrutaAcumulada"), CultureInfo.InvariantCulture);
            foreach (XElement receita in xml.Element("Receitas").Elements("Receita"))
                _receitas.Add(new KeyValuePair<string, decimal>((string)receita.Attribute("Anexo"), decimal.Parse(receita.Value, CultureInfo.InvariantCulture)));
        }

        public void Calcular()
        {
            CookieWebClient cliente = new CookieWebClient { CookieContainer = CookieContainer };
            // rbt12 carries the accumulated gross revenue, and each annex adds one field: Anexo
            // "I" with 1500.5 posts receita_I=1500.5.
            NameValueCollection receitas = new NameValueCollection { { "rbt12", _receitaBrutaAcumulada.ToString(CultureInfo.InvariantCulture) } };
            foreach (KeyValuePair<string, decimal> receita in _receitas)
                receitas.Add("receita_" + receita.Key, receita.Value.ToString(CultureInfo.InvariantCulture));

            // The order matters: authentication opens the session, the second post opens the
            // declaration for the period, and the third posts the revenues and returns the
            // calculation page. A null from Enviar skips the remaining posts and keeps the Erro
            // and Mensagem that Enviar set.
            string pagina = Enviar(cliente, SimplesNacional + "controleAcesso/Autentica.aspx", new NameValueCollection { { "cnpj", _cnpj }, { "cpf", _cpf }, { "codigoAcesso", _codigoAcesso } });
            if (pagina != null)
                pagina = Enviar(cliente, Aplicacao + "declaracao", new NameValueCollection { { "pa", PeriodoApuracao } });
            if (pagina != null)
                pagina = Enviar(cliente, Aplicacao + "declaracao/receitas", receitas);
            // Nothing is scraped on failure, so _vencimento stays null and GerarXmlRetorno writes
            // only the status fields.
            if (pagina == null)
                return;

            // Resumo do cálculo: uma linha por anexo (anexo, receita, alíquota efetiva, valor), o total e o vencimento
            foreach (Match linha in Regex.Matches(pagina, "<tr class=\"calculo\"><td>([^<]*)</td><td>([^<]*)</td><td>([^<]*)</td><td>([^<]*)</td></tr>"))
                _calculo.Add(linha.Groups.Cast<Group>().Skip(1).Select(g => g.Value).ToArray());
            // The page's value replaces the imported accumulated revenue, so the return file
            // reports the page figure.
            _receitaBrutaAcumulada = decimal.Parse(Campo(pagina, "rbt12"), Brasil);
            _valorTotal = decimal.Parse(Campo(pagina, "valorTotal"), Brasil);
            _vencimento = Campo(pagina, "vencimento");
            // "N" is set only here, after every field was read, while Enviar sets "S".
            Erro = "N";
            // N2 in pt-BR renders 1234.5 as "1.234,50"; the due date is inserted as the page text.
            Mensagem = string.Format(Brasil, "Valor do DAS: R$ {0:N2}, vencimento {1}", _valorTotal, _vencimento);
        }

        public void GerarXmlRetorno(string arquivo)
        {
            // The calculation block is added only when _vencimento was scraped. XElement skips
            // null content, so a failed run yields just Erro, Mensagem and PeriodoApuracao.
            // Decimal values are written in XML invariant form, for example 1234.5.
            new XElement("PGDAS18Retorno",
                new XElement("Erro", Erro),
                new XElement("Mensagem", Mensagem),
                new XElement("PeriodoApuracao", PeriodoApuracao),
                _vencimento == null ? null : new object[] {
                    new XElement("ReceitaBrutaAcumulada", _receitaBrutaAcumulada),
                    _calculo.Select(c => new XElement("Receita", new XAttribute("Anexo", c[0]), new XAttribute("Valor", decimal.Parse(c[1], Brasil)),
                        new XAttribute("Aliquota", decimal.Parse(c[2], Brasil)), new XAttribute("ValorDevido", decimal.Parse(c[3], Brasil)))),
                    new XElement("ValorTotal", _valorTotal),
                    new XElement("Vencimento", _vencimento) }).Save(arquivo);
        }

        /// <summary>Chamado pelo script da página: envia os campos do formulário à sua ação, na mesma sessão, e grava a resposta (o DAS).</summary>
        public void SubmitForm(string html)
        {
            // Only input tags are scanned. Each one with a name attribute becomes a field, and its
            // value is "" when it has no value attribute.
            NameValueCollection campos = new NameValueCollection();
            foreach (Match campo in Regex.Matches(html, "<input[^>]*>", RegexOptions.IgnoreCase))
                if (Atributo(campo.Value, "name") != null)
                    campos.Add(Atributo(campo.Value, "name"), Atributo(campo.Value, "value") ?? "");

            // The first form tag's action is resolved against the application address, so a
            // relative action "emitir" lands under that path. With no form or no action, the
            // application address itself is used.
            Uri acao = new Uri(new Uri(Aplicacao), Atributo(Regex.Match(html, "<form[^>]*>", RegexOptions.IgnoreCase).Value, "action") ?? "");
            CookieWebClient cliente = new CookieWebClient { CookieContainer = CookieContainer };
            Salvar(cliente, acao, cliente.UploadValues(acao, campos));
        }

        /// <summary>Chamado pelo script da página: baixa o link, na mesma sessão, e grava a resposta (o DAS).</summary>
        public void Download(string href)
        {
            CookieWebClient cliente = new CookieWebClient { CookieContainer = CookieContainer };
            // href is used as given, so new Uri accepts it only when it is absolute.
            Salvar(cliente, new Uri(href), cliente.DownloadData(href));
        }

        /// <summary>
        /// Returns the decoded page only for a non-empty response without a mensagemErro element.
        /// Otherwise it sets Mensagem, sets Erro to "S" and returns null, which Calcular takes as
        /// the signal to stop.
        /// </summary>
        private string Enviar(CookieWebClient cliente, string endereco, NameValueCollection campos)
        {
            string pagina = null;
            try
            {
                // A WebException, from an HTTP error status or a failed connection, is swallowed
                // and then reported below as no response.
                byte[] resposta = cliente.UploadValues(endereco, campos);
                if (resposta != null)
                    pagina = cliente.Encoding.GetString(resposta);
            }
            catch (WebException) { }

            if (string.IsNullOrEmpty(pagina))
                Mensagem = "Serviço indisponível: sem resposta de " + endereco;
            else if (Campo(pagina, "mensagemErro") != null)
                Mensagem = Campo(pagina, "mensagemErro");
            else
                return pagina;
            Erro = "S";
            return null;
        }

        private static string Campo(string pagina, string id)
        {
            // Takes the text after id="<id>"> up to the next tag, so <span
            // id="rbt12">12.345,67</span> yields "12.345,67". The first match wins, and the result
            // is null when there is none.
            Match campo = Regex.Match(pagina, "id=\"" + id + "\">([^<]*)<");
            return campo.Success ? WebUtility.HtmlDecode(campo.Groups[1].Value) : null;
        }

        private static string Atributo(string tag, string nome)
        {
            // Requires whitespace before the name and a double-quoted value: name="x" matches, but
            // single-quoted or unquoted values give null.
            Match atributo = Regex.Match(tag, "\\s" + nome + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return atributo.Success ? WebUtility.HtmlDecode(atributo.Groups[1].Value) : null;
        }

        private static void Salvar(CookieWebClient cliente, Uri endereco, byte[] resposta)
        {
            // The name defaults to the last segment of the URL path. A Content-Disposition
            // filename, quoted or not, replaces it, and GetFileName drops any directory part.
            string nome = Path.GetFileName(endereco.AbsolutePath);
            Match anexo = Regex.Match(cliente.ResponseHeaders["Content-Disposition"] ?? "", "filename=\"?([^\";]+)");
            if (anexo.Success)
                nome = Path.GetFileName(anexo.Groups[1].Value);
            // Writes to the process's current directory and overwrites any file with the same
            // name.
            File.WriteAllBytes(Path.Combine(Environment.CurrentDirectory, nome), resposta);
        }
    }
}
