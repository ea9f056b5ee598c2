using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization; 
using System.Xml;
using System.Xml.Schema;
using System.IO;
using RenroVio.Curitiba;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using RenroVio.Services;

namespace RenroVio
{
    public class Curitiba_NFSe: ISeltara
    {
        #region ISeltara Members

        public void Gerar(int nambiente, string cprefeitura, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            Curitiba_NFSe cCuritibaNFSe = new Curitiba_NFSe();
            cCuritibaNFSe.GerarNFSe_Curitiba(nambiente, cusuario, csenha, carqxml, ccaminho);
        }

        public void Cancelar(int nambiente, string cprefeitura, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            Curitiba_NFSe cCuritibaNFSe = new Curitiba_NFSe();
            cCuritibaNFSe.CancelarNFSe_Curitiba(nambiente, cusuario, csenha, carqxml, ccaminho);
        }

        public void Consultar(int nambiente, string cprefeitura, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            Curitiba_NFSe cCuritibaNFSe = new Curitiba_NFSe();
            cCuritibaNFSe.ConsultarNFSe_Curitiba(nambiente, cusuario, csenha, carqxml, ccaminho);
        }

        #endregion

        public void GerarNFSe_Curitiba(int nambiente, string cusuario, string csenha, string carqxml, string ccaminho)
        {            
            System.Net.WebProxy iProxy = null;
            WSNFSeV1001 wsc = new Curitiba.WSNFSeV1001();

            string paramproxyserv = "";
            string paramproxyuser = "";
            string paramproxypass = "";
            int paramproxyporta = 0;
            bool paramproxyenable = false;
            if (System.IO.File.Exists(ccaminho + "\\Nfse-Configura.xml"))
            {                
                XmlDocument oXmlDocViewResp = new XmlDocument();
                oXmlDocViewResp.Load(ccaminho + "\\Nfse-Configura.xml");
                XmlNodeList nodeMessageResp = oXmlDocViewResp.GetElementsByTagName("Nfse_configuracoes");
                foreach (XmlNode nodeMessRespMsg in nodeMessageResp)
                {
                    XmlElement element6 = (XmlElement)nodeMessRespMsg;
                    if (element6.GetElementsByTagName("Proxy")[0] != null)
                    {
                        paramproxyenable = System.Convert.ToBoolean((element6.GetElementsByTagName("Proxy")[0]).InnerText);
                    }
                    if (element6.GetElementsByTagName("ProxyServidor")[0] != null)
                    {
                        paramproxyserv = (element6.GetElementsByTagName("ProxyServidor")[0]).InnerText;
                    }
                    if (element6.GetElementsByTagName("ProxyUsuario")[0] != null)
                    {
                        paramproxyuser = (element6.GetElementsByTagName("ProxyUsuario")[0]).InnerText;
                    }
                    if (element6.GetElementsByTagName("ProxySenha")[0] != null)
                    {
                        paramproxypass = (element6.GetElementsByTagName("ProxySenha")[0]).InnerText;
                    }
                    if (element6.GetElementsByTagName("ProxyPorta")[0] != null)
                    {
                        paramproxyporta = System.Convert.ToInt32((element6.GetElementsByTagName("ProxyPorta")[0]).InnerText);
                    }
                }
                if (paramproxyenable)
                {
                    iProxy = Funcoes.Proxy.DefinirProxy(paramproxyserv, paramproxyuser, paramproxypass, paramproxyporta);
                    wsc.Proxy = iProxy;
                }
            }
            if (nambiente.Equals(1))
            {
                wsc.Url = "https://isscuritiba.curitiba.pr.gov.br/Iss.NfseWebService/nfsews.asmx";
            }
            else
            {
                wsc.Url = "https://pilotoisscuritiba.curitiba.pr.gov.br/nfse_ws/nfsews.asmx"; //teste
            }
            
            // *************************************** Lendo o arquivo xml            
            XmlDocument oXmlDoc = new XmlDocument();
            oXmlDoc.Load(carqxml);
            string sArqXMLConteudo = oXmlDoc.InnerXml;
            string resp = string.Empty;

            // *************************************** Preparando o arquivo resposta            
            string carqxmlenvio = string.Empty;
            string carqxmlretorno = string.Empty;
            string ccodretorno = string.Empty;
            string cmensagem = string.Empty;
            DateTime dtdatahora = DateTime.Now;

            StreamWriter oSW;
            XmlNodeList nodeMessageReqReq = oXmlDoc.GetElementsByTagName("Rps");
            foreach (XmlNode nodeMessRespReqMsg in nodeMessageReqReq)
            {
                XmlElement element2 = (XmlElement)nodeMessRespReqMsg;
                if (element2.GetElementsByTagName("DataEmissao")[0] != null)
                {
                    dtdatahora = System.Convert.ToDateTime((element2.GetElementsByTagName("DataEmissao")[0]).InnerText);
                }
            }

            XmlNodeList nodeMessageReqPrest = oXmlDoc.GetElementsByTagName("Prestador");
            foreach (XmlNode nodeMessRespReqMsg in nodeMessageReqPrest)
            {
                XmlElement element2 = (XmlElement)nodeMessRespReqMsg;
                if (element2.GetElementsByTagName("Cnpj")[0] != null)
                {
                    string CNPJ = (element2.GetElementsByTagName("Cnpj")[0]).InnerText;
                }
                if (element2.GetElementsByTagName("InscricaoMunicipal")[0] != null)
                {
                    string InscricaoMunicipal = (element2.GetElementsByTagName("InscricaoMunicipal")[0]).InnerText;
                }
            }

            Certificado2 certificado2 = new Certificado2();

            X509Certificate2 oCertificado = new X509Certificate2();
            Certificado certificado = new Certificado();
            AssinaturaDigital assinatura = new AssinaturaDigital();

            //Caso o certificado ainda nao esteja configurado no arquivo .ini
            if (!File.Exists(ccaminho + "\\certificado.ini"))
            {
                if (certificado.SelecionarCertificado(ccaminho))
                {
                    oCertificado = certificado.oCertificado;
                }
            }

            //Seleciona o certificado digital
            oCertificado = certificado.CarregaCertificado(ccaminho);

            int nretass;
            if (DateTime.Compare(DateTime.Now, certificado.dValidadeFinal) > 0)
            {
                string erro_cert = "Certificado digital Vencido em " + certificado.dValidadeFinal;
                MessageBox.Show(erro_cert, "Advertência", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                nretass = 9999;
            }
            else
            {
                wsc.ClientCertificates.Add(oCertificado);

                //Assinando o XML
                nretass = assinatura.Assinar(sArqXMLConteudo, "EnviarLoteRpsEnvio", "LoteRps", oCertificado);                
            }

            if (nretass == 0)
            {
                oSW = File.CreateText(carqxml);
                oSW.Write(assinatura.XMLStringAssinado);
                oSW.Close();

                //Valida o xml contra o xsd
                ValidarXML valida = new ValidarXML(carqxml, 4106902);
                if (valida.Retorno < 0)
                {
                    // ***************************** Move o xml para a pasta processados e cria o retorno de erro
                    carqxmlenvio = Funcoes.ExtrairNomeArq(carqxml, ".xml");
                    Funcoes.Move(carqxml, ccaminho + "\\temporario\\" + carqxmlenvio + ".xml");
                    carqxmlretorno = ccaminho + "\\retorno\\" + carqxmlenvio + "-ret.xml";
                    oSW = File.CreateText(carqxmlretorno);
                    oSW.Write(valida.RetornoString);
                    oSW.Close();
                    return;
                }

                ccodretorno = " ";
                string carqxmlverret = "ERRO";
                string cprocessamento = string.Empty;
                int nnumero = 0;

                try
                {
                    //***************************** Envia o xml para a prefeitura
                    resp = wsc.RecepcionarXml("RecepcionarLoteRps", assinatura.XMLStringAssinado);

                    carqxmlenvio = Funcoes.ExtrairNomeArq(carqxml, ".xml");
                    oSW = File.CreateText(ccaminho + "\\temporario\\" + carqxmlenvio + ".xml");
                    oSW.Write(resp);
                    oSW.Close();

                    XmlDocument oXmlDocViewResp = new XmlDocument();
                    oXmlDocViewResp.Load(ccaminho + "\\temporario\\" + carqxmlenvio + ".xml");

                    //Verifica se deu erro.
                    if (oXmlDocViewResp.GetElementsByTagName("Codigo")[0] != null)
                    {
                        ccodretorno = (oXmlDocViewResp.GetElementsByTagName("Codigo")[0]).InnerText;
                    }
                    if (oXmlDocViewResp.GetElementsByTagName("Mensagem")[0] != null)
                    {
                        cmensagem = (oXmlDocViewResp.GetElementsByTagName("Mensagem")[0]).InnerText;
                    }
                    if (oXmlDocViewResp.GetElementsByTagName("Correcao")[0] != null)
                    {
                        cprocessamento = (oXmlDocViewResp.GetElementsByTagName("Correcao")[0]).InnerText;
                    }
                    if (oXmlDocViewResp.GetElementsByTagName("Protocolo")[0] != null)
                    {
                        carqxmlverret = (oXmlDocViewResp.GetElementsByTagName("Protocolo")[0]).InnerText;
                    }

                    if (carqxmlverret == "ERRO")
                    {
                        carqxmlverret = "";

                        Funcoes.resposta_xml(nambiente, ccodretorno, nnumero, carqxmlverret, ccaminho, carqxml, cmensagem + " Correcao: " + cprocessamento, DateTime.Now, "", resp);
                        return;
                    }
                    else
                    {
                        //Apaga o arquivo que contem o erro de envio.                        
                        if (File.Exists(ccaminho + "\\temporario\\" + carqxmlenvio + ".xml"))
                        {
                            File.Delete(ccaminho + "\\temporario\\" + carqxmlenvio + ".xml");
                        }

                        Funcoes.resposta_xml(nambiente, "101", nnumero, carqxmlverret, ccaminho, carqxml, "Consulta", DateTime.Now, string.Empty, resp);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message,"Erro",MessageBoxButtons.OK,MessageBoxIcon.Error);
                    Funcoes.resposta_xml(nambiente, "9999", 0, "ERRO", ccaminho, carqxml, e.Message, DateTime.Now, "", " ");
                }
            }
            else
            {
                string carqxmltempo = Funcoes.ExtrairNomeArq(carqxml, ".xml");
                oSW = File.CreateText(ccaminho + "\\temporario\\" + carqxmltempo + ".xml");
                oSW.Write(resp);
                oSW.Close();

                //Apaga o arquivo que contem o erro de envio.                        
                if (File.Exists(ccaminho + "\\temporario\\" + carqxmltempo + ".xml"))
                {
                    File.Delete(ccaminho + "\\temporario\\" + carqxmltempo + ".xml");
                }

                Funcoes.resposta_xml(nambiente, "9999", 0, "ERRO", ccaminho, carqxml, "Certificado Vencido" + certificado.dValidadeFinal + " Correcao: Troque o Certificado", DateTime.Now, "", resp);
            }
        }

        public void CancelarNFSe_Curitiba(int nambiente, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            System.Net.WebProxy iProxy = null;
            WSNFSeV1001 wsc = new Curitiba.WSNFSeV1001();

            string paramproxyserv = "";
            string paramproxyuser = "";
            string paramproxypass = "";
            int paramproxyporta = 0;
            bool paramproxyenable = false;
            if (System.IO.File.Exists(ccaminho + "\\Nfse-Configura.xml"))
            {
                XmlDocument oXmlDocViewResp = new XmlDocument();
                oXmlDocViewResp.Load(ccaminho + "\\Nfse-Configura.xml");
                XmlNodeList nodeMessageResp = oXmlDocViewResp.GetElementsByTagName("Nfse_configuracoes");
                foreach (XmlNode nodeMessRespMsg in nodeMessageResp)
                {
                    XmlElement element6 = (XmlElement)nodeMessRespMsg;
                    if (element6.GetElementsByTagName("Proxy")[0] != null)
                    {
                        paramproxyenable = System.Convert.ToBoolean((element6.GetElementsByTagName("Proxy")[0]).InnerText);
                    }
                    if (element6.GetElementsByTagName("ProxyServidor")[0] != null)
                    {
                        paramproxyserv = (element6.GetElementsByTagName("ProxyServidor")[0]).InnerText;
                    }
                    if (element6.GetElementsByTagName("ProxyUsuario")[0] != null)
                    {
                        paramproxyuser = (element6.GetElementsByTagName("ProxyUsuario")[0]).InnerText;
                    }
                    if (element6.GetElementsByTagName("ProxySenha")[0] != null)
                    {
                        paramproxypass = (element6.GetElementsByTagName("ProxySenha")[0]).InnerText;
                    }
                    if (element6.GetElementsByTagName("ProxyPorta")[0] != null)
                    {
                        paramproxyporta = System.Convert.ToInt32((element6.GetElementsByTagName("ProxyPorta")[0]).InnerText);
                    }
                }
                if (paramproxyenable)
                {
                    iProxy = Funcoes.Proxy.DefinirProxy(paramproxyserv, paramproxyuser, paramproxypass, paramproxyporta);
                    wsc.Proxy = iProxy;
                }
            }
            if (nambiente.Equals(1))
            {
                wsc.Url = "https://isscuritiba.curitiba.pr.gov.br/Iss.NfseWebService/nfsews.asmx";
            }
            else
            {
                wsc.Url = "https://pilotoisscuritiba.curitiba.pr.gov.br/nfse_ws/nfsews.asmx"; //teste
            }

            // *************************************** Lendo o arquivo xml
            XmlDocument oXmlDoc = new XmlDocument();
            oXmlDoc.Load(carqxml);
            string sArqXMLConteudo = oXmlDoc.InnerXml;
            string resp = string.Empty;

            // *************************************** Preparando o arquivo resposta            
            XmlElement elementRetCanServ;            

            Certificado2 certificado2 = new Certificado2();
            
            X509Certificate2 oCertificado = new X509Certificate2();
            Certificado certificado = new Certificado();

            //Caso o certificado ainda nao esteja configurado no arquivo .ini
            if (!File.Exists(ccaminho + "\\certificado.ini"))
            {
                if (certificado.SelecionarCertificado(ccaminho))
                {
                    oCertificado = certificado.oCertificado;
                }
            }
            
            //Seleciona o certificado digital                
            oCertificado = certificado.CarregaCertificado(ccaminho);

            wsc.ClientCertificates.Add(oCertificado);

            AssinaturaDigital assinatura = new AssinaturaDigital();
            int nretass = assinatura.Assinar(sArqXMLConteudo, "Pedido", "InfPedidoCancelamento", oCertificado);
                        
            //Assina a nota
            if (nretass == 0)
            {
                StreamWriter oSW = File.CreateText(carqxml);
                oSW.Write(assinatura.XMLStringAssinado);
                oSW.Close();

                //Valida o xml contra o xsd
                ValidarXML valida = new ValidarXML(carqxml, 4106902);
                if (valida.Retorno < 0)
                {
                    string carqxmlnome = Funcoes.ExtrairNomeArq(carqxml, ".xml");
                    Funcoes.Move(carqxml, ccaminho + "\\temporario\\" + carqxmlnome + ".xml");
                    string carqxmlretorno = ccaminho + "\\retorno\\" + carqxmlnome + "-ret.xml";
                    oSW = File.CreateText(carqxmlretorno);
                    oSW.Write(valida.RetornoString);
                    oSW.Close();
                    return;
                }
                                    
                string ccodretdup = " ";
                string ccodverdup = "ERRO";
                string cverimensedup = string.Empty;
                string caviso1dup = string.Empty;
                DateTime dtdatahoracan = DateTime.Now;
                int nnumero = 0;

                resp = wsc.RecepcionarXml("CancelarNfse", assinatura.XMLStringAssinado);

                string carqxmlenvio = Funcoes.ExtrairNomeArq(carqxml, ".xml");
                oSW = File.CreateText(ccaminho + "\\temporario\\" + carqxmlenvio + ".xml");
                oSW.Write(resp);
                oSW.Close();

                XmlDocument oXmlDocViewResp = new XmlDocument();
                oXmlDocViewResp.Load(ccaminho + "\\temporario\\" + carqxmlenvio + ".xml");

                //Verifica se deu erro.
                if (oXmlDocViewResp.GetElementsByTagName("Codigo")[0] != null)
                {
                    ccodretdup = (oXmlDocViewResp.GetElementsByTagName("Codigo")[0]).InnerText;
                }
                if (oXmlDocViewResp.GetElementsByTagName("Mensagem")[0] != null)
                {
                    cverimensedup = (oXmlDocViewResp.GetElementsByTagName("Mensagem")[0]).InnerText;
                }
                if (oXmlDocViewResp.GetElementsByTagName("Correcao")[0] != null)
                {
                    caviso1dup = (oXmlDocViewResp.GetElementsByTagName("Correcao")[0]).InnerText;
                }
                if (oXmlDocViewResp.GetElementsByTagName("DataHoraCancelamento")[0] != null)
                {
                    ccodverdup = (oXmlDocViewResp.GetElementsByTagName("DataHoraCancelamento")[0]).InnerText;
                }

                if (ccodverdup.Equals("ERRO"))
                {
                    ccodverdup = "";
                    Funcoes.resposta_xml(nambiente, ccodretdup, nnumero, ccodverdup, ccaminho, carqxml, cverimensedup + " Correcao: " + caviso1dup, DateTime.Now, "", resp);
                    return;
                }
                else
                {
                    XmlNodeList nodelinhas = oXmlDocViewResp.GetElementsByTagName("Cancelamento");
                    foreach (XmlNode nodeMessReq in nodelinhas)
                    {
                        elementRetCanServ = (XmlElement)nodeMessReq;
                        if (elementRetCanServ.GetElementsByTagName("Numero")[0] != null)
                        {
                            nnumero = System.Convert.ToInt32((elementRetCanServ.GetElementsByTagName("Numero")[0]).InnerText);
                        }
                        if (elementRetCanServ.GetElementsByTagName("DataHoraCancelamento")[0] != null)
                        {
                            dtdatahoracan = System.Convert.ToDateTime((elementRetCanServ.GetElementsByTagName("DataHoraCancelamento")[0]).InnerText);
                        }                                                        
                    }

                    ccodverdup = "";
                    //Apaga o arquivo que contem o erro de envio.                        
                    if (File.Exists(ccaminho + "\\temporario\\" + carqxmlenvio + ".xml"))
                    {
                        File.Delete(ccaminho + "\\temporario\\" + carqxmlenvio + ".xml");
                    }

                    Funcoes.resposta_xml(nambiente, "135", nnumero, "", ccaminho, carqxml, "Aprovado", dtdatahoracan, string.Empty, resp);
                }
            }
            else
            {
                Funcoes.resposta_xml(nambiente, "9999", 0, "ERRO", ccaminho, carqxml, "Assinatura: " + nretass.ToString(), DateTime.Now, "", " ");
            }
        }        

        public void ConsultarNFSe_Curitiba(int nambiente, string cusuario, string csenha, string carqxml, string ccaminho)
        {
            System.Net.WebProxy iProxy = null;
            WSNFSeV1001 wsc = new Curitiba.WSNFSeV1001();

            string paramproxyserv = "";
            string paramproxyuser = "";
            string paramproxypass = "";
            int paramproxyporta = 0;
            bool paramproxyenable = false;
            if (System.IO.File.Exists(ccaminho + "\\Nfse-Configura.xml"))
            {
                XmlDocument oXmlDocConfig = new XmlDocument();
                oXmlDocConfig.Load(ccaminho + "\\Nfse-Configura.xml");
                XmlNodeList nodeMessageResp = oXmlDocConfig.GetElementsByTagName("Nfse_configuracoes");
                foreach (XmlNode nodeMessRespMsg in nodeMessageResp)
                {
                    XmlElement element6 = (XmlElement)nodeMessRespMsg;
                    if (element6.GetElementsByTagName("Proxy")[0] != null)
                    {
                        paramproxyenable = System.Convert.ToBoolean((element6.GetElementsByTagName("Proxy")[0]).InnerText);
                    }
                    if (element6.GetElementsByTagName("ProxyServidor")[0] != null)
                    {
                        paramproxyserv = (element6.GetElementsByTagName("ProxyServidor")[0]).InnerText;
                    }
                    if (element6.GetElementsByTagName("ProxyUsuario")[0] != null)
                    {
                        paramproxyuser = (element6.GetElementsByTagName("ProxyUsuario")[0]).InnerText;
                    }
                    if (element6.GetElementsByTagName("ProxySenha")[0] != null)
                    {
                        paramproxypass = (element6.GetElementsByTagName("ProxySenha")[0]).InnerText;
                    }
                    if (element6.GetElementsByTagName("ProxyPorta")[0] != null)
                    {
                        paramproxyporta = System.Convert.ToInt32((element6.GetElementsByTagName("ProxyPorta")[0]).InnerText);
                    }
                }
                if (paramproxyenable)
                {
                    iProxy = Funcoes.Proxy.DefinirProxy(paramproxyserv, paramproxyuser, paramproxypass, paramproxyporta);
                    wsc.Proxy = iProxy;
                }
            }
            if (nambiente.Equals(1))
            {
                wsc.Url = "https://isscuritiba.curitiba.pr.gov.br/Iss.NfseWebService/nfsews.asmx";
            }
            else
            {
                wsc.Url = "https://pilotoisscuritiba.curitiba.pr.gov.br/nfse_ws/nfsews.asmx"; //teste
            }

            // *************************************** Lendo o arquivo xml
            XmlDocument oXmlDoc = new XmlDocument();
            oXmlDoc.Load(carqxml);
            string sArqXMLConteudo = oXmlDoc.InnerXml;

            // *************************************** Preparando o arquivo resposta            
            string ccodretorno = " ";
            string cmensagem = string.Empty;
            string caviso = string.Empty;
            string resp = string.Empty;
            string ccodigoverificacao = "ERRO";

            Certificado2 certificado2 = new Certificado2();
            
            X509Certificate2 oCertificado = new X509Certificate2();
            Certificado certificado = new Certificado();

            //Caso o certificado ainda nao esteja configurado no arquivo .ini
            if (!File.Exists(ccaminho + "\\certificado.ini"))
            {
                if (certificado.SelecionarCertificado(ccaminho))
                {
                    oCertificado = certificado.oCertificado;
                }
            }

            //Seleciona o certificado digital
            oCertificado = certificado.CarregaCertificado(ccaminho);

            wsc.ClientCertificates.Add(oCertificado);

            int nnumero = 0;

            if (oXmlDoc.GetElementsByTagName("Protocolo")[0] != null)
            {
                resp = wsc.RecepcionarXml("ConsultarLoteRps", sArqXMLConteudo);
            }
            else
            {
                resp = wsc.RecepcionarXml("ConsultarNfse", sArqXMLConteudo);
            }

            string carqxmlenvio = Funcoes.ExtrairNomeArq(carqxml, ".xml");
            StreamWriter oSW = File.CreateText(ccaminho + "\\temporario\\" + carqxmlenvio + ".xml");
            oSW.Write(resp);
            oSW.Close();

            XmlDocument oXmlDocViewResp = new XmlDocument();
            oXmlDocViewResp.Load(ccaminho + "\\temporario\\" + carqxmlenvio + ".xml");

            //Verifica se deu erro.
            if (oXmlDocViewResp.GetElementsByTagName("Codigo")[0] != null)
            {
                ccodretorno = (oXmlDocViewResp.GetElementsByTagName("Codigo")[0]).InnerText;
            }
            if (oXmlDocViewResp.GetElementsByTagName("Mensagem")[0] != null)
            {
                cmensagem = ccodretorno + " " + (oXmlDocViewResp.GetElementsByTagName("Mensagem")[0]).InnerText;
            }
            if (oXmlDocViewResp.GetElementsByTagName("Correcao")[0] != null)
            {
                caviso = (oXmlDocViewResp.GetElementsByTagName("Correcao")[0]).InnerText;
            }
            if (oXmlDocViewResp.GetElementsByTagName("CodigoVerificacao")[0] != null)
            {
                ccodigoverificacao = (oXmlDocViewResp.GetElementsByTagName("CodigoVerificacao")[0]).InnerText;
            }

            if (ccodigoverificacao.Equals("ERRO"))
            {
                ccodigoverificacao = "";
                Funcoes.resposta_xml(nambiente, "101", nnumero, ccodigoverificacao, ccaminho, carqxml, cmensagem + " Correcao " + caviso, DateTime.Now, "", resp);
                return;
            }
            else
            {
                XmlNodeList nodeMessRetElemSer = oXmlDocViewResp.GetElementsByTagName("InfNfse");
                foreach (XmlNode nodeMessReq in nodeMessRetElemSer)
                {
                    XmlElement elementResp = (XmlElement)nodeMessReq;
                    if (elementResp.GetElementsByTagName("Numero")[0] != null)
                    {
                        nnumero = System.Convert.ToInt32((elementResp.GetElementsByTagName("Numero")[0]).InnerText);
                    }
                }

                //Apaga o arquivo que contem o erro de envio.                        
                if (File.Exists(ccaminho + "\\temporario\\" + carqxmlenvio + ".xml"))
                {
                    File.Delete(ccaminho + "\\temporario\\" + carqxmlenvio + ".xml");
                }

                Funcoes.resposta_xml(nambiente, "101", nnumero, ccodigoverificacao, ccaminho, carqxml, "Aprovado", DateTime.Now, string.Empty, resp);
            }
        }        
    }
}

namespace RenroVio.Curitiba
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void BuscarUsuarioCompletedEventHandler(object sender, BuscarUsuarioCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void CancelarLoteNfseCompletedEventHandler(object sender, CancelarLoteNfseCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void CancelarLoteRpsCompletedEventHandler(object sender, CancelarLoteRpsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void CancelarNfseCompletedEventHandler(object sender, CancelarNfseCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void ConsultarLoteRpsCompletedEventHandler(object sender, ConsultarLoteRpsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void ConsultarNfseCompletedEventHandler(object sender, ConsultarNfseCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void ConsultarNfsePorRpsCompletedEventHandler(object sender, ConsultarNfsePorRpsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void ConsultarSituacaoLoteRpsCompletedEventHandler(object sender, ConsultarSituacaoLoteRpsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18034")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.w3.org/2000/09/xmldsig#", IncludeInSchema = false)]
    public enum ItemsChoiceType
    {
        [System.Xml.Serialization.XmlEnumAttribute("##any:")]
        Item,
        PGPKeyID,
        PGPKeyPacket,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18034")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.w3.org/2000/09/xmldsig#", IncludeInSchema = false)]
    public enum ItemsChoiceType1
    {
        [System.Xml.Serialization.XmlEnumAttribute("##any:")]
        Item,
        X509CRL,
        X509Certificate,
        X509IssuerSerial,
        X509SKI,
        X509SubjectName,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18034")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.w3.org/2000/09/xmldsig#", IncludeInSchema = false)]
    public enum ItemsChoiceType2
    {
        [System.Xml.Serialization.XmlEnumAttribute("##any:")]
        Item,
        KeyName,
        KeyValue,
        MgmtData,
        PGPData,
        RetrievalMethod,
        SPKIData,
        X509Data,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void RecepcionarLoteRpsCompletedEventHandler(object sender, RecepcionarLoteRpsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void RecepcionarXmlCompletedEventHandler(object sender, RecepcionarXmlCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void ValidarXmlCompletedEventHandler(object sender, ValidarXmlCompletedEventArgs e);
}
