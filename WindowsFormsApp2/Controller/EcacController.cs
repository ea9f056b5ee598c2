/*
 * Drives Chrome through Selenium to sign in to the Receita Federal e-CAC, query DARF payments for
 * a date range and export the results as XML files in the arquivos folder. LerXml fills the public
 * fields from infounique.xml and must run first, because Logar reads those fields for the login,
 * the date filters and the choice to download receipts. Logar writes the profile name to
 * arquivocnpj.xml and one darf element per grid row to arquivo.xml. For each document with a
 * nonzero delay, it then appends a multa element with the balance breakdown and saves again.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Threading;
using System.IO;

namespace WindowsFormsApp2.Controller
{
    public class EcacController
    {
        //Variáveis
        public string caminhoXml;
        public string caminhoNavegador;
        public string documento;
        public string dataini;
        public string datafin;
        public string datavenc;
        public string tipo;
        public string cnpjemp;
        public string tipogera;
        public string codacess;
        public string senha;
        public double multa;
        public double juros;
        public string trib;
        /// <summary>
        /// Delay of the darf entry being revisited, kept as text and compared against "0".
        /// </summary>
        public string diasatrasmult;
        /// <summary>
        /// Payment and due dates of the row being read; diasatraso is payment minus due date, so
        /// paid 15/03 and due 10/03 gives 5 days, and paying early gives a negative count.
        /// </summary>
        public DateTime datainimulta;
        public DateTime datafinmulta;
        public TimeSpan diasatraso;

        /// <summary>
        /// Reads the dados element of infounique.xml into the fields; if a child element is
        /// missing, Element returns null and the Value access throws, so every listed tag must be
        /// present.
        /// </summary>
        public void LerXml()
        {
            caminhoXml = "C:\\\\VELTAREX\\\\unique\\\\ECAC\\\\arquivos\\\\infounique.xml";
            XElement data = XElement.Load(caminhoXml);
            XElement dados = data.Element("dados");
            tipo = dados.Element("tipo").Value;
            dataini = dados.Element("dataini").Value;
            datafin = dados.Element("datafin").Value;
            tipogera = dados.Element("tipogera").Value;
            cnpjemp = dados.Element("cnpjcpf").Value;
            codacess = dados.Element("codigoacess").Value;
            senha = dados.Element("senhaacess").Value;
        }

        //Login no E-CAC Receita Federal
        public void Logar()
        {
            IWebDriver webDriver;

            //Opções para o Chrome
            ChromeOptions chromeOptions = new ChromeOptions();
            string caminhoPdf = @"C:\VELTAREX\unique\ECAC\arquivos\";
            // Downloads go straight into the arquivos folder without a prompt, the same folder
            // that holds the XML results and that DeleteArquivo empties at startup.
            chromeOptions.AddUserProfilePreference("download.default_directory", caminhoPdf);
            chromeOptions.AddUserProfilePreference("download.prompt_for_download", false);
            chromeOptions.AddUserProfilePreference("disable-popup-blocking", "true");

            chromeOptions.AddArguments("--disable-extensions");
            chromeOptions.AddArgument("test-type");
            chromeOptions.AddArgument("no-sandbox");

            //Inicializador do Chrome
            ChromeDriverService chromeDriverService = ChromeDriverService.CreateDefaultService(@"C:\VELTAREX\unique\ECAC\");
            // chromedriver is looked up in the ECAC folder; these flags hide its console window
            // and startup log.
            chromeDriverService.SuppressInitialDiagnosticInformation = true;
            chromeDriverService.HideCommandPromptWindow = true;
            //Localiza caminho do chrome
            if (File.Exists(@"C:\Program Files (x86)\Google\Chrome\Application\chrome.exe"))
            {
                // The 32-bit install path wins when it exists; otherwise the 64-bit path is used
                // without checking it.
                caminhoNavegador = @"C:\Program Files (x86)\Google\Chrome\Application\chrome.exe";
            }else
            {
                caminhoNavegador = @"C:\Program Files\Google\Chrome\Application\chrome.exe";
            }
            //Local do executavel do chrome
            chromeOptions.BinaryLocation = caminhoNavegador;

            //Iniciando Chrome após receber os dois parametros
            webDriver = new ChromeDriver(chromeDriverService, chromeOptions);

            //Página de Login
            if (tipogera == "0")
            {
                // With tipogera "0" no credentials are typed: a small window opens the gov.br
                // certificate authorization page.
                webDriver.Manage().Window.Size = new System.Drawing.Size(300, 400); // Tamanho da janela do Chrome
                webDriver.Navigate().GoToUrl("https://certificado.sso.acesso.gov.br/authorize?response_type=code&client_id=cav.receita.fazenda.gov.br&scope=openid+govbr_recupera_certificadox509+govbr_confiabilidades&redirect_uri=https%3A%2F%2Fcav.receita.fazenda.gov.br%2Fautenticacao%2Flogin%2Fgovbrsso");
            }
            else
            {
                // Any other tipogera fills NI, access code and password from the XML and submits
                // the form.
                webDriver.Navigate().GoToUrl("https://cav.receita.fazenda.gov.br/autenticacao/login#");
                webDriver.FindElement(By.Id("NI")).SendKeys(cnpjemp);
                webDriver.FindElement(By.Id("CodigoAcesso")).SendKeys(codacess);
                webDriver.FindElement(By.Id("Senha")).SendKeys(senha);
                webDriver.FindElement(By.XPath("//*[@id='login-dados-usuario']/p[4]/input")).Click();
            }

            //Se já estiver logado, Navegar página
            if (webDriver.Url == "https://cav.receita.fazenda.gov.br/ecac/")
            {
                // When already on the e-CAC home, it is loaded and refreshed before moving to the
                // DARF application.
                webDriver.Navigate().GoToUrl("https://cav.receita.fazenda.gov.br/ecac/");
                webDriver.Navigate().Refresh();
            }
            // The rest of the method runs only if the browser lands on this exact URL; otherwise
            // it ends without reading or writing anything.
            webDriver.Navigate().GoToUrl("https://cav.receita.fazenda.gov.br/ecac/Aplicacao.aspx?id=4&origem=menu");

            if (webDriver.Url == "https://cav.receita.fazenda.gov.br/ecac/Aplicacao.aspx?id=4&origem=menu")
            {
                webDriver.Navigate().Refresh();
                // The first div under informacao-perfil holds the profile text saved as Empresa;
                // an empty list would throw on nomes[0].
                IWebElement elementonome = webDriver.FindElement(By.Id("informacao-perfil"));
                IList<IWebElement> nomes = elementonome.FindElements(By.TagName("div"));

                //Salva Cnpj da empresa na primeira linha para ser usada ao enviar arquivo para base
                caminhoXml = "C:\\\\VELTAREX\\\\unique\\\\ECAC\\\\arquivos\\\\arquivocnpj.xml";
                // This local cnpjemp is an XElement and hides the string field of the same name
                // within this block.
                XElement cnpjemp = new XElement("retorno");
                XElement Empresa = new XElement("Empresa") { Value = nomes[0].Text.ToString() }; ;
                cnpjemp.Add(Empresa);
                cnpjemp.Save(caminhoXml);

                // The query form lives inside the frmApp iframe, and the driver stays in that
                // frame for the grid reads below.
                webDriver.SwitchTo().Frame("frmApp");
                webDriver.FindElement(By.XPath("//*[@id='campoTipoDocumento']/option[2]")).Click();
                webDriver.FindElement(By.Id("campoDataArrecadacaoInicial")).SendKeys(dataini);
                webDriver.FindElement(By.Id("campoDataArrecadacaoFinal")).SendKeys(datafin);
                webDriver.FindElement(By.XPath("//*[@id='botaoConsultar']")).Click();

                //Seleciona o grid
                IWebElement tabela = webDriver.FindElement(By.Id("listagemDARF"));

                //Contador de tr(linhas)
                IList<IWebElement> rows = tabela.FindElements(By.TagName("tr"));

                // Header rows have no td cells and are skipped; data rows need at least ten cells,
                // since indices 2 and 5 to 9 are read.
                IList<IWebElement> columns = null;
                caminhoXml = "C:\\\\VELTAREX\\\\unique\\\\ECAC\\\\arquivos\\\\arquivo.xml";
                XElement consulta = new XElement("retorno");
                foreach (IWebElement row in rows)
                {
                    columns = row.FindElements(By.TagName("td"));
                    if (columns.Count != 0)
                    {
                        // Column 5 is the payment date and column 6 the due date, matching the
                        // DataPagamento and DataVencimento tags below; Convert.ToDateTime parses
                        // with the current culture and throws on text it cannot read.
                        datainimulta = Convert.ToDateTime(columns[5].Text.ToString());
                        datafinmulta = Convert.ToDateTime(columns[6].Text.ToString());

                        if (datainimulta != datafinmulta)
                        {
                            if(datainimulta > datafinmulta)
                            {
                                diasatraso = datainimulta.Subtract(datafinmulta);
                            }
                            else
                            {
                                diasatraso = datainimulta.Subtract(datafinmulta);
                            }                   
                        }
                        else
                        {
                            diasatraso = datainimulta.Subtract(datafinmulta);
                        }
                    }

                    XElement darf = new XElement("darf");//TAG darf//
                    if (columns.Count != 0)
                    {
                        XElement c1 = new XElement("Documento") { Value = columns[2].Text.ToString() }; ;
                        XElement c2 = new XElement("Valor") { Value = columns[9].Text.ToString() };
                        XElement c3 = new XElement("Tributacao") { Value = columns[7].Text.ToString() };
                        XElement c4 = new XElement("DataVencimento") { Value = columns[6].Text.ToString() };
                        XElement c5 = new XElement("DataPagamento") { Value = columns[5].Text.ToString() };
                        // Only whole days are kept, so a delay under one day gives 0 and the fine
                        // lookup later skips that entry.
                        XElement c6 = new XElement("DiasAtraso") { Value = diasatraso.Days.ToString() };
                        darf.Add(c1);
                        darf.Add(c2);
                        darf.Add(c3);
                        darf.Add(c4);
                        darf.Add(c5);
                        darf.Add(c6);
                        consulta.Add(darf);
                    }
                }//Fim Rows
                // Saved before the receipt download and the fine loop, which reloads this file to
                // get the document numbers.
                consulta.Save(caminhoXml);

                //Buscar boletos no grid
                if (tipo == "1")
                {
                    // With tipo "1" every row is checked and the receipt print is triggered; the
                    // five-second sleep gives the download time to reach the arquivos folder.
                    webDriver.FindElement(By.XPath("//*[@id='CheckBoxTodos']")).Click();
                    webDriver.FindElement(By.XPath("//*[@id='BtnImprimirConprovante']")).Click();
                    Thread.Sleep(5000);
                }

                //buscar multas no grid
                caminhoXml = "C:\\\\VELTAREX\\\\unique\\\\ECAC\\\\arquivos\\\\arquivo.xml";
                // Reads back the darf entries just saved, while consulta stays in memory and also
                // collects the multa elements.
                XElement data = XElement.Load(caminhoXml);
                foreach (var vrDocumento in data.Descendants("darf"))
                {
                    diasatrasmult = vrDocumento.Element("DiasAtraso").Value;
                    documento = vrDocumento.Element("Documento").Value;

                    // Any text other than "0" triggers a lookup, including negative counts for
                    // payments made before the due date.
                    if (diasatrasmult != "0")
                    {
                        // The page is reloaded and the frame entered again for each document, so
                        // each search starts from a fresh form after the previous balance view.
                        webDriver.Navigate().GoToUrl("https://cav.receita.fazenda.gov.br/ecac/Aplicacao.aspx?id=4&origem=menu");
                        webDriver.SwitchTo().Frame("frmApp");

                        webDriver.FindElement(By.Id("campoNumeroDocumento")).SendKeys(documento);
                        webDriver.FindElement(By.XPath("//*[@id='botaoConsultar']")).Click();
                        // ctl02 is the first result row, so only the first match for the document
                        // number is opened.
                        webDriver.FindElement(By.XPath("//*[@id='listagemDARF_ctl02_btnVisualizarSaldo']")).Click();

                        //Seleciona o grid
                        IWebElement tabmulta = webDriver.FindElement(By.Id("GridView1"));

                        //Contador de tr(linhas)
                        IList<IWebElement> rowsmulta = tabmulta.FindElements(By.TagName("tr"));
                        // Cells are collected across the whole GridView1, so indices 2, 4, 7 and
                        // 10 count through all rows in order, not within one row.
                        IList<IWebElement> cellsmulta = tabmulta.FindElements(By.TagName("td"));

                        // caminhoXml changes here only when a document has a nonzero delay, which
                        // decides where consulta is saved below.
                        caminhoXml = "C:\\\\VELTAREX\\\\unique\\\\ECAC\\\\arquivos\\\\arquivomulta.xml";
                        XElement multa = new XElement("multa");
                        
                        if (cellsmulta.Count != 0)
                        {
                            XElement m1 = new XElement("Documento") { Value = documento };
                            XElement m2 = new XElement("TotalSub") { Value = cellsmulta[2].Text.ToString() };
                            XElement m3 = new XElement("Multa") { Value = cellsmulta[4].Text.ToString() };
                            XElement m4 = new XElement("Juros") { Value = cellsmulta[7].Text.ToString() };
                            XElement m5 = new XElement("Total") { Value = cellsmulta[10].Text.ToString() };
                            multa.Add(m1);
                            multa.Add(m2);
                            multa.Add(m3);
                            multa.Add(m4);
                            multa.Add(m5);
                            consulta.Add(multa);
                        }                        
                    }
                }
                // Saves the darf and multa entries together: to arquivomulta.xml if any fine
                // lookup ran, otherwise back to arquivo.xml.
                consulta.Save(caminhoXml);
                // Closes the browser and ends the driver session.
                webDriver.Quit();
            }
        }
    }
}
