// Substituto (stubs/): o web service de NFS-e de Londrina (SIGISS, SOAP rpc/encoded), ambiente de
// testes (http://testeiss.londrina.pr.gov.br/ws/v1_01/sigiss_ws.php), operações GerarNota,
// CancelarNota e ConsultarNfseServicoPrestado. Confere o login contra a sua lista de usuários,
// numera e guarda as notas por inscrição municipal, cancela e consulta o que guardou; os erros
// vão em tcEstruturaDescricaoErros.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace ServicosGoverno.Nfse
{
    /// <summary>
    /// Responder takes the first child element of the operation as the call's data, checks the
    /// login, then runs GerarNota, CancelarNota or ConsultarNfseServicoPrestado. Each step appends
    /// to one error list instead of throwing, and every reply carries that list as a SOAP-encoded
    /// Mensagens array; for generation and cancellation, Resultado is 1 only when the list is
    /// empty.
    /// </summary>
    public class Londrina : IServico
    {
        /// <summary>Os usuários do ambiente de testes: cpf, senha, inscrição municipal (ccm) e CNPJ do prestador.</summary>
        static readonly string[][] usuarios = { new[] { "12345678909", "seltara", "123456", "11222333000181" } };
        static readonly string[] situacoes = { "tp", "tt", "is", "im", "nt", "tf" };
        /// <summary>Os dados do RPS que a nota guarda e a consulta devolve.</summary>
        static readonly string[] campos = { "servico", "situacao", "valor", "base", "aliquota", "retencao_iss", "descricaoNF", "tomador_tipo", "tomador_cnpj", "tomador_razao" };
        readonly Notas notas = new Notas();

        public bool Atende(Requisicao requisicao)
        {
            return requisicao.Host == "testeiss.londrina.pr.gov.br" && requisicao.Caminho == "/ws/v1_01/sigiss_ws.php";
        }

        public void Responder(Requisicao requisicao, Resposta resposta)
        {
            var operacao = Soap.Operacao(requisicao);
            XmlElement dados = null;
            foreach (XmlNode no in operacao.ChildNodes)
                if (no is XmlElement) { dados = Soap.Filho(operacao, no.LocalName); break; }
            var erros = new List<string[]>();
            string retorno;
            // Only the fixed combination in usuarios is accepted, whereas the real service checks
            // the credentials registered with the municipality.
            if (dados == null) erros.Add(new[] { "20", "Chamada sem dados" });
            else if (!Array.Exists(usuarios, u => u[0] == Soap.Texto(dados, "cpf") && u[1] == Soap.Texto(dados, "senha")
                && u[2] == Soap.Texto(dados, "ccm") && u[3] == Soap.Texto(dados, "cnpj")))
                erros.Add(new[] { "10", "Usuário, senha, CCM ou CNPJ inválidos para o acesso ao web service" });
            if (operacao.LocalName == "ConsultarNfseServicoPrestado")
            {
                string texto = erros.Count == 0 ? Consultar(dados, erros) : " ";
                retorno = "<RetornoNota xsi:type=\"xsd:string\">" + Soap.Escapar(texto) + "</RetornoNota>";
            }
            else
            {
                Nota nota = null;
                if (erros.Count == 0 && operacao.LocalName == "GerarNota") nota = Gerar(dados, erros);
                else if (erros.Count == 0 && operacao.LocalName == "CancelarNota") nota = Cancelar(dados, erros);
                else if (erros.Count == 0) erros.Add(new[] { "20", "Operação não atendida: " + operacao.LocalName });
                retorno = "<RetornoNota xsi:type=\"tns:tcRetornoNota\"><Resultado xsi:type=\"xsd:int\">" + (erros.Count == 0 ? 1 : 0) + "</Resultado>"
                    + "<Nota xsi:type=\"xsd:int\">" + (nota == null ? 0 : nota.Numero) + "</Nota><LinkImpressao xsi:type=\"xsd:string\">"
                    + (nota == null ? "" : "http://testeiss.londrina.pr.gov.br/nfse/imprimir/" + nota.InscricaoMunicipal + "/" + nota.Numero + "/" + nota.CodigoVerificacao)
                    + "</LinkImpressao><autenticidade xsi:type=\"xsd:string\">" + (nota == null ? "" : nota.CodigoVerificacao) + "</autenticidade></RetornoNota>";
            }
            var mensagens = new StringBuilder("<Mensagens xsi:type=\"soapenc:Array\" soapenc:arrayType=\"tns:tcEstruturaDescricaoErros[" + erros.Count + "]\">");
            foreach (var erro in erros)
                mensagens.Append("<item xsi:type=\"tns:tcEstruturaDescricaoErros\"><id xsi:type=\"xsd:string\">" + erro[0] + "</id><DescricaoErro xsi:type=\"xsd:string\">"
                    + Soap.Escapar(erro[1]) + "</DescricaoErro></item>");
            resposta.Texto(Soap.Envelope("<tns:" + operacao.LocalName + "Response xmlns:tns=\"urn:sigiss_ws\">" + retorno + mensagens + "</Mensagens></tns:"
                + operacao.LocalName + "Response>", " soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\""));
        }

        static bool Valor(string texto)
        {
            decimal valor;
            return decimal.TryParse(texto, NumberStyles.AllowDecimalPoint, new CultureInfo("pt-BR"), out valor) && texto.IndexOf('.') < 0;
        }

        Nota Gerar(XmlElement rps, List<string[]> erros)
        {
            foreach (string campo in new[] { "valor", "base", "aliquota" })
                if (!Valor(Soap.Texto(rps, campo))) erros.Add(new[] { "21", "O campo " + campo + " deve ser um valor com vírgula decimal: '" + Soap.Texto(rps, campo) + "'" });
            if (Array.IndexOf(situacoes, Soap.Texto(rps, "situacao")) < 0) erros.Add(new[] { "22", "Situação tributária inválida: '" + Soap.Texto(rps, "situacao") + "'" });
            if (Soap.Texto(rps, "servico") == "0") erros.Add(new[] { "23", "Informe o código do serviço" });
            if (Soap.Texto(rps, "tomador_cnpj") == "") erros.Add(new[] { "24", "Informe o CPF/CNPJ do tomador" });
            if (notas.RpsJaInformado(Soap.Texto(rps, "cnpj"), Soap.Texto(rps, "rps_num"), Soap.Texto(rps, "rps_serie")))
                erros.Add(new[] { "40", "RPS " + Soap.Texto(rps, "rps_num") + " já convertido em nota" });
            if (erros.Count > 0) return null;
            var nota = notas.Emitir(Soap.Texto(rps, "cnpj"), Soap.Texto(rps, "ccm"), Soap.Texto(rps, "rps_num"), Soap.Texto(rps, "rps_serie"));
            foreach (string campo in campos) nota.Declaracao += "<" + campo + ">" + Soap.Escapar(Soap.Texto(rps, campo)) + "</" + campo + ">";
            return nota;
        }

        Nota Cancelar(XmlElement pedido, List<string[]> erros)
        {
            var nota = notas.Achar(Soap.Texto(pedido, "cnpj"), int.Parse(Soap.Texto(pedido, "nota")));
            if (nota == null) erros.Add(new[] { "30", "Nota " + Soap.Texto(pedido, "nota") + " não encontrada para o prestador" });
            else if (nota.Cancelamento != null) erros.Add(new[] { "31", "A nota " + nota.Numero + " já está cancelada" });
            else if (Soap.Texto(pedido, "motivo") == "") erros.Add(new[] { "32", "Informe o motivo do cancelamento" });
            else
            {
                nota.Cancelamento = DateTime.Now;
                nota.PedidoCancelamento = Soap.Texto(pedido, "motivo");
                return nota;
            }
            return null;
        }

        string Consultar(XmlElement pedido, List<string[]> erros)
        {
            var nota = notas.Achar(Soap.Texto(pedido, "cnpj"), int.Parse(Soap.Texto(pedido, "numero_nfse")));
            if (nota == null)
            {
                erros.Add(new[] { "30", "Nota " + Soap.Texto(pedido, "numero_nfse") + " não encontrada para o prestador" });
                return " ";
            }
            string situacao = nota.Cancelamento == null ? "<Situacao>Emitida</Situacao>" : "<Situacao>Cancelada</Situacao><DataCancelamento>"
                + nota.Cancelamento.Value.ToString("s") + "</DataCancelamento><Motivo>" + Soap.Escapar(nota.PedidoCancelamento) + "</Motivo>";
            return "<NotaFiscal><Numero>" + nota.Numero + "</Numero><autenticidade>" + nota.CodigoVerificacao + "</autenticidade><DataEmissao>"
                + nota.DataEmissao.ToString("s") + "</DataEmissao><Rps>" + nota.RpsNumero + "</Rps><Serie>" + Soap.Escapar(nota.RpsSerie) + "</Serie>"
                + nota.Declaracao + situacao + "</NotaFiscal>";
        }
    }
}
