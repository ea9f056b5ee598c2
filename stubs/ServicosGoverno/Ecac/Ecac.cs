// Substituto (stubs/): as páginas do e-CAC (cav.receita.fazenda.gov.br) que o WindowsFormsApp2 percorre. O acesso
// (gov.br por certificado e o formulário NI / código de acesso / senha) só deixa entrar: abre uma
// sessão num cookie para o CNPJ informado, o do certificado do cliente ou, sem certificado, o primeiro
// de darfs.txt. O resto trabalha sobre darfs.txt: o perfil com o nome da empresa, a consulta de
// pagamentos (DARFs do período ou de um número), os comprovantes dos escolhidos num PDF para download
// e o saldo de cada DARF com multa e juros de mora calculados do valor e dos dias de atraso.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ServicosGoverno.Ecac
{
    /// <summary>O acesso: gov.br (certificado) e o formulário por código de acesso; guarda as sessões.</summary>
    public class EcacAcesso : IServico
    {
        /// <summary>
        /// Sessions and one-time codes live only in this process's memory with no expiry, so a
        /// restart drops every session and none ever times out, unlike e-CAC, whose sessions time
        /// out.
        /// </summary>
        static readonly Dictionary<string, string> sessoes = new Dictionary<string, string>(), codigos = new Dictionary<string, string>();

        public bool Atende(Requisicao r)
        {
            return r.Host == "certificado.sso.acesso.gov.br" || r.Host == "cav.receita.fazenda.gov.br" && r.Caminho.StartsWith("/autenticacao/");
        }

        /// <summary>O CNPJ da sessão do cookie, ou null.</summary>
        public static string Cnpj(Requisicao r)
        {
            string cnpj, id = r.Cookie("sessao") ?? "";
            lock (sessoes) return sessoes.TryGetValue(id, out cnpj) ? cnpj : null;
        }

        static void Entrar(Resposta s, string cnpj)
        {
            string id = Guid.NewGuid().ToString("N");
            lock (sessoes) sessoes[id] = cnpj;
            s.Cookies.Add("sessao=" + id + "; Path=/; Secure; HttpOnly");
            EcacPagamentos.Redirecionar(s, "https://cav.receita.fazenda.gov.br/ecac/");
        }

        public void Responder(Requisicao r, Resposta s)
        {
            if (r.Host == "certificado.sso.acesso.gov.br")
            {
                string cnpj = r.CertificadoCliente == null ? EcacPagamentos.Ler("empresa").First()[1] : r.CertificadoCliente.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false).Split(':').Last();
                string codigo = Guid.NewGuid().ToString("N");
                lock (sessoes) codigos[codigo] = cnpj;
                EcacPagamentos.Redirecionar(s, r.Parametros["redirect_uri"] + "?code=" + codigo);
            }
            else if (r.Caminho == "/autenticacao/login/govbrsso")
            {
                string cnpj;
                lock (sessoes) if (!codigos.TryGetValue(r.Parametros["code"] ?? "", out cnpj)) cnpj = null; else codigos.Remove(r.Parametros["code"]);
                if (cnpj == null) EcacPagamentos.Redirecionar(s, "https://cav.receita.fazenda.gov.br/autenticacao/login");
                else Entrar(s, cnpj);
            }
            else if (r.Metodo == "POST")
                Entrar(s, new string(r.Formulario["NI"].Where(char.IsDigit).ToArray()));
            else
                s.Texto(EcacPagamentos.Pagina("Acesso", "<form id=\"login-dados-usuario\" method=\"post\" action=\"/autenticacao/login/codigoacesso\">" +
                    "<p>CNPJ/CPF <input id=\"NI\" name=\"NI\"></p><p>Código de acesso <input id=\"CodigoAcesso\" name=\"CodigoAcesso\"></p>" +
                    "<p>Senha <input id=\"Senha\" name=\"Senha\" type=\"password\"></p><p><input type=\"submit\" value=\"Entrar\"></p></form>"), "text/html; charset=utf-8");
        }
    }

    /// <summary>O portal depois do acesso: perfil, consulta de pagamentos, comprovantes e saldo.</summary>
    public class EcacPagamentos : IServico
    {
        static readonly CultureInfo Brasil = new CultureInfo("pt-BR");
        const string Consulta = "/ecac/Pagamentos/Consulta.aspx";

        public bool Atende(Requisicao r)
        {
            return r.Host == "cav.receita.fazenda.gov.br" && r.Caminho.StartsWith("/ecac/");
        }

        /// <summary>As linhas de darfs.txt do tipo dado ("empresa" ou "darf").</summary>
        public static IEnumerable<string[]> Ler(string tipo)
        {
            string pasta = Path.GetDirectoryName(typeof(EcacPagamentos).Assembly.Location);
            return File.ReadAllLines(Path.Combine(pasta, "..", "..", "Ecac", "darfs.txt")).Select(l => l.Split(';')).Where(c => c[0] == tipo);
        }

        public static string Pagina(string titulo, string corpo)
        {
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>e-CAC - " + titulo + "</title></head><body><h1>" + titulo + "</h1>" + corpo + "</body></html>";
        }

        public static void Redirecionar(Resposta s, string endereco)
        {
            s.Status = 302;
            s.Cabecalhos["Location"] = endereco;
            s.Texto("", "text/html");
        }

        static DateTime Data(string texto) { return DateTime.ParseExact(texto, "dd/MM/yyyy", Brasil); }
        static string Valor(decimal valor) { return valor.ToString("N2", Brasil); }
        static string Html(string texto) { return WebUtility.HtmlEncode(texto); }
        static string Campo(System.Collections.Specialized.NameValueCollection f, string nome) { return "<input id=\"" + nome + "\" name=\"" + nome + "\" value=\"" + Html(f[nome]) + "\">"; }

        public void Responder(Requisicao r, Resposta s)
        {
            string cnpj = EcacAcesso.Cnpj(r);
            if (cnpj == null) { Redirecionar(s, "https://cav.receita.fazenda.gov.br/autenticacao/login"); return; }
            string html;
            if (r.Caminho == "/ecac/")
                html = Pagina("Centro Virtual de Atendimento", "<a href=\"/ecac/Aplicacao.aspx?id=4&amp;origem=menu\">Consulta comprovante de pagamento - DARF</a>");
            else if (r.Caminho == "/ecac/Aplicacao.aspx" && r.Parametros["id"] == "4")
            {
                var empresa = Ler("empresa").FirstOrDefault(c => c[1] == cnpj);
                html = Pagina("Consulta comprovante de pagamento", "<div id=\"informacao-perfil\"><div>" + Html(empresa == null ? "" : empresa[2]) + "</div><div>CNPJ: " + cnpj + "</div></div>" +
                    "<iframe id=\"frmApp\" name=\"frmApp\" src=\"" + Consulta + "\" width=\"100%\" height=\"600\"></iframe>");
            }
            else if (r.Caminho == Consulta)
            {
                var f = r.Metodo == "POST" ? r.Formulario : new System.Collections.Specialized.NameValueCollection();
                var darfs = Ler("darf").Where(c => c[1] == cnpj).ToList();
                if (f["BtnImprimirConprovante"] != null && f.GetValues("selecionado") != null)
                {
                    var escolhidos = darfs.Where(c => f.GetValues("selecionado").Contains(c[2])).ToList();
                    s.Corpo = Comprovantes(escolhidos);
                    s.Tipo = "application/pdf";
                    s.Cabecalhos["Content-Disposition"] = "attachment; filename=\"comprovantes.pdf\"";
                    return;
                }
                html = f["btnVisualizarSaldo"] != null ? Saldo(darfs.First(c => c[2] == f["btnVisualizarSaldo"])) : Listagem(f, darfs);
            }
            else { s.Status = 404; s.Texto("página não encontrada", "text/plain"); return; }
            s.Texto(html, "text/html; charset=utf-8");
        }

        /// <summary>O formulário da consulta e, depois de consultar, a listagem dos DARFs do número ou do período de arrecadação.</summary>
        static string Listagem(System.Collections.Specialized.NameValueCollection f, List<string[]> darfs)
        {
            var corpo = new StringBuilder("<form method=\"post\" action=\"" + Consulta + "\"><p>Tipo <select id=\"campoTipoDocumento\" name=\"campoTipoDocumento\"><option value=\"\">Todos</option><option value=\"DARF\">DARF</option></select></p>" +
                "<p>Número do documento " + Campo(f, "campoNumeroDocumento") + "</p><p>Arrecadação de " + Campo(f, "campoDataArrecadacaoInicial") + " a " + Campo(f, "campoDataArrecadacaoFinal") + "</p>" +
                "<p><input type=\"submit\" id=\"botaoConsultar\" name=\"botaoConsultar\" value=\"Consultar\"></p>");
            if (f["botaoConsultar"] != null || f["BtnImprimirConprovante"] != null)
            {
                string numero = f["campoNumeroDocumento"];
                var achados = !string.IsNullOrEmpty(numero) ? darfs.Where(c => c[2] == numero)
                    : darfs.Where(c => Data(c[5]) >= Data(f["campoDataArrecadacaoInicial"]) && Data(c[5]) <= Data(f["campoDataArrecadacaoFinal"]));
                if (f["BtnImprimirConprovante"] != null) corpo.Append("<p id=\"mensagem\">Selecione ao menos um documento.</p>");
                corpo.Append("<table id=\"listagemDARF\" border=\"1\"><tr><th><input type=\"checkbox\" id=\"CheckBoxTodos\" onclick=\"for (var c of document.getElementsByName('selecionado')) c.checked = this.checked\"></th>" +
                    "<th>Tipo</th><th>Número do Documento</th><th>Período de Apuração</th><th>CNPJ</th><th>Data de Arrecadação</th><th>Data de Vencimento</th><th>Código da Receita</th><th>Denominação</th><th>Valor Total</th><th></th></tr>");
                int linha = 2;
                foreach (var c in achados)
                    corpo.AppendFormat("<tr><td><input type=\"checkbox\" name=\"selecionado\" value=\"{0}\"></td><td>DARF</td><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td><td>{7}</td>" +
                        "<td><button type=\"submit\" id=\"listagemDARF_ctl{8:00}_btnVisualizarSaldo\" name=\"btnVisualizarSaldo\" value=\"{0}\">Saldo</button></td></tr>",
                        Html(c[2]), c[3], c[1], c[5], c[4], c[6], Html(c[7]), c[8], linha++);
                corpo.Append("</table><p><input type=\"submit\" id=\"BtnImprimirConprovante\" name=\"BtnImprimirConprovante\" value=\"Imprimir comprovante\"></p>");
            }
            return Pagina("Pagamentos", corpo.Append("</form>").ToString());
        }

        /// <summary>
        /// O saldo de um DARF pago: multa de mora de 0,33% por dia de atraso, até 20%, e juros de mora de 1% por mês ou
        /// fração de atraso (simplificados: a Selic acumulada não está aqui); nada quando pago até o vencimento.
        /// </summary>
        static string Saldo(string[] c)
        {
            decimal valor = decimal.Parse(c[8], Brasil);
            int dias = Math.Max(0, (Data(c[5]) - Data(c[4])).Days);
            decimal percentualMulta = Math.Min(0.33m * dias, 20m), percentualJuros = Math.Ceiling(dias / 30m);
            decimal multa = Math.Round(valor * percentualMulta / 100, 2, MidpointRounding.AwayFromZero), juros = Math.Round(valor * percentualJuros / 100, 2, MidpointRounding.AwayFromZero);
            return Pagina("Saldo do documento " + Html(c[2]), "<table id=\"GridView1\" border=\"1\"><tr><th>Receita</th><th>Período de Apuração</th><th>Principal</th><th>% Multa</th><th>Multa</th>" +
                "<th>Dias de Atraso</th><th>% Juros</th><th>Juros</th><th>Vencimento</th><th>Arrecadação</th><th>Total</th></tr><tr>" +
                string.Concat(new[] { c[6], c[3], Valor(valor), Valor(percentualMulta), Valor(multa), dias.ToString(), Valor(percentualJuros), Valor(juros), c[4], c[5], Valor(valor + multa + juros) }.Select(t => "<td>" + t + "</td>")) + "</tr></table>");
        }

        /// <summary>Um PDF com uma página de comprovante de arrecadação por DARF.</summary>
        static byte[] Comprovantes(List<string[]> darfs)
        {
            var objetos = new List<string> { "<</Type/Catalog/Pages 2 0 R>>", "", "<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding/WinAnsiEncoding>>" };
            var paginas = new List<string>();
            foreach (var c in darfs)
            {
                var linhas = new[] { "Comprovante de Arrecadação - DARF", "CNPJ: " + c[1], "Número do documento: " + c[2], "Período de apuração: " + c[3], "Vencimento: " + c[4],
                    "Data de arrecadação: " + c[5], "Receita: " + c[6] + " - " + c[7], "Valor total: " + c[8] };
                string texto = "BT /F1 12 Tf 50 780 Td 16 TL " + string.Concat(linhas.Select(l => "(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T* ")) + "ET";
                objetos.Add("<</Length " + texto.Length + ">>\nstream\n" + texto + "\nendstream");
                objetos.Add("<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Resources<</Font<</F1 3 0 R>>>>/Contents " + (objetos.Count) + " 0 R>>");
                paginas.Add(objetos.Count + " 0 R");
            }
            objetos[1] = "<</Type/Pages/Kids[" + string.Join(" ", paginas) + "]/Count " + paginas.Count + ">>";
            var pdf = new StringBuilder("%PDF-1.4\n");
            var posicoes = new List<int>();
            for (int i = 0; i < objetos.Count; i++) { posicoes.Add(pdf.Length); pdf.Append(i + 1).Append(" 0 obj\n").Append(objetos[i]).Append("\nendobj\n"); }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objetos.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int p in posicoes) pdf.Append(p.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<</Size ").Append(objetos.Count + 1).Append("/Root 1 0 R>>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.GetEncoding("iso-8859-1").GetBytes(pdf.ToString());
        }
    }
}
