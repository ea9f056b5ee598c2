/*
 * Implements the ISeltara operations for Maringá NFSe by handing each public call to a fresh
 * instance's Gerar, Cancelar or Consultar method for that city. Each of these builds its own SOAP
 * client, takes optional proxy settings from Nfse-Configura.xml under ccaminho, picks the endpoint
 * from nambiente and attaches the certificate returned by CarregaCertificado. Emission and
 * cancellation then sign the input XML, write it back over carqxml, check it against the schema
 * and send it. Consultation sends the input unsigned. Every response goes to the temporario
 * folder, is parsed again from there and reported through Funcoes.resposta_xml. The class has no
 * fields, so all state lives in locals and in files under ccaminho.
 */
namespace RenroVio {
    using System;
    using System.IO;
    using System.Net.Security;
    using System.Windows.Forms;
    using System.Xml;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Classe responsável pela implementação de integração com o sistema de Nfse
    /// </summary>
    public class Maringa_NFSe:ISeltara
    {
        /// <summary>
        /// idInte 
        /// Efetua a emissão de uma Nf
        /// </summary>
        /// <param name="nambiente">1 - Produção   2-Homologação   </param>
        /// <param name="cprefeitura"> Código da cidade conforme tabela </param>
        /// <param name="cusuario">Usuario de acesso o webService</param>
        /// <param name="csenha">Senha de Acesso o WebService</param>
        /// <param name="carqxml">Nome do arquivo de entrada juntamente com o caminho</param>
        /// <param name="ccaminho">Caminho aonde o sistema gerará o arquivo de retorno</param>
        public void Gerar(int nambiente, string cprefeitura, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            // cprefeitura is not forwarded. Since the class has no fields, the new instance
            // behaves just like this one would.
            Maringa_NFSe cls = new Maringa_NFSe();
            cls.GerarNFSe_Maringa(nambiente, cusuario, csenha, carqxml, ccaminho);
        }

        /// <summary>
        /// Efetua o cancelamento de uma Nf
        /// </summary>
        /// <param name="nambiente">1 - Produção   2-Homologação   </param>
        /// <param name="cprefeitura"> Código da cidade conforme tabela </param>
        /// <param name="cusuario">Usuario de acesso o webService</param>
        /// <param name="csenha">Senha de Acesso o WebService</param>
        /// <param name="carqxml">Nome do arquivo de entrada juntamente com o caminho</param>
        /// <param name="ccaminho">Caminho aonde o sistema gerará o arquivo de retorno</param>
        public void Cancelar(int nambiente, string cprefeitura, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            // Same delegation as Gerar: cprefeitura is dropped and the remaining arguments pass
            // through unchanged.
            Maringa_NFSe cls = new Maringa_NFSe();
            cls.CancelarNFSe_Maringa(nambiente, cusuario, csenha, carqxml, ccaminho);
        }

        /// <summary>
        /// Efetua a consulta de uma Nf
        /// </summary>
        /// <param name="nambiente">1 - Produção   2-Homologação   </param>
        /// <param name="cprefeitura"> Código da cidade conforme tabela </param>
        /// <param name="cusuario">Usuario de acesso o webService</param>
        /// <param name="csenha">Senha de Acesso o WebService</param>
        /// <param name="carqxml">Nome do arquivo de entrada juntamente com o caminho</param>
        /// <param name="ccaminho">Caminho aonde o sistema gerará o arquivo de retorno</param>
        public void Consultar(int nambiente, string cprefeitura, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            // Same delegation as Gerar, here to the consultation flow.
            Maringa_NFSe cls = new Maringa_NFSe();
            cls.ConsultarNFSe_Maringa(nambiente, cusuario, csenha, carqxml, ccaminho);
        }

        /// <summary>
        /// idInte 
        /// Efetua a emissão de uma Nf
        /// </summary>
        /// <param name="nambiente">1 - Produção   2-Homologação   </param>
        /// <param name="cusuario">Usuario de acesso o webService</param>
        /// <param name="csenha">Senha de Acesso o WebService</param>
        /// <param name="carqxml">Nome do arquivo de entrada juntamente com o caminho</param>
        /// <param name="ccaminho">Caminho aonde o sistema gerará o arquivo de retorno</param>
        public void GerarNFSe_Maringa(int nambiente, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            // The client is built on each call, so the proxy, URL and certificate set below apply
            // only to this request.
            RenroVio.Maringa.NfseServicesService NfseServicesService = new RenroVio.Maringa.NfseServicesService();
            #region Configurar o acesso ao webservice
            // Proxy settings are optional. If Nfse-Configura.xml is absent from ccaminho, this
            // method sets no proxy on the client.
            if (File.Exists(ccaminho + "\\Nfse-Configura.xml"))
            {
                string ProxyServidor2 = "";
                string ProxyUsuario2 = "";
                string ProxySenha2 = "";
                int ProxyPorta2 = 0;
                bool lProxy = false;


                // Every Nfse_configuracoes element is scanned, so if there are several, a later
                // element's values overwrite an earlier one's. A missing tag keeps its default:
                // empty strings, port 0, proxy off.
                XmlDocument doc = new XmlDocument();
                doc.Load(ccaminho + "\\Nfse-Configura.xml");
                XmlNodeList Pedido = doc.GetElementsByTagName("Nfse_configuracoes");
                foreach (XmlNode node in Pedido)
                {
                    XmlElement pedido = (XmlElement)node;
                    // Convert.ToBoolean accepts only "true" or "false", ignoring case.
                    // Convert.ToInt32 below needs a numeric port. Other text throws
                    // FormatException before any request is made.
                    if (pedido.GetElementsByTagName("Proxy")[0] != null)
                        lProxy = Convert.ToBoolean(pedido.GetElementsByTagName("Proxy")[0].InnerText);
                    if (pedido.GetElementsByTagName("ProxyServidor")[0] != null)
                        ProxyServidor2 = pedido.GetElementsByTagName("ProxyServidor")[0].InnerText;
                    if (pedido.GetElementsByTagName("ProxyUsuario")[0] != null)
                        ProxyUsuario2 = pedido.GetElementsByTagName("ProxyUsuario")[0].InnerText;
                    if (pedido.GetElementsByTagName("ProxySenha")[0] != null)
                        ProxySenha2 = pedido.GetElementsByTagName("ProxySenha")[0].InnerText;
                    if (pedido.GetElementsByTagName("ProxyPorta")[0] != null)
                        ProxyPorta2 = Convert.ToInt32(pedido.GetElementsByTagName("ProxyPorta")[0].InnerText);
                }
                // The proxy is set only when the Proxy tag read as true. Otherwise the server,
                // user, password and port just read are ignored.
                if (lProxy)
                {
                    NfseServicesService.Proxy = RenroVio.Funcoes.Proxy.DefinirProxy(ProxyServidor2, ProxyUsuario2, ProxySenha2, ProxyPorta2);
                }
            }
            #endregion
            // Only 1 selects production. Any other value, 2 or otherwise, selects the test
            // endpoint.
            if (nambiente == 1)
            {
                NfseServicesService.Url = "https://isse.maringa.pr.gov.br/ws/";
            }
            else
            {
                NfseServicesService.Url = "https://isseteste.maringa.pr.gov.br/ws/";
            }

            // The input file is loaded and serialized back to a string, so signing works on the
            // document's markup rather than on the file's raw bytes.
            XmlDocument xmlRps1 = new XmlDocument();
            xmlRps1.Load(carqxml);
            string xml1 = xmlRps1.InnerXml;
            // Starts at the current time. Each Rps with a DataEmissao replaces it, so the last
            // such Rps wins. Convert.ToDateTime uses the current culture. Its exception is thrown
            // outside the try block below, so it reaches the caller.
            DateTime data = DateTime.Now;

            XmlNodeList NotasFiscais = xmlRps1.GetElementsByTagName("Rps");
            foreach (XmlNode node in NotasFiscais)
            {
                XmlElement notafiscais = (XmlElement)node;
                if (notafiscais.GetElementsByTagName("DataEmissao")[0] != null)
                    data = Convert.ToDateTime(notafiscais.GetElementsByTagName("DataEmissao")[0].InnerText);
            }

            RenroVio.Services.Certificado2 certificado = new RenroVio.Services.Certificado2();
            int cd_erro;
            X509Certificate2 cert = new X509Certificate2();
            RenroVio.Services.Certificado cert1 = new RenroVio.Services.Certificado();
            // SelecionarCertificado is only reached when certificado.ini is missing from ccaminho.
            if (!System.IO.File.Exists(ccaminho + "\\certificado.ini"))
            {
                if (cert1.SelecionarCertificado(ccaminho))
                {
                    cert = cert1.oCertificado;
                }
            }
            // Whatever CarregaCertificado returns is the certificate attached to the client and
            // used for signing.
            cert = cert1.CarregaCertificado(ccaminho);
            // Adding it to ClientCertificates makes the HTTPS connection offer it for client
            // authentication.
            NfseServicesService.ClientCertificates.Add(cert);
            RenroVio.Services.AssinaturaDigital AssinDigit = new RenroVio.Services.AssinaturaDigital();
            // Signs the LoteRps element inside EnviarLoteRpsEnvio. A nonzero result skips
            // everything below, so this method writes no return file in that case.
            cd_erro = AssinDigit.Assinar(xml1, "EnviarLoteRpsEnvio", "LoteRps", cert);
            if (cd_erro == 0)
            {
                #region Gravar arquivo assinado em disco
                // The signed XML overwrites carqxml. The schema check below reads this signed
                // version from disk, so this write must come first.
                StreamWriter SW_2;
                SW_2 = File.CreateText(carqxml);
                SW_2.Write(AssinDigit.XMLStringAssinado);
                SW_2.Close();
                #endregion
                #region valida XML
                // Checks the file just written. A negative Retorno marks a failure, and
                // RetornoString holds the text to report.
                RenroVio.Services.ValidarXML VersaoSchema = new RenroVio.Services.ValidarXML(carqxml, 4115200);
                if (VersaoSchema.Retorno < 0)
                {
                    // On schema failure the input is moved to temporario and the validator's text
                    // becomes retorno\<name>-ret.xml. The method returns without contacting the
                    // web service.
                    string arquivo_xml = Funcoes.ExtrairNomeArq(carqxml, ".xml");
                    Funcoes.Move(carqxml, ccaminho + "\\temporario\\" + arquivo_xml + ".xml");
                    SW_2 = File.CreateText(ccaminho + "\\retorno\\" + arquivo_xml + "-ret.xml");
                    SW_2.Write(VersaoSchema.RetornoString);
                    SW_2.Close();
                    return;
                }
                #endregion
                // Chave starts as the sentinel "ERRO", so the test further down can tell whether
                // the response carried a CodigoVerificacao. Status stays a single space and nota
                // stays 0 unless the response supplies them.
                string Status = " ";
                string Chave = "ERRO";
                string msg = string.Empty;
                string correcao = string.Empty;
                int nota = 0;

                try
                {
                    // Any exception from the call, the write or the reload lands in the catch
                    // below, which shows a message box and writes the -ret file with its message.
                    xml1 = NfseServicesService.EnviarLoteRpsSincrono(AssinDigit.XMLStringAssinado);
                    // The response is written to temporario under the input's base name and then
                    // reloaded from there.
                    string arquivo_xml = Funcoes.ExtrairNomeArq(carqxml, ".xml");
                    SW_2 = File.CreateText(ccaminho + "\\temporario\\" + arquivo_xml + ".xml");
                    SW_2.Write(xml1);
                    SW_2.Close();
                    XmlDocument xmlRps = new XmlDocument();
                    // A null XmlResolver keeps Load from fetching external DTDs or entities that
                    // the response may reference.
                    xmlRps.XmlResolver = null;
                    xmlRps.Load(ccaminho + "\\temporario\\" + arquivo_xml + ".xml");

                    // GetElementsByTagName searches the whole document, so only the first Codigo,
                    // Mensagem and Correcao are used. If several error messages come back, just
                    // the first is reported.
                    if (xmlRps.GetElementsByTagName("Codigo")[0] != null)
                        Status = xmlRps.GetElementsByTagName("Codigo")[0].InnerText;
                    if (xmlRps.GetElementsByTagName("Mensagem")[0] != null)
                        msg = xmlRps.GetElementsByTagName("Mensagem")[0].InnerText;
                    if (xmlRps.GetElementsByTagName("Correcao")[0] != null)
                        correcao = xmlRps.GetElementsByTagName("Correcao")[0].InnerText;
                    if (xmlRps.GetElementsByTagName("CodigoVerificacao")[0] != null)
                        Chave = xmlRps.GetElementsByTagName("CodigoVerificacao")[0].InnerText;

                    // With no CodigoVerificacao the call counts as rejected. The server's Codigo
                    // is passed as status, the message is Mensagem plus " Correcao: " plus
                    // Correcao, and the temporario copy is kept.
                    if (Chave == "ERRO")
                    {
                        Chave = "";
                        Funcoes.resposta_xml(nambiente, Status, nota, Chave, ccaminho, carqxml, msg + " Correcao: " + correcao, DateTime.Now, "", xml1);
                    }
                    else
                    {
                        // On success each InfNfse is scanned, and with several, the last one's
                        // code and number win. A Numero that is not numeric or exceeds int range
                        // throws here, which lands in the catch and is reported as 9999.
                        XmlNodeList ChvNFe = xmlRps.GetElementsByTagName("InfNfse");
                        foreach (XmlNode node in ChvNFe)
                        {
                            XmlElement infNfse = (XmlElement)node;
                            if (infNfse.GetElementsByTagName("CodigoVerificacao")[0] != null)
                                Chave = infNfse.GetElementsByTagName("CodigoVerificacao")[0].InnerText;
                            if (infNfse.GetElementsByTagName("Numero")[0] != null)
                                nota = Convert.ToInt32(infNfse.GetElementsByTagName("Numero")[0].InnerText);
                        }
                        // The temporario copy is removed only on success. Rejections leave it on
                        // disk.
                        if (File.Exists(ccaminho + "\\temporario\\" + arquivo_xml + ".xml"))
                        {
                            File.Delete(ccaminho + "\\temporario\\" + arquivo_xml + ".xml");
                        }
                        // Reports the fixed status "100" with the parsed number, the verification
                        // code, the current time and the raw response.
                        Funcoes.resposta_xml(nambiente, "100", nota, Chave, ccaminho, carqxml, "Aprovado", DateTime.Now, string.Empty, xml1);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Status "9999", number 0, key "ERRO" and a single-space response body
                    // separate local failures from server rejections, which carry the server's own
                    // Codigo.
                    Funcoes.resposta_xml(nambiente, "9999", 0, "ERRO", ccaminho, carqxml, ex.Message, DateTime.Now, "", " ");
                }
            }
        }

        /// <summary>
        /// idInte 
        /// Efetua o cancelamento de uma Nf
        /// </summary>
        /// <param name="nambiente">1 - Produção   2-Homologação   </param>
        /// <param name="cusuario">Usuario de acesso o webService</param>
        /// <param name="csenha">Senha de Acesso o WebService</param>
        /// <param name="carqxml">Nome do arquivo de entrada juntamente com o caminho</param>
        /// <param name="ccaminho">Caminho aonde o sistema gerará o arquivo de retorno</param>
        public void CancelarNFSe_Maringa(int nambiente, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            // Client, proxy, endpoint and certificate are set up exactly as in GerarNFSe_Maringa.
            RenroVio.Maringa.NfseServicesService NfseServicesService = new RenroVio.Maringa.NfseServicesService();
            #region Configurar o acesso ao webservice
            if (File.Exists(ccaminho + "\\Nfse-Configura.xml"))
            {
                string ProxyServidor2 = "";
                string ProxyUsuario2 = "";
                string ProxySenha2 = "";
                int ProxyPorta2 = 0;
                bool lProxy = false;


                XmlDocument doc = new XmlDocument();
                doc.Load(ccaminho + "\\Nfse-Configura.xml");
                XmlNodeList Pedido = doc.GetElementsByTagName("Nfse_configuracoes");
                foreach (XmlNode node in Pedido)
                {
                    XmlElement pedido = (XmlElement)node;
                    if (pedido.GetElementsByTagName("Proxy")[0] != null)
                        lProxy = Convert.ToBoolean(pedido.GetElementsByTagName("Proxy")[0].InnerText);
                    if (pedido.GetElementsByTagName("ProxyServidor")[0] != null)
                        ProxyServidor2 = pedido.GetElementsByTagName("ProxyServidor")[0].InnerText;
                    if (pedido.GetElementsByTagName("ProxyUsuario")[0] != null)
                        ProxyUsuario2 = pedido.GetElementsByTagName("ProxyUsuario")[0].InnerText;
                    if (pedido.GetElementsByTagName("ProxySenha")[0] != null)
                        ProxySenha2 = pedido.GetElementsByTagName("ProxySenha")[0].InnerText;
                    if (pedido.GetElementsByTagName("ProxyPorta")[0] != null)
                        ProxyPorta2 = Convert.ToInt32(pedido.GetElementsByTagName("ProxyPorta")[0].InnerText);
                }
                if (lProxy)
                {
                    NfseServicesService.Proxy = RenroVio.Funcoes.Proxy.DefinirProxy(ProxyServidor2, ProxyUsuario2, ProxySenha2, ProxyPorta2);
                }
            }
            #endregion
            if (nambiente == 1)
            {
                NfseServicesService.Url = "https://isse.maringa.pr.gov.br/ws/";
            }
            else
            {
                NfseServicesService.Url = "https://isseteste.maringa.pr.gov.br/ws/";
            }

            // The cancellation request is read from carqxml and serialized to a string for
            // signing.
            XmlDocument xmlRps1 = new XmlDocument();
            xmlRps1.Load(carqxml);
            string xml1 = xmlRps1.InnerXml;

            RenroVio.Services.Certificado2 certificado = new RenroVio.Services.Certificado2();
            int cd_erro;
            X509Certificate2 cert = new X509Certificate2();
            RenroVio.Services.Certificado cert1 = new RenroVio.Services.Certificado();
            if (!System.IO.File.Exists(ccaminho + "\\certificado.ini"))
            {
                if (cert1.SelecionarCertificado(ccaminho))
                {
                    cert = cert1.oCertificado;
                }
            }
            cert = cert1.CarregaCertificado(ccaminho);
            NfseServicesService.ClientCertificates.Add(cert);
            RenroVio.Services.AssinaturaDigital AssinDigit = new RenroVio.Services.AssinaturaDigital();
            // Signs InfPedidoCancelamento inside Pedido. A nonzero result skips the rest with no
            // return file written.
            cd_erro = AssinDigit.Assinar(xml1, "Pedido", "InfPedidoCancelamento", cert);
            if (cd_erro == 0)
            {
                #region Gravar arquivo assinado em disco
                StreamWriter SW_2;
                // The signed request replaces carqxml before validation, so the validator checks
                // the signed version.
                SW_2 = File.CreateText(carqxml);
                SW_2.Write(AssinDigit.XMLStringAssinado);
                SW_2.Close();
                #endregion
                #region valida XML
                // Same schema check and failure handling as emission: the input moves to
                // temporario, the error goes to retorno, and no request is sent.
                RenroVio.Services.ValidarXML VersaoSchema = new RenroVio.Services.ValidarXML(carqxml, 4115200);
                if (VersaoSchema.Retorno < 0)
                {
                    string arquivo_xml = Funcoes.ExtrairNomeArq(carqxml, ".xml");
                    Funcoes.Move(carqxml, ccaminho + "\\temporario\\" + arquivo_xml + ".xml");
                    SW_2 = File.CreateText(ccaminho + "\\retorno\\" + arquivo_xml + "-ret.xml");
                    SW_2.Write(VersaoSchema.RetornoString);
                    SW_2.Close();
                    return;
                }
                #endregion
                string Status = " ";
                string Chave = "ERRO";
                string msg = string.Empty;
                string correcao = string.Empty;
                // The cancellation date defaults to the current time and is replaced only if the
                // response carries DataHora.
                DateTime DtCanc = DateTime.Now;
                int nota = 0;
                // No try block surrounds this call or the parsing below. Exceptions from the
                // service, the file writes or the Convert calls propagate to the caller, and no
                // return file is written for them here.
                xml1 = NfseServicesService.CancelarNfse(AssinDigit.XMLStringAssinado);

                string arquivo_xml1 = Funcoes.ExtrairNomeArq(carqxml, ".xml");
                SW_2 = File.CreateText(ccaminho + "\\temporario\\" + arquivo_xml1 + ".xml");
                SW_2.Write(xml1);
                SW_2.Close();
                XmlDocument xmlRps = new XmlDocument();
                xmlRps.XmlResolver = null;
                // The response is reloaded from temporario with external resolution off, as in
                // emission.
                xmlRps.Load(ccaminho + "\\temporario\\" + arquivo_xml1 + ".xml");
                {
                    if (xmlRps.GetElementsByTagName("Codigo")[0] != null)
                        Status = xmlRps.GetElementsByTagName("Codigo")[0].InnerText;
                    if (xmlRps.GetElementsByTagName("Mensagem")[0] != null)
                        msg = xmlRps.GetElementsByTagName("Mensagem")[0].InnerText;
                    if (xmlRps.GetElementsByTagName("Correcao")[0] != null)
                        correcao = xmlRps.GetElementsByTagName("Correcao")[0].InnerText;
                    // The presence of RetCancelamento decides success. Its text is used only for
                    // the sentinel test and is cleared before reporting.
                    if (xmlRps.GetElementsByTagName("RetCancelamento")[0] != null)
                        Chave = xmlRps.GetElementsByTagName("RetCancelamento")[0].InnerText;
                    if (Chave == "ERRO")
                    {
                        Chave = "";
                        // Rejection is reported with the server's Codigo and combined message, and
                        // the temporario copy is kept.
                        Funcoes.resposta_xml(nambiente, Status, nota, Chave, ccaminho, carqxml, msg + " Correcao: " + correcao, DateTime.Now, "", xml1);
                    }
                    else
                    {
                        // Number and date come from IdentificacaoNfse, and with several, the last
                        // wins. DataHora is parsed with Convert.ToDateTime in the current culture
                        // and throws if it can't be read.
                        XmlNodeList ChvNFe = xmlRps.GetElementsByTagName("IdentificacaoNfse");
                        foreach (XmlNode node in ChvNFe)
                        {
                            XmlElement identificacaoNfse = (XmlElement)node;
                            if (identificacaoNfse.GetElementsByTagName("Numero")[0] != null)
                                nota = Convert.ToInt32(identificacaoNfse.GetElementsByTagName("Numero")[0].InnerText);
                            if (identificacaoNfse.GetElementsByTagName("DataHora")[0] != null)
                                DtCanc = Convert.ToDateTime(identificacaoNfse.GetElementsByTagName("DataHora")[0].InnerText);
                        }
                        Chave = "";
                        if (File.Exists(ccaminho + "\\temporario\\" + arquivo_xml1 + ".xml"))
                        {
                            File.Delete(ccaminho + "\\temporario\\" + arquivo_xml1 + ".xml");
                        }
                        // Reports the fixed status "135" with the cancelled number, an empty key
                        // and the date from the response, or the fallback set earlier.
                        Funcoes.resposta_xml(nambiente, "135", nota, Chave, ccaminho, carqxml, "Aprovado", DtCanc, string.Empty, xml1);
                    }
                }
            }
        }
        /// <summary>
        /// idInte 
        /// Efetua a Consulta da Nota
        /// </summary>
        /// <param name="nambiente">1 - Produção   2-Homologação   </param>
        /// <param name="cusuario">Usuario de acesso o webService</param>
        /// <param name="csenha">Senha de Acesso o WebService</param>
        /// <param name="carqxml">Nome do arquivo de entrada juntamente com o caminho</param>
        /// <param name="ccaminho">Caminho aonde o sistema gerará o arquivo de retorno</param>
        public void ConsultarNFSe_Maringa(int nambiente, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            // Client, proxy, endpoint and certificate setup is the same as in the other two
            // operations.
            RenroVio.Maringa.NfseServicesService NfseServicesService = new RenroVio.Maringa.NfseServicesService();
            #region Configurar o acesso ao webservice
            if (File.Exists(ccaminho + "\\Nfse-Configura.xml"))
            {
                string ProxyServidor2 = "";
                string ProxyUsuario2 = "";
                string ProxySenha2 = "";
                int ProxyPorta2 = 0;
                bool lProxy = false;


                XmlDocument doc = new XmlDocument();
                doc.Load(ccaminho + "\\Nfse-Configura.xml");
                XmlNodeList Pedido = doc.GetElementsByTagName("Nfse_configuracoes");
                foreach (XmlNode node in Pedido)
                {
                    XmlElement pedido = (XmlElement)node;
                    if (pedido.GetElementsByTagName("Proxy")[0] != null)
                        lProxy = Convert.ToBoolean(pedido.GetElementsByTagName("Proxy")[0].InnerText);
                    if (pedido.GetElementsByTagName("ProxyServidor")[0] != null)
                        ProxyServidor2 = pedido.GetElementsByTagName("ProxyServidor")[0].InnerText;
                    if (pedido.GetElementsByTagName("ProxyUsuario")[0] != null)
                        ProxyUsuario2 = pedido.GetElementsByTagName("ProxyUsuario")[0].InnerText;
                    if (pedido.GetElementsByTagName("ProxySenha")[0] != null)
                        ProxySenha2 = pedido.GetElementsByTagName("ProxySenha")[0].InnerText;
                    if (pedido.GetElementsByTagName("ProxyPorta")[0] != null)
                        ProxyPorta2 = Convert.ToInt32(pedido.GetElementsByTagName("ProxyPorta")[0].InnerText);
                }
                if (lProxy)
                {
                    NfseServicesService.Proxy = RenroVio.Funcoes.Proxy.DefinirProxy(ProxyServidor2, ProxyUsuario2, ProxySenha2, ProxyPorta2);
                }
            }
            #endregion
            if (nambiente == 1)
            {
                NfseServicesService.Url = "https://isse.maringa.pr.gov.br/ws/";
            }
            else
            {
                NfseServicesService.Url = "https://isseteste.maringa.pr.gov.br/ws/";
            }

            // The consultation request is sent exactly as read, with no signing and no schema
            // check.
            XmlDocument xmlRps = new XmlDocument();
            xmlRps.Load(carqxml);
            string xml1 = xmlRps.InnerXml;
            string xml = string.Empty;

            string Status = " ";
            string Chave = "ERRO";
            string msg = string.Empty;
            string correcao = string.Empty;
            int nota = 0;
            RenroVio.Services.Certificado2 certificado = new RenroVio.Services.Certificado2();
            X509Certificate2 cert = new X509Certificate2();
            RenroVio.Services.Certificado cert1 = new RenroVio.Services.Certificado();
            // Certificate handling matches emission. Here the certificate is used only for the TLS
            // connection.
            if (!System.IO.File.Exists(ccaminho + "\\certificado.ini"))
            {
                if (cert1.SelecionarCertificado(ccaminho))
                {
                    cert = cert1.oCertificado;
                }
            }
            cert = cert1.CarregaCertificado(ccaminho);
            NfseServicesService.ClientCertificates.Add(cert);

            // The range query returns the response as a string. Any exception here or below
            // reaches the caller, since nothing catches it.
            xml = NfseServicesService.ConsultarNfseFaixa(xml1);
            StreamWriter SW_2;
            string arquivo_xml = Funcoes.ExtrairNomeArq(carqxml, ".xml");
            SW_2 = File.CreateText(ccaminho + "\\temporario\\" + arquivo_xml + ".xml");
            SW_2.Write(xml);
            SW_2.Close();
            // The same XmlDocument is reused. Load discards the request it held and parses the
            // saved response.
            xmlRps.XmlResolver = null;
            xmlRps.Load(ccaminho + "\\temporario\\" + arquivo_xml + ".xml");
            if (xmlRps.GetElementsByTagName("Codigo")[0] != null)
                Status = xmlRps.GetElementsByTagName("Codigo")[0].InnerText;
            if (xmlRps.GetElementsByTagName("Mensagem")[0] != null)
                msg = xmlRps.GetElementsByTagName("Mensagem")[0].InnerText;
            if (xmlRps.GetElementsByTagName("Correcao")[0] != null)
                correcao = xmlRps.GetElementsByTagName("Correcao")[0].InnerText;
            // A CodigoVerificacao anywhere in the response counts as success, even when the range
            // returns several notes.
            if (xmlRps.GetElementsByTagName("CodigoVerificacao")[0] != null)
                Chave = xmlRps.GetElementsByTagName("CodigoVerificacao")[0].InnerText;

            if (Chave == "ERRO")
            {
                Chave = "";
                // Rejection passes the server's Codigo with Mensagem and Correcao joined by "
                // Correcao ".
                Funcoes.resposta_xml(nambiente, Status, nota, Chave, ccaminho, carqxml, msg + " Correcao " + correcao, DateTime.Now, "", xml);
            }
            else
            {
                // Only Numero is read, and when several InfNfse are present, the last one's number
                // is reported.
                XmlNodeList ChvNFe = xmlRps.GetElementsByTagName("InfNfse");
                foreach (XmlNode node in ChvNFe)
                {
                    XmlElement infNfse = (XmlElement)node;
                    if (infNfse.GetElementsByTagName("Numero")[0] != null)
                        nota = Convert.ToInt32(infNfse.GetElementsByTagName("Numero")[0].InnerText);
                }
                // The verification code is cleared, so a successful consultation reports only the
                // note number.
                Chave = "";
                if (File.Exists(ccaminho + "\\temporario\\" + arquivo_xml + ".xml"))
                {
                    File.Delete(ccaminho + "\\temporario\\" + arquivo_xml + ".xml");
                }
                // Reports the fixed status "101" with the current time and the raw response, after
                // the temporario copy has been removed.
                Funcoes.resposta_xml(nambiente, "101", nota, Chave, ccaminho, carqxml, "Aprovado", DateTime.Now, string.Empty, xml);
            }
        }
    }
}
