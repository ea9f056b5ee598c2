/*
 * Turns NFS-e request XML files into calls on a ModuloEmissorNFSe service client, and records each
 * outcome through Funcoes.resposta_xml. Generation, cancellation and query each follow the same
 * path: load the request XML from carqxml, copy credentials and element texts into the request
 * object the client expects, point the client at the service address chosen by nambiente, call it,
 * and write a response from either the returned note data or the first error entry. Only
 * generation reads the optional proxy settings file in ccaminho, sets a timeout and shows errors
 * in a message box. Nothing is shared between calls; every operation builds its own client and
 * disposes it.
 */
using System;
using System.Xml;
using System.IO;
using RenroVio.Londrina;
using System.Windows.Forms;

namespace RenroVio
{
    /// <summary>
    /// Implements ISeltara for this municipal service; the three interface methods are thin entry
    /// points over the *_Londrina methods, which hold all the logic.
    /// </summary>
    public class Londrina_NFSe : ISeltara
    {
        /// <summary>
        /// Runs generation on a fresh instance rather than on this one; the instance holds no
        /// state, so the result is the same.
        /// </summary>
        public void Gerar(int nambiente, string cprefeitura, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            Londrina_NFSe cLondrinaNFSe = new Londrina_NFSe();
            cLondrinaNFSe.GerarNFSe_Londrina(nambiente, cusuario, csenha, carqxml, ccaminho);            
        }

        public void Cancelar(int nambiente, string cprefeitura, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            Londrina_NFSe cLondrinaNFSe = new Londrina_NFSe();
            cLondrinaNFSe.CancelarNFSe_Londrina(nambiente, cusuario, csenha, carqxml, ccaminho);
        }

        public void Consultar(int nambiente,string cprefeitura, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            Londrina_NFSe cLondrinaNFSe = new Londrina_NFSe();
            cLondrinaNFSe.ConsultarNFSe_Londrina(nambiente, cusuario, csenha, carqxml, ccaminho);
        }        

        /// <summary>
        /// Builds one RPS request from the XML in carqxml, sends it through GerarNota and writes
        /// the outcome as a response. Values arrive with dot decimals and are rewritten with commas
        /// before they are sent.
        /// </summary>
        public void GerarNFSe_Londrina(int nambiente, string cusuario, string csenha, string carqxml, string ccaminho)
        {

            ModuloEmissorNFSe clLondrina = new ModuloEmissorNFSe();

            tcDescricaoRps cLotLondon = new tcDescricaoRps();

            // Filled by GerarNota through its out parameter; it is read only when Resultado is not
            // 1.
            tcEstruturaDescricaoErros[] cErrLon;

            tcRetornoNota cRetLon = new tcRetornoNota();

            string ccodmun = "";
            string cdata2 = "";
            string canobase = "";
            string cmesbase = "";
            string cdiabase = "";
            string cXMLM = "";
            string cXMLU = "";
            string cXMLS = "";
            Int32 cXMLP = 0;
            bool cXMLC = false;

            // The proxy settings file is optional; without it the client keeps its default
            // connection settings.
            if (File.Exists(ccaminho + "\\Nfse-Configura.xml") == true)
            {
                cXMLM = "";
                cXMLU = "";
                cXMLS = "";
                cXMLP = 0;
                cXMLC = false;

                var cXML = new XmlDocument();
                // With no resolver, the loader does not fetch external DTDs or entities referenced
                // by the file.
                cXML.XmlResolver = null;

                cXML.Load(ccaminho + "\\Nfse-Configura.xml");

                // If the file holds several Nfse_configuracoes elements, each one overwrites the
                // values read before it, so the last one wins.
                foreach (XmlNode xnode in cXML.GetElementsByTagName("Nfse_configuracoes"))
                {
                    XmlElement xe = (XmlElement)xnode;

                    if (xe.GetElementsByTagName("Proxy")[0] != null)
                    {
                        // Convert.ToBoolean accepts only "true" or "false" in any case; text such
                        // as "1" throws, and so does a non-numeric ProxyPorta below.
                        cXMLC = Convert.ToBoolean(xe.GetElementsByTagName("Proxy")[0].InnerText);
                    }
                    if (xe.GetElementsByTagName("ProxyServidor")[0] != null)
                    {
                        cXMLM = xe.GetElementsByTagName("ProxyServidor")[0].InnerText;
                    }
                    if (xe.GetElementsByTagName("ProxyUsuario")[0] != null)
                    {
                        cXMLU = xe.GetElementsByTagName("ProxyUsuario")[0].InnerText;
                    }
                    if (xe.GetElementsByTagName("ProxySenha")[0] != null)
                    {
                        cXMLS = xe.GetElementsByTagName("ProxySenha")[0].InnerText;
                    }
                    if (xe.GetElementsByTagName("ProxyPorta")[0] != null)
                    {
                        cXMLP = Convert.ToInt32(xe.GetElementsByTagName("ProxyPorta")[0].InnerText);
                    }
                }

                // The server, user, password and port are used only when Proxy is true; otherwise
                // they are read and ignored.
                if(cXMLC == true)
                {
                    clLondrina.Proxy = (Funcoes.Proxy.DefinirProxy(cXMLM, cXMLU, cXMLS, cXMLP));
                }

            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // Loading happens outside the try below, so a missing or malformed request file throws
            // to the caller with no response written.
            doc.Load(carqxml);
           
            cLotLondon.cpf = cusuario;
            cLotLondon.senha = csenha;

            // Takes the first CodigoMunicipio anywhere in the document in document order, whether
            // it sits under the provider, the service or the recipient, and throws if there is
            // none. Later steps compare this value with 4113700 to choose the status mapping and
            // the recipient type.
            ccodmun = doc.GetElementsByTagName("CodigoMunicipio")[0].InnerText;
            // The value is thrown away. The read still throws when the element is absent, because
            // the indexer returns null.
            _ = doc.GetElementsByTagName("OptanteSimplesNacional")[0].InnerText;                                

            // An nambiente of 1 selects the HTTPS service host; any other value selects the test
            // host over plain HTTP. The same choice is repeated in the cancel and query methods.
            if (nambiente == 1)
            {                

                clLondrina.Url = "https://iss.londrina.pr.gov.br/ws//v1_01/sigiss_ws.php";
            }
            else
            {
                
                clLondrina.Url = "http://testeiss.londrina.pr.gov.br/ws/v1_01/sigiss_ws.php";
            }

            // Only generation sets a timeout; cancel and query keep the client's default.
            clLondrina.Timeout = 600000;
 
            XmlNodeList nodeNF_Prestador = doc.GetElementsByTagName("Prestador");
           
            // Cnpj and Cpf both write the same cnpj field, and Cpf is checked second, so it wins
            // when both are present. InscricaoMunicipal must parse as Int32, or Convert throws.
            foreach (XmlNode nodeInfNF_Prestador in nodeNF_Prestador)
            {
                XmlElement xe = (XmlElement)nodeInfNF_Prestador;

                if (xe.GetElementsByTagName("Cnpj")[0] != null)
                {
                    cLotLondon.cnpj = xe.GetElementsByTagName("Cnpj")[0].InnerText;
                }

                if (xe.GetElementsByTagName("Cpf")[0] != null)
                {
                    cLotLondon.cnpj = xe.GetElementsByTagName("Cpf")[0].InnerText;
                }

                if (xe.GetElementsByTagName("InscricaoMunicipal")[0] != null)
                {
                    cLotLondon.ccm = Convert.ToInt32(xe.GetElementsByTagName("InscricaoMunicipal")[0].InnerText);
                }      

            }

            // Inside Rps, the first Numero descendant is taken as the RPS number. If the document
            // holds several Rps elements, the last one sets the fields.
            XmlNodeList nodeNF_rps = doc.GetElementsByTagName("Rps");
           
            foreach (XmlNode nodeInfNF_rps in nodeNF_rps)
            {
                XmlElement xe = (XmlElement)nodeInfNF_rps;

                if (xe.GetElementsByTagName("Numero")[0] != null)
                {
                    cLotLondon.rps_num = Convert.ToInt32(xe.GetElementsByTagName("Numero")[0].InnerText);
                   
                }

                if (xe.GetElementsByTagName("Serie")[0] != null)
                {
                    cLotLondon.rps_serie = xe.GetElementsByTagName("Serie")[0].InnerText;
                }

                if (xe.GetElementsByTagName("DataEmissao")[0] != null)
                {
                    cdata2 = xe.GetElementsByTagName("DataEmissao")[0].InnerText;

                    // Takes fixed positions: characters 0–3 give the year, 5–6 the month and 8–9
                    // the day. Any text shorter than ten characters makes Substring throw.
                    canobase = cdata2.Substring(0, 4);
                    cmesbase = cdata2.Substring(5, 2);
                    cdiabase = cdata2.Substring(8, 2);

                    cLotLondon.rps_dia = Convert.ToInt32(cdiabase);
                    cLotLondon.rps_mes = Convert.ToInt32(cmesbase);
                    cLotLondon.rps_ano = Convert.ToInt32(canobase);
                }
                 
            }

            // Every Servico element overwrites the same request fields, so with several services
            // only the last one survives.
            XmlNodeList nodeNF_svc = doc.GetElementsByTagName("Servico");
      
            foreach (XmlNode nodeInfNF_svc in nodeNF_svc)
            {
                XmlElement xe = (XmlElement)nodeInfNF_svc;

                if (xe.GetElementsByTagName("ValorServicos")[0] != null)
                {
                    cLotLondon.valor = xe.GetElementsByTagName("ValorServicos")[0].InnerText;
                }

                // Turns a dot decimal into a comma decimal, for example "1500.75" into "1500,75".
                cLotLondon.valor = cLotLondon.valor.Replace(".", ",");

                // The tax base starts equal to the service value. It is reduced by deductions
                // below, and some status codes force it to zero.
                cLotLondon.@base = cLotLondon.valor;               

                if (xe.GetElementsByTagName("ValorDeducoes")[0] != null)
                {
                    // Deductions get the same comma swap and are subtracted; Convert.ToDecimal and
                    // Convert.ToString use the current culture. With comma decimals, "1000,00"
                    // minus "200.00" gives "800,00".
                    cLotLondon.@base = Convert.ToString(Convert.ToDecimal(cLotLondon.@base) - Convert.ToDecimal(xe.GetElementsByTagName("ValorDeducoes")[0].InnerText.Replace(".", ",")));
                }

                // Convert.ToString in the subtraction above formats with the current culture, so
                // the result is converted to comma form again.
                cLotLondon.@base = cLotLondon.@base.Replace(".", ",");              

                // The withheld ISS is set only when IssRetido is exactly "1"; any other value
                // leaves retencao_iss as it was.
                if (xe.GetElementsByTagName("IssRetido")[0] != null)
                {
                    if (xe.GetElementsByTagName("IssRetido")[0].InnerText == "1")
                    {
                        if (xe.GetElementsByTagName("ValorIss")[0] != null)
                        {
                            cLotLondon.retencao_iss = xe.GetElementsByTagName("ValorIss")[0].InnerText;
                        }

                        cLotLondon.retencao_iss = cLotLondon.retencao_iss.Replace(".", ",");
                    }
                }

                if (xe.GetElementsByTagName("ValorIr")[0] != null)                
                {
                    cLotLondon.ir = xe.GetElementsByTagName("ValorIr")[0].InnerText;                    
                }

                cLotLondon.ir = cLotLondon.ir.Replace(".", ",");

                if (xe.GetElementsByTagName("ValorPis")[0] != null)
                {
                    cLotLondon.pis = xe.GetElementsByTagName("ValorPis")[0].InnerText;
                }

                cLotLondon.pis = cLotLondon.pis.Replace(".", ",");

                if (xe.GetElementsByTagName("ValorCofins")[0] != null)
                {
                    cLotLondon.cofins = xe.GetElementsByTagName("ValorCofins")[0].InnerText;
                }

                cLotLondon.cofins = cLotLondon.cofins.Replace(".", ",");

                if (xe.GetElementsByTagName("ValorCsll")[0] != null)
                {
                    cLotLondon.csll = xe.GetElementsByTagName("ValorCsll")[0].InnerText;
                }

                cLotLondon.csll = cLotLondon.csll.Replace(".", ",");

                if (xe.GetElementsByTagName("ValorInss")[0] != null)
                {
                    cLotLondon.inss = xe.GetElementsByTagName("ValorInss")[0].InnerText;
                }

                cLotLondon.inss = cLotLondon.inss.Replace(".", ",");

                if (xe.GetElementsByTagName("Discriminacao")[0] != null)
                {
                    cLotLondon.descricaoNF = xe.GetElementsByTagName("Discriminacao")[0].InnerText;
                }

                // situacao can be written by up to four elements, in this order: ExigibilidadeISS,
                // ResponsavelRetencao, NaturezaOperacao and RegimeEspecialTributacao. Each element
                // that is present overwrites the earlier value, so the last one found decides the
                // code that is sent.
                if (xe.GetElementsByTagName("ExigibilidadeISS")[0] != null)
                {
                    cLotLondon.situacao = xe.GetElementsByTagName("ExigibilidadeISS")[0].InnerText;

                    // The codes are translated only when the document municipality is 4113700: "1"
                    // becomes "tp", "2" becomes "tt", "6" becomes "tf" with a zero base, and "3",
                    // "4" or "5" become "is". Any other municipality, or any other code, keeps the
                    // raw digit.
                    if (ccodmun == "4113700")
                    {
                        if (cLotLondon.situacao == "1")
                        {
                            cLotLondon.situacao = "tp";
                        }

                        if (cLotLondon.situacao == "2")
                        {
                            cLotLondon.situacao = "tt";
                        }

                        if (cLotLondon.situacao == "6")
                        {
                            cLotLondon.situacao = "tf";
                            cLotLondon.@base = "0,00";
                        }

                        // The single | evaluates all three comparisons; the result is the same as
                        // with ||.
                        if (cLotLondon.situacao == "3" | cLotLondon.situacao == "4" | cLotLondon.situacao == "5")
                        {
                            cLotLondon.situacao = "is";
                        }
                    }
                }

                if (xe.GetElementsByTagName("ResponsavelRetencao")[0] != null)
                {
                    // Here the municipality is not checked: "1" becomes "tt" and every other value
                    // is kept raw.
                    cLotLondon.situacao = xe.GetElementsByTagName("ResponsavelRetencao")[0].InnerText;

                    if (cLotLondon.situacao == "1")
                    {
                        cLotLondon.situacao = "tt";
                    }
                }
              
                if (xe.GetElementsByTagName("NaturezaOperacao")[0] != null)
                {
                    cLotLondon.situacao = xe.GetElementsByTagName("NaturezaOperacao")[0].InnerText;

                    if (ccodmun == "4113700")
                    {
                        if (cLotLondon.situacao == "1")
                        {
                            cLotLondon.situacao = "tp";
                        }

                        if (cLotLondon.situacao == "2")
                        {
                            cLotLondon.situacao = "tt";
                        }

                        // Unlike ExigibilidadeISS, "6" here maps to "is", and the base is left
                        // unchanged.
                        if (cLotLondon.situacao == "3" | cLotLondon.situacao == "4" | cLotLondon.situacao == "5" | cLotLondon.situacao == "6")
                        {
                            cLotLondon.situacao = "is";
                        }


                    }
                            
                }

                if (xe.GetElementsByTagName("RegimeEspecialTributacao")[0] != null)
                {
                    // When this element is present, it replaces situacao with its raw text even if
                    // that text is not "5", so mappings from earlier elements are lost.
                    cLotLondon.situacao = xe.GetElementsByTagName("RegimeEspecialTributacao")[0].InnerText;

                    if (ccodmun == "4113700" && cLotLondon.situacao == "5")
                    {
                        cLotLondon.situacao = "tf";
                        cLotLondon.@base = "0,00";
                    }

                }

                if (xe.GetElementsByTagName("Aliquota")[0] != null)
                {
                    cLotLondon.aliquota = xe.GetElementsByTagName("Aliquota")[0].InnerText;
                }

                cLotLondon.aliquota = cLotLondon.aliquota.Replace(".", ",");

                // Existence is checked inside Servico, but the value is read from the first
                // ItemListaServico in the whole document, and it must parse as Int32.
                if (xe.GetElementsByTagName("ItemListaServico")[0] != null)
                {
                    cLotLondon.servico = Convert.ToInt32(doc.GetElementsByTagName("ItemListaServico")[0].InnerText);
                }

                if (xe.GetElementsByTagName("CodigoTributacaoMunicipio")[0] != null)
                {
                    cLotLondon.cod_municipio_incidencia = xe.GetElementsByTagName("CodigoTributacaoMunicipio")[0].InnerText;
                }

                // This CodigoMunicipio is the first one inside Servico, which may differ from the
                // document-wide ccodmun.
                if (xe.GetElementsByTagName("CodigoMunicipio")[0] != null)
                {
                    cLotLondon.cod_municipio_prestacao_servico = xe.GetElementsByTagName("CodigoMunicipio")[0].InnerText;
                }

            }

            XmlNodeList nodeNF_toma = doc.GetElementsByTagName("Tomador");
           
            // Inside Tomador, Cpf overwrites Cnpj in tomador_cnpj when both exist. Numero is the
            // first Numero descendant of Tomador.
            foreach (XmlNode nodeInfNF_toma in nodeNF_toma)
            {
                XmlElement xe = (XmlElement)nodeInfNF_toma;

                if (xe.GetElementsByTagName("Cnpj")[0] != null)
                {
                    cLotLondon.tomador_cnpj = xe.GetElementsByTagName("Cnpj")[0].InnerText;
                }

                if (xe.GetElementsByTagName("Cpf")[0] != null)
                {
                    cLotLondon.tomador_cnpj = xe.GetElementsByTagName("Cpf")[0].InnerText;

                    if (ccodmun != "")
                    {
                        cLotLondon.tomador_tipo = 2;                       
                    }
                    else
                    {
                        cLotLondon.tomador_tipo = 1;                       
                    }
                       
                }

                if (xe.GetElementsByTagName("InscricaoMunicipal")[0] != null)
                {
                    cLotLondon.tomador_im = xe.GetElementsByTagName("InscricaoMunicipal")[0].InnerText;
                }

                if (xe.GetElementsByTagName("Email")[0] != null)
                {
                    cLotLondon.tomador_email = xe.GetElementsByTagName("Email")[0].InnerText;
                }

                if (xe.GetElementsByTagName("RazaoSocial")[0] != null)
                {
                    cLotLondon.tomador_razao = xe.GetElementsByTagName("RazaoSocial")[0].InnerText;
                }

                if (xe.GetElementsByTagName("Endereco")[0] != null)
                {
                    cLotLondon.tomador_endereco = xe.GetElementsByTagName("Endereco")[0].InnerText;
                }

                if (xe.GetElementsByTagName("Numero")[0] != null)
                {
                    cLotLondon.tomador_numero = xe.GetElementsByTagName("Numero")[0].InnerText;
                }

                if (xe.GetElementsByTagName("Complemento")[0] != null)
                {
                    cLotLondon.tomador_complemento = xe.GetElementsByTagName("Complemento")[0].InnerText;
                }

                if (xe.GetElementsByTagName("Bairro")[0] != null)
                {
                    cLotLondon.tomador_bairro = xe.GetElementsByTagName("Bairro")[0].InnerText;
                }

                if (xe.GetElementsByTagName("Cep")[0] != null)
                {
                    cLotLondon.tomador_CEP = xe.GetElementsByTagName("Cep")[0].InnerText;
                }

                if (xe.GetElementsByTagName("CodigoMunicipio")[0] != null)
                {
                    cLotLondon.tomador_cod_cidade = xe.GetElementsByTagName("CodigoMunicipio")[0].InnerText;

                    // The type is derived from the recipient city only when the Cpf branch did not
                    // already set it to 1 or 2. A recipient city of 4113700 gives 3, and any other
                    // city gives 4.
                    if (!((cLotLondon.tomador_tipo == 1) | (cLotLondon.tomador_tipo == 2)))
                    {
                        if (cLotLondon.tomador_cod_cidade == "4113700")
                        {
                            cLotLondon.tomador_tipo = 3;
                        }
                        else
                        {
                            cLotLondon.tomador_tipo = 4;
                        }
                    }
                }

                if (xe.GetElementsByTagName("Telefone")[0] != null)
                {
                    cLotLondon.tomador_fone = xe.GetElementsByTagName("Telefone")[0].InnerText;
                }

            }

            XmlNodeList nodeNF_cons = doc.GetElementsByTagName("ConstrucaoCivil");
            
            foreach (XmlNode nodeInfNF_cons in nodeNF_cons)
            {
                XmlElement xe = (XmlElement)nodeInfNF_cons;

            }


            // Failures inside this try, including an empty error array read at index 0, end in a
            // message box, and the response XML carries the message.
            try
            {
                // The service returns the note result and fills cErrLon through its out parameter.
                cRetLon = clLondrina.GerarNota(cLotLondon, out cErrLon);

                // A Resultado of 1 counts as success and writes code "1", the note number, the
                // authenticity code and the print link. Any other value reports the id and
                // description of the first error.
                if (cRetLon.Resultado == 1)
                {
                    Funcoes.resposta_xml(nambiente, "1", cRetLon.Nota, cRetLon.autenticidade, ccaminho, carqxml, "Aprovado", DateTime.Now, cRetLon.LinkImpressao,"");

                }

                else
                {
                    Funcoes.resposta_xml(nambiente, cErrLon[0].id, cRetLon.Nota, cRetLon.autenticidade, ccaminho, carqxml, Convert.ToString(cErrLon[0].DescricaoErro), DateTime.Now, "", "");

                }                                 
                

            }
            catch (System.Exception err)
            {
                // The box is modal, so the response file is written only after the user closes it.
                // The code then records "9999" with note 0 and the exception text.
                System.Windows.Forms.MessageBox.Show(err.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Funcoes.resposta_xml(nambiente, "9999", 0, "ERRO", ccaminho, carqxml, err.Message, DateTime.Now, "", " ");

            }

            clLondrina.Dispose();
        }

        /// <summary>
        /// Cancels one note described by a Pedido element. The credentials come from the
        /// parameters, and the provider, registration, reason and note number come from the file.
        /// </summary>
        public void CancelarNFSe_Londrina(int nambiente, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            ModuloEmissorNFSe clLondrina = new ModuloEmissorNFSe();

            tcDescricaoCancelaNota cCanNota = new tcDescricaoCancelaNota();            

            tcEstruturaDescricaoErros[] cErrCan;

            tcRetornoNota cRetLon = new tcRetornoNota();

            XmlDocument cXMLCan = new XmlDocument();
            cXMLCan.XmlResolver = null;

            // A load failure here is thrown to the caller before any response is written.
            cXMLCan.Load(carqxml);
            
            cCanNota.cpf = cusuario;
            cCanNota.senha = csenha;

            if (nambiente == 1)
            {                
                clLondrina.Url = "https://iss.londrina.pr.gov.br/ws//v1_01/sigiss_ws.php";
            }
            else
            {
               
                clLondrina.Url = "http://testeiss.londrina.pr.gov.br/ws/v1_01/sigiss_ws.php";
            }

            XmlNodeList nodeCanNfse = cXMLCan.GetElementsByTagName("Pedido");

            // As in generation, Cpf overwrites Cnpj, and with several Pedido elements the last one
            // wins. Both InscricaoMunicipal and Numero must parse as Int32.
            foreach (XmlNode canNode in nodeCanNfse)
            {
                XmlElement xe = (XmlElement)canNode;

                if (xe.GetElementsByTagName("Cnpj")[0] != null)
                {
                    cCanNota.cnpj = xe.GetElementsByTagName("Cnpj")[0].InnerText;
                }

                if (xe.GetElementsByTagName("Cpf")[0] != null)
                {
                    cCanNota.cnpj = xe.GetElementsByTagName("Cpf")[0].InnerText;
                }

                if (xe.GetElementsByTagName("InscricaoMunicipal")[0] != null)
                {
                    cCanNota.ccm = Convert.ToInt32(xe.GetElementsByTagName("InscricaoMunicipal")[0].InnerText);
                }

                if (xe.GetElementsByTagName("xJust")[0] != null)
                {
                    cCanNota.motivo = xe.GetElementsByTagName("xJust")[0].InnerText;
                }

                if (xe.GetElementsByTagName("Numero")[0] != null)
                {
                    cCanNota.nota = Convert.ToInt32(xe.GetElementsByTagName("Numero")[0].InnerText);
                }

            }


            // There is no catch here, unlike generation, so service and parse exceptions
            // propagate to the caller; the client is disposed either way.
            try
            {
                cRetLon = clLondrina.CancelarNota(cCanNota, out cErrCan);

                if (cRetLon.Resultado == 1)
                {
                    // In this branch, Resultado.ToString() is always "1", which matches the code
                    // that generation writes on success.
                    Funcoes.resposta_xml(nambiente, cRetLon.Resultado.ToString(), cRetLon.Nota, cRetLon.autenticidade, ccaminho, carqxml, "Aprovado", DateTime.Now, cRetLon.LinkImpressao,"");

                }
                else
                {
                    Funcoes.resposta_xml(nambiente, cErrCan[0].id, cRetLon.Nota, cRetLon.autenticidade, ccaminho, carqxml, Convert.ToString(cErrCan[0].DescricaoErro), DateTime.Now,"","");

                }
            }
            finally
            {
                clLondrina.Dispose();
            }
        }

        /// <summary>
        /// Looks up one issued note by its number and writes the text the service returns into the
        /// response.
        /// </summary>
        public void ConsultarNFSe_Londrina(int nambiente, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            ModuloEmissorNFSe clLondrina = new ModuloEmissorNFSe();

            tcConsultarNfseServicoPrestadoEnvio cConNota = new tcConsultarNfseServicoPrestadoEnvio();            

            tcEstruturaDescricaoErros[] cErrCon;

            string consNota;

            XmlDocument cXMLCon = new XmlDocument();
            cXMLCon.XmlResolver = null;

            cXMLCon.Load(carqxml);
            
            cConNota.cpf = cusuario;
            cConNota.senha = csenha;

            if (nambiente == 1)
            {               
                clLondrina.Url = "https://iss.londrina.pr.gov.br/ws//v1_01/sigiss_ws.php";
            }
            else
            {                
                clLondrina.Url = "http://testeiss.londrina.pr.gov.br/ws/v1_01/sigiss_ws.php";
            }

            // The query request has the same Pedido layout as cancellation, without a reason
            // field; Numero fills numero_nfse.
            XmlNodeList nodeCanNfse = cXMLCon.GetElementsByTagName("Pedido");

            foreach (XmlNode canNode in nodeCanNfse)
            {
                XmlElement xe = (XmlElement)canNode;

                if (xe.GetElementsByTagName("Cnpj")[0] != null)
                {
                    cConNota.cnpj = xe.GetElementsByTagName("Cnpj")[0].InnerText;
                }

                if(xe.GetElementsByTagName("Cpf")[0] != null)
                {
                    cConNota.cnpj = xe.GetElementsByTagName("Cpf")[0].InnerText;
                }

                if (xe.GetElementsByTagName("InscricaoMunicipal")[0] != null)
                {
                    cConNota.ccm = Convert.ToInt32(xe.GetElementsByTagName("InscricaoMunicipal")[0].InnerText);
                }

                 
                if (xe.GetElementsByTagName("Numero")[0] != null)
                {
                    cConNota.numero_nfse = Convert.ToInt32(xe.GetElementsByTagName("Numero")[0].InnerText);
                }

            }

            try
            {
                consNota = clLondrina.ConsultarNfseServicoPrestado(cConNota, out cErrCon);

                // A single space from the service marks failure; any other string, including an
                // empty one, is treated as a result and passed as the last response argument, with
                // the requested number standing in as the note.
                if(consNota != " ")
                {
                    Funcoes.resposta_xml(nambiente, "1", cConNota.numero_nfse, "", ccaminho, carqxml, "Processado", DateTime.Now, "", consNota);

                }
                else
                {
                    // Relies on the service filling cErrCon when it returns the single space. With no
                    // catch here, an empty array or a parse error reaches the caller.
                    Funcoes.resposta_xml(nambiente, cErrCon[0].id, cConNota.numero_nfse, "", ccaminho, carqxml, Convert.ToString(cErrCon[0].DescricaoErro), DateTime.Now,"","");
                }
            }
            finally
            {
                clLondrina.Dispose();
            }
        }



    }
}
