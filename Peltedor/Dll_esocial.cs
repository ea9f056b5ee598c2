/*
 * Wraps the eSocial and EFD-Reinf web services behind IEsocial. Each send or query method reads an
 * XML event file, loads a client certificate, reads an optional proxy setting from
 * e-social-Configura.xml on most paths, calls the production or restricted endpoint chosen by
 * nambiente, and returns the path of a file it wrote rather than the response itself. Send methods
 * sign the event with AssinaturaDigital, save the signed copy under esocial\temporario and check
 * it with ValidarXML; only when that check reports nothing do they wrap the event into a lot under
 * esocial\envio and transmit it. Responses and exception texts land under esocial\retorno, and
 * after each answered call Funcoes.resposta_xml receives the response code. All methods share the
 * ccaminho\esocial folder tree and the per-CNPJ .ini file that Certificado35 writes and the other
 * methods test for. A separate region offers passphrase-based encryption that carries its salt and
 * IV inside the output.
 */
using NFe.Certificado35;
using Seltara_certificado;
using Peltedor.br.gov.esocial.webservices;
using Peltedor.br.gov.esocial.webservices.consulta;
using Peltedor.br.gov.esocial.webservices.download;
using Peltedor.br.gov.reinf.webservices;
using Peltedor.br.gov.reinf.webservices.consulta;
using Peltedor.Services;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Peltedor
{
    /// <summary>
    /// Holds no state besides the two version strings: every call builds its own service client,
    /// certificate and XML documents, so calls affect each other only through files on disk and
    /// through ServicePointManager.SecurityProtocol, which each network method sets process-wide.
    /// </summary>
    public class Dll_esocial : IEsocial
    {
        /// <summary>
        /// Read only by versao_dll, which reports it as the library version.
        /// </summary>
        private string cversao = "2.17";

        /// <summary>
        /// Read only by versao_dll, which shows it verbatim as text; it is never parsed as a date.
        /// </summary>
        private string dtcomp = "12/01/2024";

        /// <summary>
        /// Returns ccaminho unchanged; nambiente and carqxml are ignored, so nothing is stored by
        /// this call.
        /// </summary>
        public string configurar(int nambiente, string carqxml, string ccaminho)
        {
            return ccaminho;
        }

        /// <summary>
        /// Builds a SQL Server connection string from fixed values and opens it. Both branches
        /// return 0, so the only visible failure is an exception from Open, for example a
        /// SqlException when the server can't be reached, and it propagates to the caller. The
        /// using block closes the connection on return.
        /// </summary>
        public int teste()
        {
            SqlConnectionStringBuilder oBuilder = new SqlConnectionStringBuilder();
            oBuilder.DataSource = "ServerName";
            oBuilder.InitialCatalog = "DatabaseName";
            oBuilder.UserID = "UserName";
            oBuilder.Password = "UserPassword";

            using (SqlConnection oConnection = new SqlConnection(oBuilder.ConnectionString))
            {
                oConnection.Open();
                if (oConnection.State == System.Data.ConnectionState.Open)
                {
                    return 0;
                }
                else
                    return 0;
            }
        }
        /// <summary>
        /// Entry point for eSocial sends. Any exception from EnviarLote, including file,
        /// certificate or XML load failures raised outside that method's own try block, is shown in
        /// a MessageBox, which blocks until it is dismissed, and is then rethrown by the bare throw
        /// with its stack intact.
        /// </summary>
        public string EnvLote(int nambiente, string carqxml, string ccaminho, string ccnpj, string cgrupo, string ctpinsc_emp, string cnrinsc_emp, string ctpinsc_tra, string cnrinsc_tra, string tag_assina, string ccamcert = "", string csenhacert = "")
        {
            try
            {
                string vstrXmlRetorno = EnviarLote(nambiente, carqxml, ccaminho, ccnpj, cgrupo, ctpinsc_emp, cnrinsc_emp, ctpinsc_tra, cnrinsc_tra, tag_assina, ccamcert, csenhacert);

                return vstrXmlRetorno;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                throw;
            }
        }
        /// <summary>
        /// Plain pass-through with no handler, so exceptions raised before ConsultarLote's try
        /// block reach the caller directly.
        /// </summary>
        public string ConsLote(int nambiente, string carqxml, string ccaminho, string ccnpj, string ccamcert = "", string csenhacert = "")
        {
            string vstrXmlRetorno = ConsultarLote(nambiente, carqxml, ccaminho, ccnpj, ccamcert, csenhacert);

            return vstrXmlRetorno;
        }
        /// <summary>
        /// Plain pass-through; unlike EnvLote there is no MessageBox here, although EnviarLotereinf
        /// shows one itself when signing throws.
        /// </summary>
        public string EnvLotereinf(int nambiente, string carqxml, string ccaminho, string ccnpj, string cgrupo, string ctpinsc_emp, string cnrinsc_emp, string ctpinsc_tra, string cnrinsc_tra, string tag_assina, string ccamcert = "", string csenhacert = "")
        {
            string vstrXmlRetorno = EnviarLotereinf(nambiente, carqxml, ccaminho, ccnpj, cgrupo, ctpinsc_emp, cnrinsc_emp, ctpinsc_tra, cnrinsc_tra, tag_assina, ccamcert, csenhacert);

            return vstrXmlRetorno;
        }
        /// <summary>
        /// Plain pass-through; ConsultarLoteReinf has no catch on its asynchronous branch, so
        /// network or parse errors there surface to the caller of this method.
        /// </summary>
        public string ConsLoteReinf(int nambiente, string carqxml, string ccaminho, string ccnpj, string ccamcert = "", string csenhacert = "")
        {
            string vstrXmlRetorno = ConsultarLoteReinf(nambiente, carqxml, ccaminho, ccnpj, ccamcert, csenhacert);

            return vstrXmlRetorno;
        }

        /// <summary>
        /// Differs from selcertificado only in letter case and returns exactly its message string.
        /// </summary>
        public string SelCertificado(string ccaminho, string ccnpj)
        {
            return selcertificado(ccaminho, ccnpj);
        }
        /// <summary>
        /// Joins three lines with \n: the version field, the build date text and the full path of
        /// the loaded assembly taken from Assembly.Location.
        /// </summary>
        public string versao_dll()
        {
            return "Versao: " + cversao + "\n" + "Dt Compilado: " + dtcomp + "\n" + "Caminho execução: " + Assembly.GetExecutingAssembly().Location;
        }
        /// <summary>
        /// Returns a display string and does not throw on selection failure: success gives the
        /// subject and NotAfter date, and any exception is folded into the returned text.
        /// </summary>
        public string selcertificado(string ccaminho, string ccnpj)
        {
            string retorno = "Certificado não selecionado.";

            Certificado2 oCertificado2 = new Certificado2();
            // Starts as a non-null empty certificate, so the null test below passes even when
            // SelecionarCertificado returns false; it fails only if oCertificado1.oCertificado
            // itself is null.
            System.Security.Cryptography.X509Certificates.X509Certificate2 oCertificado = new System.Security.Cryptography.X509Certificates.X509Certificate2();
            Certificado oCertificado1 = new Certificado();

            try
            {
                // The folder and CNPJ go to Certificado.SelecionarCertificado; its chosen
                // certificate is taken only when it returns true.
                if (oCertificado1.SelecionarCertificado(ccaminho, ccnpj))
                {
                    oCertificado = oCertificado1.oCertificado;
                }

                if (oCertificado != null)
                {
                    // ToShortDateString follows the current culture, so the date format in the
                    // message depends on machine settings.
                    retorno = "Certificado : " + oCertificado.Subject + " Dt Validade: " + oCertificado.NotAfter.ToShortDateString();
                }
            }
            catch (Exception ex)
            {

                // ex.ToString includes the exception type and stack trace, so the returned text
                // can run long.
                retorno = "Erro ao selecionar Certificado. " + ex.ToString();
            }
            return retorno;
        }

        /// <summary>
        /// Picks a certificate through CertificadoDigital35, which receives no folder or CNPJ. It
        /// stores the choice by writing the certificate subject to ccaminho\esocial\&lt;trimmed
        /// CNPJ&gt;.ini. When that file exists, the send and query methods skip store selection for
        /// that CNPJ.
        /// </summary>
        public string Certificado35(string ccaminho, string ccnpj)
        {
            CertificadoDigital35 oCertificadodigital35 = new CertificadoDigital35();
            System.Security.Cryptography.X509Certificates.X509Certificate2 oCertificado;
            string retorno = "Certificado não selecionado.";

            try
            {
                if (oCertificadodigital35.SelecionarCertificado35())
                {
                    oCertificado = oCertificadodigital35.oCertificado;
                    if (oCertificado != null)
                    {
                        // The false argument means overwrite, so the .ini holds only the latest
                        // subject. Encoding.Default depends on the runtime and machine, so whoever
                        // reads this file must use the same encoding for accented subjects. A
                        // missing esocial folder, or a null ccnpj at Trim, throws, and the catch
                        // below turns that into the returned message.
                        using (StreamWriter sw = new StreamWriter(ccaminho + @"\" + "esocial" + @"\" + ccnpj.Trim() + ".ini", false, Encoding.Default))
                        {
                            sw.WriteLine(oCertificado.Subject.ToString());
                        }
                        // The date shown here is the certificate's NotBefore, formatted by the
                        // current culture.
                        retorno = "Certificado : " + oCertificado.Subject.ToString() + " Dt Validade: " + oCertificado.NotBefore.ToShortDateString();
                    }
                }
            }
            catch (Exception ex)
            {
                retorno = "Erro ao selecionar Certificado. " + ex.ToString();
            }

            return retorno;
        }
        /// <summary>
        /// Forces a blocking full collection and then waits until the finalizer queue drains.
        /// SuppressFinalize(this) only marks this instance so that the runtime won't call a
        /// finalizer for it.
        /// </summary>
        public void fechar_thread()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Signs one eSocial event and sends it as a single-event lot. The returned path is
        /// retorno\&lt;name&gt;-envLote-ret.xml when the service answers, and
        /// retorno\&lt;name&gt;-ret.xml for validation errors, signing codes or exceptions inside
        /// the send block. A missing input file, tag element or Id attribute, a certificate load
        /// failure or a bad config value throws out of the method.
        /// </summary>
        public string EnviarLote(int nambiente, string carqxml, string ccaminho, string ccnpj, string cgrupo,
            string ctpinsc_emp, string cnrinsc_emp, string ctpinsc_tra, string cnrinsc_tra, string tag_assina, string ccamcert = "", string csenhacert = "")
        {
            // Process-wide: this replaces the enabled protocol set with TLS 1.2 alone for every
            // later HTTPS connection in the process, not only for this client.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            ServicoEnviarLoteEventos oServicoEnviarLoteEventos = new ServicoEnviarLoteEventos();

            // Runs on every send, ahead of the ValidarXML step below, and builds the eSocial list
            // rather than the Reinf one.
            ValidarXML.SchemaXML.CriarListaIDXML();
            //Definir o end. do serv. diferente para o PPRD
            if (File.Exists(ccaminho + @"\" + "e-social-Configura.xml"))
            {
                // Proxy use defaults to off; the configuration file is optional and is read only
                // when it exists directly in ccaminho.
                string ProxyServidor = "",
                       ProxyUsuario = "",
                       ProxySenha = "";
                int ProxyPorta = 0;
                bool Proxy = false;

                XmlDocument loadXML = new XmlDocument();
                loadXML.Load(ccaminho + @"\" + "e-social-Configura.xml");
                // Every e-social_configuracoes element is read in document order, and each tag
                // found overwrites the earlier value. With several such elements the last one wins
                // field by field, and a missing tag keeps the default above.
                XmlNodeList nodeList = loadXML.GetElementsByTagName("e-social_configuracoes");
                foreach (XmlNode carregaresetorelemento_reader in nodeList)
                {
                    XmlElement carregaresetorelemento = (XmlElement)carregaresetorelemento_reader;

                    // Convert.ToBoolean accepts True or False in any letter case and throws
                    // FormatException for anything else, such as 1 or yes; this method does not
                    // catch that.
                    if (carregaresetorelemento.GetElementsByTagName("Proxy")[0] != null)
                        Proxy = System.Convert.ToBoolean(carregaresetorelemento.GetElementsByTagName("Proxy")[0].InnerText);
                    if (carregaresetorelemento.GetElementsByTagName("ProxyServidor")[0] != null)
                        ProxyServidor = carregaresetorelemento.GetElementsByTagName("ProxyServidor")[0].InnerText;
                    if (carregaresetorelemento.GetElementsByTagName("ProxyUsuario")[0] != null)
                        ProxyUsuario = carregaresetorelemento.GetElementsByTagName("ProxyUsuario")[0].InnerText;
                    if (carregaresetorelemento.GetElementsByTagName("ProxySenha")[0] != null)
                        ProxySenha = carregaresetorelemento.GetElementsByTagName("ProxySenha")[0].InnerText;
                    // Convert.ToInt32 throws FormatException on empty or non-numeric text and
                    // OverflowException past the int range. The port is parsed even when Proxy is
                    // false.
                    if (carregaresetorelemento.GetElementsByTagName("ProxyPorta")[0] != null)
                        ProxyPorta = Convert.ToInt32(carregaresetorelemento.GetElementsByTagName("ProxyPorta")[0].InnerText);

                }

                // Unless Proxy is true, the other proxy fields are read but not applied.
                if (Proxy)
                {
                    oServicoEnviarLoteEventos.Proxy = Funcoes.Proxy.DefinirProxy(ProxyServidor, ProxyUsuario, ProxySenha, ProxyPorta);
                }

            }

            // Only 1 selects production; every other value, for example 0 or 3, goes to the
            // restricted production environment.
            if (nambiente == 1)
                oServicoEnviarLoteEventos.Url = "https://webservices.envio.esocial.gov.br/servicos/empregador/enviarloteeventos/WsEnviarLoteEventos.svc";
            else
                oServicoEnviarLoteEventos.Url = "https://webservices.producaorestrita.esocial.gov.br/servicos/empregador/enviarloteeventos/WsEnviarLoteEventos.svc";

            XmlDocument conteudoXML = new XmlDocument();
            conteudoXML.Load(carqxml);
            // Holds the whole input document as text, including any XML declaration; this string
            // is what gets signed.
            string CabecalhoSOAP = conteudoXML.InnerXml;
            // Base name for every file this call writes, so two calls whose inputs share a name
            // overwrite each other's outputs.
            string vNomeArq = Funcoes.ExtrairNomeArq(carqxml, ".xml");
            // Id of the first element named tag_assina, which later becomes the evento Id in the
            // lot. Item(0) is null if the tag is absent and Attributes["Id"] is null if the
            // attribute is missing; either way a NullReferenceException escapes. The lookup is
            // case-sensitive, so an attribute spelled id is not found.
            string vIDArq = conteudoXML.GetElementsByTagName(tag_assina).Item(0).Attributes["Id"].Value;
            string vStrXmlRetorno = string.Empty;

            Certificado2 oCert2 = new Certificado2();
            System.Security.Cryptography.X509Certificates.X509Certificate2 oCertificado = new System.Security.Cryptography.X509Certificates.X509Certificate2();
            Certificado oCert = new Certificado();
            // Store selection is tried only when no .ini exists for this CNPJ and both the
            // certificate path and the password are empty strings; null values do not count as
            // empty here.
            if (!File.Exists(ccaminho + @"\" + "esocial" + @"\" + ccnpj.Trim() + ".ini"))
            {
                if (ccamcert == "" && csenhacert == "")
                {
                    //tenta carregar o certificado pelo store
                    if (oCert.SelecionarCertificado(ccaminho, ccnpj))
                    {
                        oCertificado = oCert.oCertificado;
                    }
                }
            }
            // This assignment runs on every path, so the certificate used for TLS and for signing
            // is always the one CarregaCertificado returns for the folder, CNPJ and optional file
            // path and password.
            oCertificado = oCert.CarregaCertificado(ccaminho, ccnpj, ccamcert, csenhacert);
            oServicoEnviarLoteEventos.ClientCertificates.Add(oCertificado);
            AssinaturaDigital oAssinatura = new AssinaturaDigital();
            int retAss = 0;
            // Signs the element named tag_assina under the eSocial root with the same certificate.
            // A return of 0 is taken as success, and any other value is written out below as the
            // error code.
            retAss = oAssinatura.Assinar(CabecalhoSOAP, "eSocial", tag_assina, oCertificado, false);

            if (retAss == 0)
            {
                // The signed copy is saved first because ValidarXML reads it from disk. If
                // esocial\temporario does not exist, CreateText throws DirectoryNotFoundException,
                // which is not caught here.
                String FilePath = ccaminho + @"\esocial\temporario\" + vNomeArq + "-envLote-ass.xml";

                StreamWriter SW_2;
                SW_2 = File.CreateText(FilePath);
                SW_2.Write(oAssinatura.XMLStringAssinado);
                SW_2.Close();

                ValidarXML ValidaXml = new ValidarXML(FilePath, tag_assina);
                // Retorno above 0 means the check reported problems; 0 or less lets the lot be
                // built and sent.
                ValidaXml.Validar(FilePath);
                if (ValidaXml.Retorno > 0)
                {
                    // On a failed check the signed file is renamed to temporario\<name>.xml, the
                    // validator's text becomes the returned file, and nothing is transmitted.
                    Funcoes.Move(FilePath, ccaminho + @"\esocial\temporario\" + vNomeArq + ".xml");
                    SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml");
                    SW_2.Write(ValidaXml.RetornoString);
                    SW_2.Close();
                    vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml";
                }
                else
                {
                    // Wraps the signed event in an envioLoteEventos envelope holding exactly one
                    // event. grupo and the employer and transmitter tpInsc/nrInsc values are
                    // inserted as given, without escaping, so they must already be valid XML text.
                    StringBuilder sXML = new StringBuilder();
                    sXML.Append(@"<?xml version=""1.0"" encoding=""utf-8""?>");
                    sXML.Append(@"<eSocial xmlns=""http://www.esocial.gov.br/schema/lote/eventos/envio/v1_1_1"">");
                    sXML.AppendFormat(@"<envioLoteEventos grupo=""{0}"">", cgrupo);
                    sXML.Append(@"<ideEmpregador>");
                    sXML.AppendFormat(@"<tpInsc>{0}</tpInsc>", ctpinsc_emp);
                    sXML.AppendFormat(@"<nrInsc>{0}</nrInsc>", cnrinsc_emp);
                    sXML.Append(@"</ideEmpregador>");
                    sXML.Append(@"<ideTransmissor>");
                    sXML.AppendFormat(@"<tpInsc>{0}</tpInsc>", ctpinsc_tra);
                    sXML.AppendFormat(@"<nrInsc>{0}</nrInsc>", cnrinsc_tra);
                    sXML.Append(@"</ideTransmissor>");
                    sXML.Append(@"<eventos>");
                    sXML.AppendFormat(@"<evento Id=""{0}"">", vIDArq);
                    // Removes the signed document's declaration so it can sit inside evento.
                    // Replace matches only the exact text with UTF-8 in upper case and double
                    // quotes; a declaration written any other way stays, and loading the envelope
                    // below then throws into the catch.
                    sXML.Append(oAssinatura.XMLStringAssinado.Replace(@"<?xml version=""1.0"" encoding=""UTF-8""?>", ""));
                    sXML.Append(@"</evento>");
                    sXML.Append(@"</eventos>");
                    sXML.Append(@"</envioLoteEventos>");
                    sXML.Append(@"</eSocial>");
                    // The lot is saved under envio and reloaded from disk, so what goes out is
                    // exactly the saved file.
                    SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\envio\" + vNomeArq + "-envLote.xml");
                    SW_2.Write(sXML.ToString());
                    SW_2.Close();
                    carqxml = ccaminho + @"\" + "esocial" + @"\envio\" + vNomeArq + "-envLote.xml";

                    try
                    {
                        XmlDocument conteudoEnv = new XmlDocument();
                        conteudoEnv.Load(carqxml);
                        XmlElement wsElem = conteudoEnv.DocumentElement;

                        // Synchronous SOAP call whose request body is the envelope's root element.
                        XmlElement wsResult = oServicoEnviarLoteEventos.EnviarLoteEventos(wsElem);
                        SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-envLote-ret.xml");
                        SW_2.Write(wsResult.OuterXml);
                        SW_2.Close();
                        vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-envLote-ret.xml";
                        // Uses the first cdResposta in document order. If the answer has none,
                        // indexing yields null and the NullReferenceException is caught below
                        // after the response file has already been written.
                        string cdResult = wsResult.GetElementsByTagName("cdResposta")[0].InnerText.Trim();
                        // Passes the code, the esocial folder, the sent lot's path, the current
                        // time and the raw response to Funcoes.resposta_xml; the returned path
                        // stays the -envLote-ret.xml written above.
                        Funcoes.resposta_xml(cdResult, ccaminho + @"\" + "esocial", carqxml, DateTime.Now, wsResult.OuterXml);

                    }
                    catch (Exception exp)
                    {
                        // Any failure from loading the envelope through resposta_xml ends here.
                        // The exception text replaces the result, so the caller gets a path
                        // instead of an exception.
                        SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml");
                        SW_2.Write(exp.ToString());
                        SW_2.Close();
                        vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml";
                    }
                }

            }
            else
            {
                // Signing returned a nonzero code, which is saved as text, for example
                // "Assinatura: 3". No validation or send takes place.
                StreamWriter SW_2;
                SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml");
                SW_2.Write("Assinatura: " + retAss.ToString());
                SW_2.Close();
                vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml";

            }

            // Disposes the SOAP client on normal exit; exceptions that escape earlier skip this
            // call.
            oServicoEnviarLoteEventos.Dispose();
            return vStrXmlRetorno;


        }

        /// <summary>
        /// Queries the status of a sent eSocial lot, passing the query XML from carqxml as the
        /// request body without signing it. The answer is written to retorno\&lt;name&gt;-ret.xml,
        /// but the method then returns a path under temporario or backup chosen by the response
        /// code, not the path it wrote. On an exception inside the try block, the returned path is
        /// the retorno file holding the error text.
        /// </summary>
        public string ConsultarLote(int nambiente, string carqxml, string ccaminho, string ccnpj, string ccamcert = "", string csenhacert = "")
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            ServicoConsultarLoteEventos oServicoConsultarLoteEventos = new ServicoConsultarLoteEventos();

            //Definir o end. do serv. diferente para o PPRD
            if (File.Exists(ccaminho + @"\" + "e-social-Configura.xml"))
            {
                // Same optional proxy read as in EnviarLote; parse errors here escape the method.
                string ProxyServidor = "",
                       ProxyUsuario = "",
                       ProxySenha = "";
                int ProxyPorta = 0;
                bool Proxy = false;

                XmlDocument loadXML = new XmlDocument();
                loadXML.Load(ccaminho + @"\" + "e-social-Configura.xml");
                XmlNodeList nodeList = loadXML.GetElementsByTagName("e-social_configuracoes");
                foreach (XmlNode carregaresetorelemento_reader in nodeList)
                {
                    XmlElement carregaresetorelemento = (XmlElement)carregaresetorelemento_reader;

                    if (carregaresetorelemento.GetElementsByTagName("Proxy")[0] != null)
                        Proxy = System.Convert.ToBoolean(carregaresetorelemento.GetElementsByTagName("Proxy")[0].InnerText);
                    if (carregaresetorelemento.GetElementsByTagName("ProxyServidor")[0] != null)
                        ProxyServidor = carregaresetorelemento.GetElementsByTagName("ProxyServidor")[0].InnerText;
                    if (carregaresetorelemento.GetElementsByTagName("ProxyUsuario")[0] != null)
                        ProxyUsuario = carregaresetorelemento.GetElementsByTagName("ProxyUsuario")[0].InnerText;
                    if (carregaresetorelemento.GetElementsByTagName("ProxySenha")[0] != null)
                        ProxySenha = carregaresetorelemento.GetElementsByTagName("ProxySenha")[0].InnerText;
                    if (carregaresetorelemento.GetElementsByTagName("ProxyPorta")[0] != null)
                        ProxyPorta = Convert.ToInt32(carregaresetorelemento.GetElementsByTagName("ProxyPorta")[0].InnerText);

                }

                if (Proxy)
                {
                    oServicoConsultarLoteEventos.Proxy = Funcoes.Proxy.DefinirProxy(ProxyServidor, ProxyUsuario, ProxySenha, ProxyPorta);
                }

            }

            // Only 1 selects the production query host; any other value selects the restricted
            // one.
            if (nambiente == 1)
                oServicoConsultarLoteEventos.Url = "https://webservices.consulta.esocial.gov.br/servicos/empregador/consultarloteeventos/WsConsultarLoteEventos.svc";
            else
                oServicoConsultarLoteEventos.Url = "https://webservices.producaorestrita.esocial.gov.br/servicos/empregador/consultarloteeventos/WsConsultarLoteEventos.svc";

            XmlDocument conteudoXML = new XmlDocument();
            conteudoXML.Load(carqxml);
            // The document element itself is sent, unchanged and unsigned.
            XmlElement CabecalhoSOAP = conteudoXML.DocumentElement;
            string vStrXmlRetorno = string.Empty;
            string vNomeArq = Funcoes.ExtrairNomeArq(carqxml, ".xml");

            Certificado2 oCert2 = new Certificado2();
            System.Security.Cryptography.X509Certificates.X509Certificate2 oCertificado = new System.Security.Cryptography.X509Certificates.X509Certificate2();
            Certificado oCert = new Certificado();
            // Same certificate rule as in EnviarLote: the certificate attached is the one
            // CarregaCertificado returns.
            if (!File.Exists(ccaminho + @"\" + "esocial" + @"\" + ccnpj.Trim() + ".ini"))
            {
                if (ccamcert == "" && csenhacert == "")
                {
                    //tenta carregar o certificado pelo store
                    if (oCert.SelecionarCertificado(ccaminho, ccnpj))
                    {
                        oCertificado = oCert.oCertificado;
                    }
                }
            }
            oCertificado = oCert.CarregaCertificado(ccaminho, ccnpj, ccamcert, csenhacert);
            oServicoConsultarLoteEventos.ClientCertificates.Add(oCertificado);

            try
            {
                XmlElement wsResult = oServicoConsultarLoteEventos.ConsultarLoteEventos(CabecalhoSOAP);
                StreamWriter SW_2;
                SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml");
                SW_2.Write(wsResult.OuterXml);
                SW_2.Close();
                // If the first cdResposta in document order is 201, the second one's code is used
                // instead, so an outer 201 with an inner 301 yields 301. If there is no second
                // cdResposta, [1] is null and the exception goes to the catch.
                string cdResult = wsResult.GetElementsByTagName("cdResposta")[0].InnerText.Trim();
                if (cdResult == "201")
                {
                    cdResult = wsResult.GetElementsByTagName("cdResposta")[1].InnerText.Trim();
                }

                vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml";


                // resposta_xml receives the retorno path just written, not the path this method
                // finally returns.
                Funcoes.resposta_xml(cdResult, ccaminho + @"\" + "esocial", vStrXmlRetorno, DateTime.Now, wsResult.OuterXml);
                // Code 201 selects backup\<AnoMesSalvo>\<name>-ret.xml and any other code selects
                // temporario\<name>-ret.xml. Because of the substitution above, the code stays 201
                // only when the second cdResposta is also 201.
                if (cdResult != "201")
                {
                    vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\temporario\" + vNomeArq + "-ret.xml";
                }
                else
                {
                    vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\backup\" + Funcoes.AnoMesSalvo(DateTime.Now) + @"\" + vNomeArq + "-ret.xml";
                }
            }
            catch (Exception exp)
            {
                // Errors inside the try, including a missing cdResposta, become a text file and a
                // normal return.
                StreamWriter SW_2;
                SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml");
                SW_2.Write(exp.ToString());
                SW_2.Close();
                vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml";
            }

            oServicoConsultarLoteEventos.Dispose();
            return vStrXmlRetorno;
        }

        /// <summary>
        /// Requests eSocial event downloads. It follows EnviarLote's sign, save and validate steps,
        /// but sends the signed request itself with only a UTF-8 declaration added, instead of
        /// wrapping it in a lot envelope. Return paths and error handling match EnviarLote.
        /// </summary>
        public string DownloadEventoesocial(int nambiente, string carqxml, string ccaminho, string ccnpj, string tag_assina, string ccamcert = "", string csenhacert = "")
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            WsSolicitarDownloadEventos oWsSolicitarDownloadEventos = new WsSolicitarDownloadEventos();

            // Builds the same eSocial schema list that sends use.
            ValidarXML.SchemaXML.CriarListaIDXML();
            //Definir o end. do serv. diferente para o PPRD
            if (File.Exists(ccaminho + @"\" + "e-social-Configura.xml"))
            {
                string ProxyServidor = "",
                       ProxyUsuario = "",
                       ProxySenha = "";
                int ProxyPorta = 0;
                bool Proxy = false;

                XmlDocument loadXML = new XmlDocument();
                loadXML.Load(ccaminho + @"\" + "e-social-Configura.xml");
                XmlNodeList nodeList = loadXML.GetElementsByTagName("e-social_configuracoes");
                foreach (XmlNode carregaresetorelemento_reader in nodeList)
                {
                    XmlElement carregaresetorelemento = (XmlElement)carregaresetorelemento_reader;

                    if (carregaresetorelemento.GetElementsByTagName("Proxy")[0] != null)
                        Proxy = System.Convert.ToBoolean(carregaresetorelemento.GetElementsByTagName("Proxy")[0].InnerText);
                    if (carregaresetorelemento.GetElementsByTagName("ProxyServidor")[0] != null)
                        ProxyServidor = carregaresetorelemento.GetElementsByTagName("ProxyServidor")[0].InnerText;
                    if (carregaresetorelemento.GetElementsByTagName("ProxyUsuario")[0] != null)
                        ProxyUsuario = carregaresetorelemento.GetElementsByTagName("ProxyUsuario")[0].InnerText;
                    if (carregaresetorelemento.GetElementsByTagName("ProxySenha")[0] != null)
                        ProxySenha = carregaresetorelemento.GetElementsByTagName("ProxySenha")[0].InnerText;
                    if (carregaresetorelemento.GetElementsByTagName("ProxyPorta")[0] != null)
                        ProxyPorta = Convert.ToInt32(carregaresetorelemento.GetElementsByTagName("ProxyPorta")[0].InnerText);

                }

                if (Proxy)
                {
                    oWsSolicitarDownloadEventos.Proxy = Funcoes.Proxy.DefinirProxy(ProxyServidor, ProxyUsuario, ProxySenha, ProxyPorta);
                }

            }

            // Only 1 selects the production download host; any other value selects the restricted
            // one.
            if (nambiente == 1)
                oWsSolicitarDownloadEventos.Url = "https://webservices.download.esocial.gov.br/servicos/empregador/dwlcirurgico/WsSolicitarDownloadEventos.svc";
            else
                oWsSolicitarDownloadEventos.Url = "https://webservices.producaorestrita.esocial.gov.br/servicos/empregador/dwlcirurgico/WsSolicitarDownloadEventos.svc";

            XmlDocument conteudoXML = new XmlDocument();
            conteudoXML.Load(carqxml);
            string CabecalhoSOAP = conteudoXML.InnerXml;
            string vNomeArq = Funcoes.ExtrairNomeArq(carqxml, ".xml");
            string vStrXmlRetorno = string.Empty;

            Certificado2 oCert2 = new Certificado2();
            System.Security.Cryptography.X509Certificates.X509Certificate2 oCertificado = new System.Security.Cryptography.X509Certificates.X509Certificate2();
            Certificado oCert = new Certificado();
            if (!File.Exists(ccaminho + @"\" + "esocial" + @"\" + ccnpj.Trim() + ".ini"))
            {
                if (ccamcert == "" && csenhacert == "")
                {
                    //tenta carregar o certificado pelo store
                    if (oCert.SelecionarCertificado(ccaminho, ccnpj))
                    {
                        oCertificado = oCert.oCertificado;
                    }
                }
            }
            oCertificado = oCert.CarregaCertificado(ccaminho, ccnpj, ccamcert, csenhacert);
            oWsSolicitarDownloadEventos.ClientCertificates.Add(oCertificado);
            AssinaturaDigital oAssinatura = new AssinaturaDigital();
            int retAss = 0;
            // The request is signed under the eSocial root, with tag_assina naming the element to
            // sign.
            retAss = oAssinatura.Assinar(CabecalhoSOAP, "eSocial", tag_assina, oCertificado, false);

            if (retAss == 0)
            {

                // File names reuse the -envLote suffixes of the send path even though no lot is
                // built here.
                String FilePath = ccaminho + @"\esocial\temporario\" + vNomeArq + "-envLote-ass.xml";

                StreamWriter SW_2;
                SW_2 = File.CreateText(FilePath);
                SW_2.Write(oAssinatura.XMLStringAssinado);
                SW_2.Close();

                ValidarXML ValidaXml = new ValidarXML(FilePath, tag_assina);
                ValidaXml.Validar(FilePath);
                if (ValidaXml.Retorno > 0)
                {
                    Funcoes.Move(FilePath, ccaminho + @"\esocial\temporario\" + vNomeArq + ".xml");
                    SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml");
                    SW_2.Write(ValidaXml.RetornoString);
                    SW_2.Close();
                    vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml";
                }
                else
                {
                    StringBuilder sXML = new StringBuilder();
                    // The declaration is written with lower-case utf-8; the signed text's own
                    // declaration is removed only when it matches the upper-case form exactly.
                    sXML.Append(@"<?xml version=""1.0"" encoding=""utf-8""?>");
                    sXML.Append(oAssinatura.XMLStringAssinado.Replace(@"<?xml version=""1.0"" encoding=""UTF-8""?>", ""));
                    SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\envio\" + vNomeArq + "-envLote.xml");
                    SW_2.Write(sXML.ToString());
                    SW_2.Close();
                    carqxml = ccaminho + @"\" + "esocial" + @"\envio\" + vNomeArq + "-envLote.xml";

                    try
                    {
                        //Envia XML precebido como parametro para o servidor.
                        XmlDocument conteudoEnv = new XmlDocument();
                        conteudoEnv.Load(carqxml);
                        XmlElement wsElem = conteudoEnv.DocumentElement;
                        // Defaults to the request by Id. An element named
                        // SolicDownloadEventosPorNrRecibo anywhere in the document
                        // (case-sensitive, capital S) switches to the request by receipt number.
                        string elemento = "solicDownloadEvtsPorId";
                        if (wsElem.GetElementsByTagName("SolicDownloadEventosPorNrRecibo")[0] != null) elemento = "SolicDownloadEventosPorNrRecibo";
                        XmlElement wsResult;
                        if (elemento == "SolicDownloadEventosPorNrRecibo")
                            wsResult = oWsSolicitarDownloadEventos.SolicitarDownloadEventosPorNrRecibo(wsElem);
                        else
                            wsResult = oWsSolicitarDownloadEventos.SolicitarDownloadEventosPorId(wsElem);

                        SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-envLote-ret.xml");
                        SW_2.Write(wsResult.OuterXml);
                        SW_2.Close();
                        vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-envLote-ret.xml";
                        // As in EnviarLote, the first cdResposta feeds resposta_xml, and a missing
                        // one is caught after the response file has been saved.
                        string cdResult = wsResult.GetElementsByTagName("cdResposta")[0].InnerText.Trim();
                        Funcoes.resposta_xml(cdResult, ccaminho + @"\" + "esocial", carqxml, DateTime.Now, wsResult.OuterXml);

                    }
                    catch (Exception exp)
                    {
                        SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml");
                        SW_2.Write(exp.ToString());
                        SW_2.Close();
                        vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml";
                    }
                }

            }
            else
            {
                StreamWriter SW_2;
                SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml");
                SW_2.Write("Assinatura: " + retAss.ToString());
                SW_2.Close();
                vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml";

            }

            oWsSolicitarDownloadEventos.Dispose();
            return vStrXmlRetorno;
        }

        /// <summary>
        /// Signs and sends one EFD-Reinf event. The text v2_01_0 anywhere in the input switches to
        /// the asynchronous REST lot (envioLoteEventos with ideContribuinte, posted through
        /// PostRequest); otherwise a loteEventos envelope goes to the RecepcaoLoteReinf SOAP
        /// service. Both paths share EnviarLote's sign, save and validate steps and return file
        /// paths the same way.
        /// </summary>
        public string EnviarLotereinf(int nambiente, string carqxml, string ccaminho, string ccnpj, string cgrupo,
            string ctpinsc_emp, string cnrinsc_emp, string ctpinsc_tra, string cnrinsc_tra, string tag_assina, string ccamcert = "", string csenhacert = "")
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            RecepcaoLoteReinf oServicoEnviarLoteEventos = new RecepcaoLoteReinf();

            // Builds the Reinf schema list rather than the eSocial one.
            ValidarXML.SchemaXML.CriarListaIDXMLReinf();
            //Definir o end. do serv. diferente para o PPRD
            if (File.Exists(ccaminho + @"\" + "e-social-Configura.xml"))
            {
                string ProxyServidor = "",
                       ProxyUsuario = "",
                       ProxySenha = "";
                int ProxyPorta = 0;
                bool Proxy = false;

                XmlDocument loadXML = new XmlDocument();
                loadXML.Load(ccaminho + @"\" + "e-social-Configura.xml");
                XmlNodeList nodeList = loadXML.GetElementsByTagName("e-social_configuracoes");
                foreach (XmlNode carregaresetorelemento_reader in nodeList)
                {
                    XmlElement carregaresetorelemento = (XmlElement)carregaresetorelemento_reader;

                    if (carregaresetorelemento.GetElementsByTagName("Proxy")[0] != null)
                        Proxy = System.Convert.ToBoolean(carregaresetorelemento.GetElementsByTagName("Proxy")[0].InnerText);
                    if (carregaresetorelemento.GetElementsByTagName("ProxyServidor")[0] != null)
                        ProxyServidor = carregaresetorelemento.GetElementsByTagName("ProxyServidor")[0].InnerText;
                    if (carregaresetorelemento.GetElementsByTagName("ProxyUsuario")[0] != null)
                        ProxyUsuario = carregaresetorelemento.GetElementsByTagName("ProxyUsuario")[0].InnerText;
                    if (carregaresetorelemento.GetElementsByTagName("ProxySenha")[0] != null)
                        ProxySenha = carregaresetorelemento.GetElementsByTagName("ProxySenha")[0].InnerText;
                    if (carregaresetorelemento.GetElementsByTagName("ProxyPorta")[0] != null)
                        ProxyPorta = Convert.ToInt32(carregaresetorelemento.GetElementsByTagName("ProxyPorta")[0].InnerText);

                }

                if (Proxy)
                {
                    oServicoEnviarLoteEventos.Proxy = Funcoes.Proxy.DefinirProxy(ProxyServidor, ProxyUsuario, ProxySenha, ProxyPorta);
                }

            }

            // These SOAP hosts apply only to the older format; the REST branch below picks its own
            // URL.
            if (nambiente == 1)
                oServicoEnviarLoteEventos.Url = "https://reinf.receita.fazenda.gov.br/WsREINF/RecepcaoLoteReinf.svc";
            else
                oServicoEnviarLoteEventos.Url = "https://preprodefdreinf.receita.fazenda.gov.br/WsREINF/RecepcaoLoteReinf.svc";

            XmlDocument conteudoXML = new XmlDocument();
            conteudoXML.Load(carqxml);
            string CabecalhoSOAP = conteudoXML.InnerXml;
            string vNomeArq = Funcoes.ExtrairNomeArq(carqxml, ".xml");
            // Reinf events are read through a lower-case id attribute, unlike eSocial's Id. A
            // missing element or attribute throws out of the method.
            string vIDArq = conteudoXML.GetElementsByTagName(tag_assina).Item(0).Attributes["id"].Value;
            string vStrXmlRetorno = string.Empty;
            int vversaoreinf2_01 = 0;
            // A plain text search over the whole document: a namespace ending in v2_01_0 turns the
            // flag on, and so does the same text anywhere else, such as inside a value. IndexOf >
            // 0 excludes position 0, which a well-formed document starting with < can't hold
            // anyway.
            if (conteudoXML.OuterXml.ToString().IndexOf("v2_01_0") > 0)
            {
                vversaoreinf2_01 = 1;
            }

            Certificado2 oCert2 = new Certificado2();
            System.Security.Cryptography.X509Certificates.X509Certificate2 oCertificado = new System.Security.Cryptography.X509Certificates.X509Certificate2();
            Certificado oCert = new Certificado();
            if (!File.Exists(ccaminho + @"\" + "esocial" + @"\" + ccnpj.Trim() + ".ini"))
            {
                if (ccamcert == "" && csenhacert == "")
                {
                    //tenta carregar o certificado pelo store
                    if (oCert.SelecionarCertificado(ccaminho, ccnpj))
                    {
                        oCertificado = oCert.oCertificado;
                    }
                }
            }
            oCertificado = oCert.CarregaCertificado(ccaminho, ccnpj, ccamcert, csenhacert);
            oServicoEnviarLoteEventos.ClientCertificates.Add(oCertificado);
            AssinaturaDigital oAssinatura = new AssinaturaDigital();
            int retAss = 0;
            try
            {
                // The root name is Reinf and the last argument is true, where EnviarLote passes
                // false. If the signer throws, the exception is shown in a MessageBox and
                // rethrown, so no -ret.xml file is written for it.
                retAss = oAssinatura.Assinar(CabecalhoSOAP, "Reinf", tag_assina, oCertificado, true);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.ToString());
                throw;
            }

            if (retAss == 0)
            {
                String FilePath = ccaminho + @"\esocial\temporario\" + vNomeArq + "-envLote-ass.xml";

                StreamWriter SW_2;
                SW_2 = File.CreateText(FilePath);
                SW_2.Write(oAssinatura.XMLStringAssinado);
                SW_2.Close();

                ValidarXML ValidaXml = new ValidarXML(FilePath, tag_assina);
                ValidaXml.Validar(FilePath);
                if (ValidaXml.Retorno > 0)
                {
                    Funcoes.Move(FilePath, ccaminho + @"\esocial\temporario\" + vNomeArq + ".xml");
                    SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml");
                    SW_2.Write(ValidaXml.RetornoString);
                    SW_2.Close();
                    vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml";
                }
                else
                {
                    StringBuilder sXML = new StringBuilder();
                    sXML.Append(@"<?xml version=""1.0"" encoding=""utf-8""?>");
                    // The namespace depends only on the version flag; both nambiente branches of
                    // the older format produce the same v1_05_01 namespace.
                    if (vversaoreinf2_01 == 1)
                    {
                        sXML.Append(@"<Reinf xmlns=""http://www.reinf.esocial.gov.br/schemas/envioLoteEventosAssincrono/v1_00_00"">");
                    }
                    else
                    {
                        if (nambiente == 2)
                        {
                            sXML.Append(@"<Reinf xmlns=""http://www.reinf.esocial.gov.br/schemas/envioLoteEventos/v1_05_01"">");
                        }
                        else
                        {
                            sXML.Append(@"<Reinf xmlns=""http://www.reinf.esocial.gov.br/schemas/envioLoteEventos/v1_05_01"">");
                        }
                    }
                    if (vversaoreinf2_01 == 1)
                    {
                        sXML.AppendFormat(@"<envioLoteEventos>");
                        sXML.AppendFormat(@"<ideContribuinte>");
                        // These AppendFormat calls get no arguments, so a brace in ctpinsc_emp or
                        // ccnpj would be read as a format item and throw FormatException outside
                        // the try block.
                        sXML.AppendFormat(@"<tpInsc>" + ctpinsc_emp + "</tpInsc>");
                        // nrInsc takes the first 8 characters of ccnpj, not cnrinsc_emp, so a
                        // 14-character ccnpj of 12345678000190 gives 12345678. A ccnpj shorter
                        // than 8 characters throws ArgumentOutOfRangeException before the send.
                        sXML.AppendFormat(@"<nrInsc>" + ccnpj.Substring(0, 8) + "</nrInsc>");
                        sXML.AppendFormat(@"</ideContribuinte>");
                        sXML.AppendFormat(@"<eventos>");
                    }
                    else
                        sXML.AppendFormat(@"<loteEventos>");
                    // 2.01 lots write the attribute as Id and older lots as id; in both cases the
                    // value is the one read from the event above.
                    if (vversaoreinf2_01 == 1)
                        sXML.AppendFormat(@"<evento Id=""{0}"">", vIDArq);
                    else
                        sXML.AppendFormat(@"<evento id=""{0}"">", vIDArq);
                    sXML.Append(oAssinatura.XMLStringAssinado.Replace(@"<?xml version=""1.0"" encoding=""UTF-8""?>", ""));
                    sXML.Append(@"</evento>");
                    if (vversaoreinf2_01 == 1)
                    {
                        sXML.AppendFormat(@"</eventos>");
                        sXML.AppendFormat(@"</envioLoteEventos>");
                    }
                    else
                        sXML.AppendFormat(@"</loteEventos>");
                    sXML.Append(@"</Reinf>");
                    SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\envio\" + vNomeArq + "-envLote.xml");
                    SW_2.Write(sXML.ToString());
                    SW_2.Close();
                    carqxml = ccaminho + @"\" + "esocial" + @"\envio\" + vNomeArq + "-envLote.xml";

                    try
                    {
                        XmlDocument conteudoEnv = new XmlDocument();
                        conteudoEnv.Load(carqxml);
                        XmlNode wsElem = conteudoEnv.DocumentElement;
                        if (vversaoreinf2_01 == 1)
                        {
                            // Uses the restricted REST host unless nambiente is 1.
                            string url = "https://pre-reinf.receita.economia.gov.br/recepcao/lotes";
                            if (nambiente == 1) url = "https://reinf.receita.economia.gov.br/recepcao/lotes";
                            string response;
                            // envio assíncrono
                            using (PostRequest reqPost = new PostRequest())
                            {
                                // Posts the whole lot document with the certificate. The raw
                                // response text is saved and then parsed, so a non-XML response
                                // fails in LoadXml and lands in the catch after the file has been
                                // written.
                                response = reqPost.Post(url, conteudoEnv, oCertificado);
                                vStrXmlRetorno = response;

                                SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-envLote-ret.xml");
                                SW_2.Write(vStrXmlRetorno);
                                SW_2.Close();
                            }

                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(vStrXmlRetorno);
                            // Reads cdResposta only inside the first retornoLoteEventosAssincrono
                            // element. If that element is absent, calling GetElementsByTagName on
                            // null raises NullReferenceException, which is caught below.
                            XmlNode ndRetOperacao = doc.GetElementsByTagName("retornoLoteEventosAssincrono")[0];
                            string cdResult = ((XmlElement)ndRetOperacao).GetElementsByTagName("cdResposta")[0].InnerText;
                            Funcoes.resposta_xml(cdResult, ccaminho + @"\" + "esocial", carqxml, DateTime.Now, vStrXmlRetorno);
                            // The returned value switches from the response text back to the saved
                            // file's path.
                            vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-envLote-ret.xml";

                        }
                        else
                        {
                            // The SOAP branch sends the lot root directly to ReceberLoteEventos.
                            XmlNode wsResult = oServicoEnviarLoteEventos.ReceberLoteEventos(wsElem);
                            SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-envLote-ret.xml");
                            SW_2.Write(wsResult.OuterXml);
                            SW_2.Close();
                            vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-envLote-ret.xml";
                            string cdResult = "";
                            // Walks the response's direct children, casting each to XmlElement, so
                            // a non-element child throws into the catch. The cdRetorno of the last
                            // child that has one wins: children with 0 then 1 yield 1, and no
                            // cdRetorno at all leaves an empty code.
                            foreach (XmlNode itemretlote in wsResult)
                            {
                                XmlElement infretlote = (XmlElement)itemretlote;
                                if (infretlote.GetElementsByTagName("cdRetorno")[0] != null) cdResult = infretlote.GetElementsByTagName("cdRetorno")[0].InnerText.Trim();
                            }
                            Funcoes.resposta_xml(cdResult, ccaminho + @"\" + "esocial", carqxml, DateTime.Now, wsResult.OuterXml);

                        }
                    }
                    catch (Exception exp)
                    {
                        // As in EnviarLote, the exception text becomes the returned file.
                        SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml");
                        SW_2.Write(exp.ToString());
                        SW_2.Close();
                        vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml";
                    }
                }
            }
            else
            {
                StreamWriter SW_2;
                SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml");
                SW_2.Write("Assinatura: " + retAss.ToString());
                SW_2.Close();
                vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml";
            }

            // Disposes the SOAP client on both branches.
            oServicoEnviarLoteEventos.Dispose();
            return vStrXmlRetorno;
        }
        /// <summary>
        /// Queries a Reinf lot. The text Assincrono in the query file selects the REST query by
        /// protocol number; otherwise the ConsultasReinf SOAP service is asked for the
        /// closing-event result using the protocol found in the file. Only the SOAP branch catches
        /// exceptions; in the REST branch any error propagates.
        /// </summary>
        public string ConsultarLoteReinf(int nambiente, string carqxml, string ccaminho, string ccnpj, string ccamcert = "", string csenhacert = "")
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            XmlDocument conteudoXML = new XmlDocument();
            conteudoXML.Load(carqxml);
            XmlElement CabecalhoSOAP = conteudoXML.DocumentElement;

            string vStrXmlRetorno = string.Empty;
            string NProtocol = "";
            StreamWriter SW_2;
            XmlNode wsResult;
            string vNomeArq = Funcoes.ExtrairNomeArq(carqxml, ".xml");
            int vversaoreinf2_01 = 0;
            // A raw text search like the one in EnviarLotereinf: the word anywhere past position
            // 0, for example inside ConsultaLoteAssincrono, turns the flag on.
            if (conteudoXML.OuterXml.ToString().IndexOf("Assincrono") > 0)
            {
                vversaoreinf2_01 = 1;
            }
            Certificado2 oCert2 = new Certificado2();
            System.Security.Cryptography.X509Certificates.X509Certificate2 oCertificado = new System.Security.Cryptography.X509Certificates.X509Certificate2();
            Certificado oCert = new Certificado();
            if (!File.Exists(ccaminho + @"\" + "esocial" + @"\" + ccnpj.Trim() + ".ini"))
            {
                if (ccamcert == "" && csenhacert == "")
                {
                    //tenta carregar o certificado pelo store
                    if (oCert.SelecionarCertificado(ccaminho, ccnpj))
                    {
                        oCertificado = oCert.oCertificado;
                    }
                }
            }

            // The certificate is obtained before the branch and serves both: as the client
            // certificate of the REST request or of the SOAP client.
            oCertificado = oCert.CarregaCertificado(ccaminho, ccnpj, ccamcert, csenhacert);

            if (vversaoreinf2_01 == 1)
            {
                // The protocol is the inner text of the first child of the first
                // ConsultaLoteAssincrono element; if either is missing, NProtocol is null.
                XmlNode protocolsesion = conteudoXML != null ? conteudoXML.GetElementsByTagName("ConsultaLoteAssincrono")[0] : null;
                NProtocol = protocolsesion != null ? protocolsesion.FirstChild?.InnerText : null;
                // Uses the restricted REST host unless nambiente is 1.
                string url = "https://pre-reinf.receita.economia.gov.br/consulta/lotes/";
                if (nambiente == 1) url = "https://reinf.receita.economia.gov.br/consulta/lotes";
                string response;
                // consulta assíncrona

                using (PostRequest reqGet = new PostRequest())
                {
                    // Path.Combine throws ArgumentNullException when NProtocol is null, and this
                    // branch has no catch. The response is saved to retorno\<name>-ret.xml before
                    // it is parsed.
                    response = reqGet.Get(Path.Combine(url, NProtocol) ?? "", oCertificado);
                    vStrXmlRetorno = response;

                    SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml");
                    SW_2.Write(vStrXmlRetorno);
                    SW_2.Close();
                }

                // a reposta de lote assíncrono é o próprio recibo.
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(vStrXmlRetorno);
                XmlNode ndRetOperacao = doc.GetElementsByTagName("retornoLoteEventosAssincrono")[0];
                // Reads cdResposta from the first retornoLoteEventosAssincrono element; missing
                // elements throw out of the method after the response file has been saved.
                string cdResult = ((XmlElement)ndRetOperacao).GetElementsByTagName("cdResposta")[0].InnerText;
                vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml";
                Funcoes.resposta_xml(cdResult, ccaminho + @"\" + "esocial", vStrXmlRetorno, DateTime.Now, response);
                // Code 0 selects backup\<AnoMesSalvo>\<name>-ret.xml and any other code selects
                // temporario\<name>-ret.xml, so 0 leads to backup and 2 to temporario.
                // ConsultarLote treats 201 this way instead.
                vStrXmlRetorno = ccaminho + @"\" + "esocial" + (cdResult != "0" ? @"\temporario\" : @"\backup\" + Funcoes.AnoMesSalvo(DateTime.Now) + @"\") + vNomeArq + "-ret.xml";
            }
            else
            {
                // In the SOAP branch the proxy and URL are set up only here, for this client.
                ConsultasReinf oConsultasReinf = new ConsultasReinf();
                if (File.Exists(ccaminho + @"\" + "e-social-Configura.xml"))
                {
                    string ProxyServidor = "",
                           ProxyUsuario = "",
                           ProxySenha = "";
                    int ProxyPorta = 0;
                    bool Proxy = false;

                    XmlDocument loadXML = new XmlDocument();
                    loadXML.Load(ccaminho + @"\" + "e-social-Configura.xml");
                    XmlNodeList nodeList = loadXML.GetElementsByTagName("e-social_configuracoes");
                    foreach (XmlNode carregaresetorelemento_reader in nodeList)
                    {
                        XmlElement carregaresetorelemento = (XmlElement)carregaresetorelemento_reader;

                        if (carregaresetorelemento.GetElementsByTagName("Proxy")[0] != null)
                            Proxy = System.Convert.ToBoolean(carregaresetorelemento.GetElementsByTagName("Proxy")[0].InnerText);
                        if (carregaresetorelemento.GetElementsByTagName("ProxyServidor")[0] != null)
                            ProxyServidor = carregaresetorelemento.GetElementsByTagName("ProxyServidor")[0].InnerText;
                        if (carregaresetorelemento.GetElementsByTagName("ProxyUsuario")[0] != null)
                            ProxyUsuario = carregaresetorelemento.GetElementsByTagName("ProxyUsuario")[0].InnerText;
                        if (carregaresetorelemento.GetElementsByTagName("ProxySenha")[0] != null)
                            ProxySenha = carregaresetorelemento.GetElementsByTagName("ProxySenha")[0].InnerText;
                        if (carregaresetorelemento.GetElementsByTagName("ProxyPorta")[0] != null)
                            ProxyPorta = Convert.ToInt32(carregaresetorelemento.GetElementsByTagName("ProxyPorta")[0].InnerText);

                    }

                    if (Proxy)
                    {
                        oConsultasReinf.Proxy = Funcoes.Proxy.DefinirProxy(ProxyServidor, ProxyUsuario, ProxySenha, ProxyPorta);
                    }

                }

                // Only 1 selects the production query host; any other value selects the restricted
                // one.
                if (nambiente == 1)
                    oConsultasReinf.Url = "https://reinf.receita.fazenda.gov.br/WsREINFConsultas/ConsultasReinf.svc";
                else
                    oConsultasReinf.Url = "https://preprodefdreinf.receita.fazenda.gov.br/WsREINFConsultas/ConsultasReinf.svc";

                oConsultasReinf.ClientCertificates.Add(oCertificado);

                try
                {
                    //Envia XML precebido como parametro para o servidor.
                    XmlDocument conteudoEnv = new XmlDocument();
                    conteudoEnv.Load(carqxml);
                    string NProtocolo = "";

                    // The protocol comes from protocoloEnvio inside consultaLoteEventos elements.
                    // With several, the last one found wins; with none, an empty protocol is sent.
                    XmlNodeList nodeList = conteudoEnv.GetElementsByTagName("consultaLoteEventos");
                    foreach (XmlNode carregaresetorelemento_reader in nodeList)
                    {
                        XmlElement carregaresetorelemento = (XmlElement)carregaresetorelemento_reader;

                        if (carregaresetorelemento.GetElementsByTagName("protocoloEnvio")[0] != null)
                            NProtocolo = carregaresetorelemento.GetElementsByTagName("protocoloEnvio")[0].InnerText;
                    }

                    // The first argument is fixed at 1 and the second is the first 8 characters of
                    // ccnpj; a shorter ccnpj throws ArgumentOutOfRangeException, which is caught
                    // below.
                    wsResult = oConsultasReinf.ConsultaResultadoFechamento2099(1, ccnpj.Substring(0, 8), NProtocolo);
                    SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml");
                    SW_2.Write(wsResult.OuterXml);
                    SW_2.Close();
                    string cdStatus = "";
                    // For each direct child, cdStatus is taken when present and, when it equals 0,
                    // replaced by that child's cdRetorno. So status 0 with cdRetorno 0 yields 0,
                    // status 0 with cdRetorno 5 yields 5, and status 1 yields 1. A child without
                    // cdStatus keeps the previous value and is tested against 0 again; a child
                    // tested at 0 with no cdRetorno throws into the catch.
                    foreach (XmlNode itemretlote in wsResult)
                    {
                        XmlElement infretlote = (XmlElement)itemretlote;
                        if (infretlote.GetElementsByTagName("cdStatus")[0] != null) cdStatus = infretlote.GetElementsByTagName("cdStatus")[0].InnerText.Trim();
                        if (cdStatus == "0")
                        {
                            cdStatus = infretlote.GetElementsByTagName("cdRetorno")[0].InnerText.Trim();
                        }
                    }

                    vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml";
                    Funcoes.resposta_xml(cdStatus, ccaminho + @"\" + "esocial", vStrXmlRetorno, DateTime.Now, wsResult.OuterXml);

                    // Code 0 selects backup and anything else temporario, as in the asynchronous
                    // branch.
                    if (cdStatus != "0")
                    {
                        vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\temporario\" + vNomeArq + "-ret.xml";
                    }
                    else
                    {
                        vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\backup\" + Funcoes.AnoMesSalvo(DateTime.Now) + @"\" + vNomeArq + "-ret.xml";
                    }
                }
                catch (Exception exp)
                {
                    SW_2 = File.CreateText(ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml");
                    SW_2.Write(exp.ToString());
                    SW_2.Close();
                    vStrXmlRetorno = ccaminho + @"\" + "esocial" + @"\retorno\" + vNomeArq + "-ret.xml";
                }
                // Only the SOAP branch creates this client, so only it disposes one.
                oConsultasReinf.Dispose();
            }
            return vStrXmlRetorno;
        }

        #region Criptografia
        /// <summary>
        /// Used three ways: 256/8 = 32 bytes for the derived key, 256 bits for the Rijndael block
        /// size (which makes the IV 32 bytes too), and 32 bytes as the salt and IV lengths that
        /// Descrypto reads back. Generate256BitsOfRandomEntropy always yields 32 bytes, so changing
        /// this value alone breaks both encryption and decryption of existing ciphertext.
        /// </summary>
        private const int Keysize = 256;
        /// <summary>
        /// PBKDF2 iteration count passed to Rfc2898DeriveBytes. Both directions must use the same
        /// count, so changing it makes earlier ciphertext undecryptable.
        /// </summary>
        private const int DerivationIterations = 1000;

        /// <summary>
        /// With a 256-bit block and PKCS7 padding, the encrypted part is the plaintext length
        /// rounded up to the next multiple of 32, always gaining at least one byte: 10 UTF-8 bytes
        /// become 32, and 32 become 64. The 10-byte case therefore outputs 32 + 32 + 32 = 96 bytes,
        /// which is 128 Base64 characters. This constructor of Rfc2898DeriveBytes uses HMAC-SHA1.
        /// </summary>
        public string Crypto(string plainText, string passPhrase)
        {
            // Salt and IV is randomly generated each time, but is preprended to encrypted cipher text
            // so that the same Salt and IV values can be used when decrypting.  
            var saltStringBytes = Generate256BitsOfRandomEntropy();
            var ivStringBytes = Generate256BitsOfRandomEntropy();
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
            {
                // A 32-byte key derived from the passphrase and this call's salt, so the key
                // differs on every call even for the same passphrase.
                var keyBytes = password.GetBytes(Keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    // RijndaelManaged accepts a 256-bit block, where AES is fixed at 128. That is
                    // why the 32-byte IV is accepted, and the result can only be decrypted by
                    // Rijndael with the same block size.
                    symmetricKey.BlockSize = Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                // FlushFinalBlock writes the padded last block into memoryStream
                                // before its bytes are read below.
                                cryptoStream.FlushFinalBlock();
                                // Create the final bytes as a concatenation of the random salt bytes, the random iv bytes and the cipher bytes.
                                var cipherTextBytes = saltStringBytes;
                                cipherTextBytes = cipherTextBytes.Concat(ivStringBytes).ToArray();
                                cipherTextBytes = cipherTextBytes.Concat(memoryStream.ToArray()).ToArray();
                                memoryStream.Close();
                                cryptoStream.Close();
                                return Convert.ToBase64String(cipherTextBytes);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Derives the same key from the passphrase and the embedded salt, then decrypts with the
        /// embedded IV. Invalid Base64 throws FormatException. Input shorter than 64 bytes leaves a
        /// short salt or IV that the key derivation or the cipher rejects with an exception. A
        /// wrong passphrase usually shows up as a CryptographicException from the padding check.
        /// </summary>
        public string Descrypto(string cipherText, string passPhrase)
        {
            // Get the complete stream of bytes that represent:
            // [32 bytes of Salt] + [32 bytes of IV] + [n bytes of CipherText]
            var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);
            // Get the saltbytes by extracting the first 32 bytes from the supplied cipherText bytes.
            var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(Keysize / 8).ToArray();
            // Get the IV bytes by extracting the next 32 bytes from the supplied cipherText bytes.
            var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(Keysize / 8).Take(Keysize / 8).ToArray();
            // Get the actual cipher text bytes by removing the first 64 bytes from the cipherText string.
            var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip((Keysize / 8) * 2).Take(cipherTextBytesWithSaltAndIv.Length - ((Keysize / 8) * 2)).ToArray();

            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
            {
                var keyBytes = password.GetBytes(Keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.BlockSize = Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream(cipherTextBytes))
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // The buffer is sized to the ciphertext, which under PKCS7 is
                                // never shorter than the plaintext. decryptedByteCount trims it,
                                // so 32 cipher bytes holding 10 plaintext bytes decode only those
                                // 10 bytes as UTF-8.
                                var plainTextBytes = new byte[cipherTextBytes.Length];
                                var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                                memoryStream.Close();
                                cryptoStream.Close();
                                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Crypto calls this twice, once for the salt and once for the IV, so each gets its own
        /// fresh random bytes.
        /// </summary>
        private static byte[] Generate256BitsOfRandomEntropy()
        {
            var randomBytes = new byte[32]; // 32 Bytes will give us 256 bits.
            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                // Fill the array with cryptographically secure random bytes.
                rngCsp.GetBytes(randomBytes);
            }
            return randomBytes;
        }
        #endregion
        /// <summary>
        /// Builds reinfProc files that pair each accepted Reinf event with its original request. It
        /// parses vStrXmlRetorno as an asynchronous lot answer, takes numeroProtocolo from
        /// conteudoXML to name the request file, and acts only when cdResposta is 2. For each
        /// returned event with cdRetorno 0, it loads &lt;protocol&gt;.xml, a relative path resolved
        /// against the process's current directory, finds the request event with the same Id, and
        /// writes retorno\&lt;Id&gt;-reinfproc.xml.
        /// </summary>
        private void GerarXMLDistribuicao(XmlDocument conteudoXML, string vStrXmlRetorno, string ccaminho)
        {
            // If any element looked up below is missing (numeroProtocolo,
            // retornoLoteEventosAssincrono or cdResposta), a NullReferenceException results, and
            // nothing in this method catches it.
            XmlDocument docReinfProc = new XmlDocument();
            docReinfProc.LoadXml(vStrXmlRetorno);
            XmlNode ndRetEvento = null;
            XmlNode ndReinf = null;
            StreamWriter SW_2 = null;

            //retEvento
            String numProtocoloRss = conteudoXML.GetElementsByTagName("numeroProtocolo")[0].InnerText;


            //NOME DO ARQUIVO
            String nomeArquivo = numProtocoloRss + ".xml";


            ////PROTOCOLO EM PROCESSAMENTO//// || ERRO
            XmlNode ndRetOperacao = docReinfProc.GetElementsByTagName("retornoLoteEventosAssincrono")[0];
            // Only the first retornoLoteEventosAssincrono element and its first cdResposta are
            // examined.
            string cdResult = ((XmlElement)ndRetOperacao).GetElementsByTagName("cdResposta")[0].InnerText;

            ////PROCESSADO COM SUCESSO////
            if (cdResult.Equals("2") && !string.IsNullOrEmpty(cdResult))
            {

                // Iterates the direct children of the first retornoEventos element; each one is
                // cast to XmlElement, so a non-element child throws.
                XmlNode ndRetorno = ((XmlElement)ndRetOperacao).GetElementsByTagName("retornoEventos")[0];
                foreach (XmlNode nodo in ndRetorno)
                {
                    // Each returned event must carry a cdRetorno; otherwise indexing yields null
                    // and the access throws.
                    String cdRetorno = ((XmlElement)nodo).GetElementsByTagName("cdRetorno")[0].InnerText;

                    // Only events accepted with cdRetorno 0 get a reinfProc file; all others are
                    // skipped without any record.
                    if (cdRetorno.Equals("0") && !string.IsNullOrEmpty(cdRetorno))
                    {

                        //Criar retorno.xml
                        ndRetEvento = ((XmlElement)nodo).GetElementsByTagName("Reinf")[0];
                        // The returned event's own Id is matched against the request's event Ids
                        // with an ordinal, case-sensitive comparison.
                        String IDretEvento = ((XmlElement)nodo).Attributes.GetNamedItem("Id").Value;

                        //Procurar o ID
                        XmlDocument conteudo = new XmlDocument();
                        // The request file is loaded again for every accepted event.
                        conteudo.Load(nomeArquivo);
                        XmlNode eventos = conteudo.GetElementsByTagName("eventos")[0];

                        //FIND ID
                        foreach (XmlNode nodoEvento in eventos)
                        {
                            // Every child of eventos must have an Id attribute; otherwise
                            // GetNamedItem returns null and reading .Value throws.
                            String IDreq = nodoEvento.Attributes.GetNamedItem("Id").Value;
                            //Comparar dois Ids se forem iguais
                            if (IDretEvento.Equals(IDreq))
                            {
                                //Gerar distribuicao
                                String conteudoReinfProc = "<reinfProc>";
                                //Requisição
                                ndReinf = ((XmlElement)nodoEvento).GetElementsByTagName("Reinf")[0];
                                // The output is assembled as a string: the request's Reinf, then
                                // the returned Reinf inside retornoEvento, all within reinfProc,
                                // with no XML declaration.
                                conteudoReinfProc += ndReinf.OuterXml;

                                conteudoReinfProc += @"<retornoEvento>";
                                //Retorno
                                conteudoReinfProc += ndRetEvento.OuterXml;
                                conteudoReinfProc += @"</retornoEvento>";
                                conteudoReinfProc += "</reinfProc>";

                                // One file per matched Id; an existing file with the same name is
                                // overwritten.
                                String newXMLFile = ccaminho + @"\" + "esocial" + @"\retorno\" + IDreq + "-reinfproc.xml";
                                SW_2 = File.CreateText(newXMLFile);
                                SW_2.Write(conteudoReinfProc);
                                SW_2.Close();
                                SW_2 = null;
                                // Builds a yyyy-MM-dd string from characters 17–20, 21–22 and
                                // 23–24 of the request Id and parses it with the current culture.
                                // An Id shorter than 25 characters throws
                                // ArgumentOutOfRangeException, and characters that don't form a
                                // date throw FormatException; either happens after the file has
                                // already been written.
                                DateTime dateAux = Convert.ToDateTime(IDreq.Substring(17, 4) + "-" + IDreq.Substring(21, 2) + "-" + IDreq.Substring(23, 2));

                                // Stops at the first matching request event, so duplicate Ids in
                                // the request file produce only one reinfProc.
                                break;
                            }

                        }

                    }
                }
            }
        }

    }
}
