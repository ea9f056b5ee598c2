// Substituto (stubs/): as páginas do PGDAS-D 2018 (Simples Nacional, www8.receita.fazenda.gov.br) que o
// IntegradorPGDAS18 usa: o acesso por CNPJ, CPF e código de acesso (conferido com contribuintes.txt), a sessão num
// cookie, o período e as receitas guardados na sessão, o cálculo pela tabela de aliquotas.txt e o DAS
// (um PDF) gerado, guardado e servido para download.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ServicosGoverno.Pgdas
{
    /// <summary>
    /// Serves the login, period, revenue, summary and DAS pages from memory only, unlike the real
    /// portal. It reads contribuintes.txt and aliquotas.txt on the first request. Each login keeps
    /// a Sessao under a random cookie id, and the period, the calculation and the generated PDFs
    /// build up there and in documentos. All of it is lost when the process ends.
    /// </summary>
    public class PgdasD : IServico
    {
        const string Aplicacao = "/simplesnacional/aplicacoes/atspo/pgdasd2018.app/";
        static readonly CultureInfo Brasil = new CultureInfo("pt-BR");

        class Sessao
        {
            public string Cnpj, Nome, Periodo;
            public decimal Rbt12, Total;
            public DateTime Vencimento;
            public List<Tuple<string, decimal, decimal, decimal>> Calculo; // anexo, receita, alíquota efetiva, valor
        }

        class Das { public string Numero, Cnpj, Periodo; public byte[] Pdf; }

        /// <summary>
        /// Sessions are never removed from this dictionary, so a cookie stays valid until the
        /// process ends, whereas sessions on the real portal time out.
        /// </summary>
        readonly Dictionary<string, Sessao> sessoes = new Dictionary<string, Sessao>();
        readonly List<Das> documentos = new List<Das>();
        string[][] contribuintes, aliquotas;

        public bool Atende(Requisicao r)
        {
            return r.Host == "www8.receita.fazenda.gov.br" && r.Caminho.StartsWith("/SimplesNacional/", StringComparison.OrdinalIgnoreCase);
        }

        static string[][] Ler(string arquivo)
        {
            string pasta = Path.GetDirectoryName(typeof(PgdasD).Assembly.Location);
            return File.ReadAllLines(Path.Combine(pasta, "..", "..", "Pgdas", arquivo))
                .Where(l => l.Trim() != "" && !l.StartsWith("#")).Select(l => l.Split(';')).ToArray();
        }

        static string Pagina(string titulo, string corpo)
        {
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>PGDAS-D - " + titulo + "</title></head><body><h1>" + titulo + "</h1>" + corpo + "</body></html>";
        }

        static void Recusar(Resposta s, string mensagem)
        {
            s.Texto(Pagina("Erro", "<div id=\"mensagemErro\">" + WebUtility.HtmlEncode(mensagem) + "</div>"), "text/html; charset=utf-8");
        }

        public void Responder(Requisicao r, Resposta s)
        {
            if (contribuintes == null) { contribuintes = Ler("contribuintes.txt"); aliquotas = Ler("aliquotas.txt"); }
            string caminho = r.Caminho.ToLowerInvariant();
            var f = r.Formulario;
            if (caminho == "/simplesnacional/controleacesso/autentica.aspx" && r.Metodo == "POST")
            {
                var c = contribuintes.FirstOrDefault(x => x[0] == Digitos(f["cnpj"]) && x[1] == Digitos(f["cpf"]) && x[2] == Digitos(f["codigoAcesso"]));
                if (c == null) { Recusar(s, "Dados de acesso inválidos: confira o CNPJ, o CPF do responsável e o código de acesso."); return; }
                string id = Guid.NewGuid().ToString("N");
                sessoes[id] = new Sessao { Cnpj = c[0], Nome = c[3] };
                s.Cookies.Add("sessaoPgdasd=" + id + "; path=/; HttpOnly");
                s.Texto(Pagina("Acesso", "<p>" + WebUtility.HtmlEncode(c[3]) + "</p><a href=\"/SimplesNacional/Aplicacoes/ATSPO/pgdasd2018.app/declaracao?clear=1\">PGDAS-D 2018</a>"), "text/html; charset=utf-8");
                return;
            }
            Sessao sessao;
            if (!sessoes.TryGetValue(r.Cookie("sessaoPgdasd") ?? "", out sessao)) { Recusar(s, "Sessão expirada: faça o acesso novamente."); return; }
            switch (caminho.StartsWith(Aplicacao) ? caminho.Substring(Aplicacao.Length) : caminho)
            {
                case "declaracao":
                    string pa = Digitos(f["pa"]);
                    DateTime inicio;
                    if (!DateTime.TryParseExact("01" + pa, "ddMMyyyy", Brasil, DateTimeStyles.None, out inicio) || inicio.Year < 2018 || inicio > DateTime.Today)
                    { Recusar(s, "Período de apuração inválido: informe MMAAAA, de 01/2018 até o mês corrente."); return; }
                    sessao.Periodo = pa;
                    sessao.Calculo = null;
                    s.Texto(Pagina("Receitas do PA " + inicio.ToString("MM/yyyy"), "<form action=\"declaracao/receitas\" method=\"post\"><input name=\"rbt12\"/><input name=\"receita_I\"/><input name=\"receita_III\"/><button>Calcular</button></form>"), "text/html; charset=utf-8");
                    return;
                case "declaracao/receitas":
                    if (sessao.Periodo == null) { Recusar(s, "Informe antes o período de apuração."); return; }
                    decimal rbt12 = Valor(f["rbt12"]);
                    var receitas = f.AllKeys.Where(k => k != null && k.StartsWith("receita_")).Select(k => Tuple.Create(k.Substring(8), Valor(f[k]))).ToList();
                    string anexoDesconhecido = receitas.Select(x => x.Item1).FirstOrDefault(a => !aliquotas.Any(t => t[0] == a));
                    if (anexoDesconhecido != null) { Recusar(s, "Anexo desconhecido: " + anexoDesconhecido + "."); return; }
                    if (rbt12 > aliquotas.Max(t => Valor(t[1]))) { Recusar(s, "Receita bruta acumulada acima do limite do Simples Nacional."); return; }
                    // Início de atividade: sem receita anterior, a dos 12 meses é a do PA multiplicada por 12.
                    decimal rbt = rbt12 > 0 ? rbt12 : receitas.Sum(x => x.Item2) * 12;
                    sessao.Calculo = receitas.Select(x =>
                    {
                        var faixa = aliquotas.Where(t => t[0] == x.Item1).First(t => rbt <= Valor(t[1]) || t == aliquotas.Last(u => u[0] == x.Item1));
                        decimal nominal = Valor(faixa[2]) / 100, efetiva = rbt > 0 ? (rbt * nominal - Valor(faixa[3])) / rbt : nominal;
                        return Tuple.Create(x.Item1, x.Item2, Math.Round(efetiva * 100, 4), Math.Round(x.Item2 * efetiva, 2));
                    }).ToList();
                    sessao.Rbt12 = rbt;
                    sessao.Total = sessao.Calculo.Sum(x => x.Item4);
                    // The due date is always day 20 of the month after the period. The real rule
                    // moves it to the next business day when that day is not one, and this stub
                    // does not.
                    sessao.Vencimento = DateTime.ParseExact("20" + sessao.Periodo, "ddMMyyyy", Brasil).AddMonths(1);
                    goto case "declaracao/resumocalculo";
                case "declaracao/resumocalculo":
                    if (sessao.Calculo == null) { Recusar(s, "Informe antes as receitas do período."); return; }
                    var corpo = new StringBuilder("<p>RBT12: <span id=\"rbt12\">" + sessao.Rbt12.ToString("N2", Brasil) + "</span></p><table>");
                    foreach (var x in sessao.Calculo)
                        corpo.AppendFormat(Brasil, "<tr class=\"calculo\"><td>{0}</td><td>{1:N2}</td><td>{2:N4}</td><td>{3:N2}</td></tr>", x.Item1, x.Item2, x.Item3, x.Item4);
                    corpo.AppendFormat(Brasil, "</table><p>Total: <span id=\"valorTotal\">{0:N2}</span> Vencimento: <span id=\"vencimento\">{1:dd/MM/yyyy}</span></p>", sessao.Total, sessao.Vencimento);
                    corpo.Append("<form action=\"emissao/gerar\" method=\"post\"><input type=\"hidden\" name=\"pa\" value=\"" + sessao.Periodo + "\"/><button>Gerar DAS</button></form>");
                    foreach (var d in documentos.Where(d => d.Cnpj == sessao.Cnpj && d.Periodo == sessao.Periodo))
                        corpo.Append("<a href=\"emissao/das?numero=" + d.Numero + "\">DAS " + d.Numero + "</a> ");
                    s.Texto(Pagina("Resumo do cálculo", corpo.ToString()), "text/html; charset=utf-8");
                    return;
                case "emissao/gerar":
                    if (sessao.Calculo == null || f["pa"] != sessao.Periodo) { Recusar(s, "Não há cálculo deste período para gerar o DAS."); return; }
                    var das = new Das { Numero = "07" + sessao.Periodo.Substring(4) + (documentos.Count + 1).ToString("D10"), Cnpj = sessao.Cnpj, Periodo = sessao.Periodo };
                    var linhas = new List<string> { "Documento de Arrecadação do Simples Nacional", "CNPJ: " + sessao.Cnpj + " - " + sessao.Nome,
                        "Período de apuração: " + sessao.Periodo.Insert(2, "/"), "Vencimento: " + sessao.Vencimento.ToString("dd/MM/yyyy"), "Número do documento: " + das.Numero };
                    linhas.AddRange(sessao.Calculo.Select(x => string.Format(Brasil, "Anexo {0}: receita {1:N2}, alíquota {2:N4}%, valor {3:N2}", x.Item1, x.Item2, x.Item3, x.Item4)));
                    linhas.Add(string.Format(Brasil, "Valor total: R$ {0:N2}", sessao.Total));
                    // Unlike a real DAS, the generated PDF holds only these text lines, with no
                    // barcode or line for payment.
                    das.Pdf = Pdf(linhas);
                    documentos.Add(das);
                    Enviar(s, das);
                    return;
                case "emissao/das":
                    var guardado = documentos.FirstOrDefault(d => d.Numero == r.Parametros["numero"] && d.Cnpj == sessao.Cnpj);
                    if (guardado == null) { s.Status = 404; s.Texto("DAS não encontrado", "text/plain"); return; }
                    Enviar(s, guardado);
                    return;
            }
            s.Status = 404;
            s.Texto("página não encontrada", "text/plain");
        }

        static void Enviar(Resposta s, Das das)
        {
            s.Tipo = "application/pdf";
            s.Cabecalhos["Content-Disposition"] = "attachment; filename=\"DAS-PGDASD-" + das.Numero + ".pdf\"";
            s.Corpo = das.Pdf;
        }

        static string Digitos(string texto) { return new string((texto ?? "").Where(char.IsDigit).ToArray()); }

        static decimal Valor(string texto) { return decimal.Parse(texto ?? "0", NumberStyles.Number, CultureInfo.InvariantCulture); }

        /// <summary>Um PDF de uma página com as linhas em Helvetica.</summary>
        static byte[] Pdf(List<string> linhas)
        {
            string conteudo = "BT /F1 11 Tf 50 790 Td 16 TL " + string.Concat(linhas.Select(l => "(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") ' "))  + "ET";
            var objetos = new[] { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + conteudo.Length + " >>\nstream\n" + conteudo + "\nendstream" };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var posicoes = new List<int>();
            for (int i = 0; i < objetos.Length; i++) { posicoes.Add(pdf.Length); pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, objetos[i]); }
            int xref = pdf.Length;
            pdf.Append("xref\n0 " + (objetos.Length + 1) + "\n0000000000 65535 f \n");
            foreach (int p in posicoes) pdf.Append(p.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objetos.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return Encoding.GetEncoding("ISO-8859-1").GetBytes(pdf.ToString());
        }
    }
}
