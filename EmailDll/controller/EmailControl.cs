/*
 * Builds and sends an HTML e-mail over SMTP from settings read out of XML files, along with the
 * helper routines that support the send. Settings come from one of three sources: a single
 * parameters file, a saved server file combined with message fields from a parameters file, or a
 * provider-name lookup. setConfig writes the saved server file that the other readers load.
 * EnviaEmail filters the recipients, attaches files either directly or through one temporary zip
 * built by CompactarDiretorio, sends the message, and records the outcome through gerarLog in a
 * daily text file. Every method is static; the instance properties carry the settings between
 * these steps.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Mail;
using System.Net;
using System.IO;
using Ionic.Zip;
using System.Xml.Linq;
using System.Xml;

namespace EmailDll.controller
{
    public class EmailControl
    {

        public int id { get; set; }
        public String usuario { get; set; }
        public String senha { get; set; }
        public String smtp { get; set; }
        public String porta { get; set; }
        public Boolean ssl { get; set; }
        /// <summary>
        /// Recipients separated by semicolons; line breaks are stripped before splitting.
        /// </summary>
        public String emails { get; set; }
        public String assunto { get; set; }
        /// <summary>
        /// Attachment file paths separated by commas; null means no attachments.
        /// </summary>
        public String anexo { get; set; }
        public String messagem { get; set; }
        /// <summary>
        /// Optional login for the SMTP server; when null, the sender address is used as the login.
        /// </summary>
        public String smtp_login { get; set; }



        /// <summary>
        /// Returns false without contacting the server when no recipient passes validation. Send
        /// failures are caught, logged and returned as false. Errors raised before the try block
        /// propagate to the caller without being logged, such as a non-numeric port or an
        /// attachment path that cannot be opened.
        /// </summary>
        public static Boolean EnviaEmail(EmailControl email)
        {
         
          MailMessage nossoEmail = new MailMessage();
          nossoEmail.From = new MailAddress(email.usuario,email.usuario);
          nossoEmail.Sender = new MailAddress(email.usuario, email.usuario);

          // Subject and body are encoded as ISO-8859-1 rather than the default.
          nossoEmail.SubjectEncoding = System.Text.Encoding.GetEncoding("ISO-8859-1");
          nossoEmail.BodyEncoding = System.Text.Encoding.GetEncoding("ISO-8859-1");

    

            Boolean valido = false;
            string destinatario;
            
            // Example: "a@x;\n;b@y" becomes "a@x;;b@y", and the split drops the empty entry,
            // leaving two candidates.
            email.emails  = email.emails.Replace("\n","");

            foreach (string str in email.emails.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
            {
                destinatario = str;
                if (Util.ValidaEnderecoEmail(destinatario))
                {
                    nossoEmail.To.Add(destinatario);
                    valido = true;
                }
            }

            // Invalid addresses are skipped silently; the send is abandoned only when every entry
            // failed validation.
            if (valido == false)
            {
                return false;
            }



            // The sender also receives a copy, unless its address contains the support mailbox
            // text.
            if (!email.usuario.Contains("suporte@empresa.example"))
            nossoEmail.To.Add(new MailAddress(email.usuario, email.usuario));


            nossoEmail.Subject = email.assunto;
            nossoEmail.Body = email.messagem;

            nossoEmail.IsBodyHtml = true;
            nossoEmail.Priority = MailPriority.High;



            if (email.anexo != null)
            {
                string[] arquivos;
                arquivos = email.anexo.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

               // Seven or more paths are sent as one zip of all of them; six or fewer are attached
               // one by one.
               if (arquivos.Count() > 6)
               {
                   //compactar arquivo

                   nossoEmail.Attachments.Add(new Attachment(CompactarDiretorio(email)));

               }
               else
               {
                   foreach (string str in arquivos)
                   {
                       nossoEmail.Attachments.Add(new Attachment(str));
                   }

               }
            }



         
            SmtpClient clienteSMTP = new SmtpClient();

            clienteSMTP.Host = email.smtp;
            // porta is held as text, so a non-numeric value throws here.
            clienteSMTP.Port = Convert.ToInt32(email.porta);
            clienteSMTP.EnableSsl = email.ssl;
            clienteSMTP.DeliveryMethod = SmtpDeliveryMethod.Network;
            // false: the explicit credential on the next line is the one used (Mono throws on true).
            clienteSMTP.UseDefaultCredentials =false;
            // The login falls back to the sender address when smtp_login was never set, for
            // example when the saved configuration file was used.
            clienteSMTP.Credentials = new NetworkCredential((email.smtp_login!=null ? email.smtp_login : email.usuario), email.senha);
            // 900000 ms, which is fifteen minutes for the send to complete.
            clienteSMTP.Timeout = 900000;



         



            // On port 465 with SSL the default credentials are used only when no password is
            // given; otherwise the explicit login and password above stay the credential (setting
            // UseDefaultCredentials, true or false, replaces Credentials).
            if (clienteSMTP.Port == 465 && clienteSMTP.EnableSsl && string.IsNullOrEmpty(email.senha))
            {
                clienteSMTP.UseDefaultCredentials = true;
            }


            try
            {

                // The log entry is keyed by the recipient string after line breaks have been
                // removed.
                clienteSMTP.Send(nossoEmail);
               gerarLog(email.emails, "E-mail enviado com sucesso.");
                
                return true;
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, is written to the log so the
                // failure can be diagnosed later.
                gerarLog(email.emails, ex.ToString());
                return false;
            }
            finally
            {
                // Attachments (including the temp zip), message and client are released whether
                // or not the send succeeded.
                nossoEmail.Attachments.Dispose();
                nossoEmail.Dispose();
                clienteSMTP.Dispose();
            }

        }


        /// <summary>
        /// Returns the relative path of the archive, which EnviaEmail opens as a single attachment.
        /// Every path in anexo is zipped again on each attempt.
        /// </summary>
        public static string CompactarDiretorio(EmailControl email)
        {

            int cont = 0;
            Exception erro = null;
            // Up to five attempts are made; after the fifth failure the last error is logged and
            // thrown to the caller.
            while (true)
            {
                cont = cont+1;

                // cont reaches 6 only after five caught failures, so erro is never null when it is
                // thrown here.
                if (cont > 5)
                {
                    gerarLog(email.emails, "Erro ao compactar arquivo. " + erro);
                    throw erro;
                }

            
                try
                {
                    // The zip path is fixed, so the previous archive is deleted first and every
                    // send that zips reuses the same file under temp (created when missing).
                    Directory.CreateDirectory("temp");
                    File.Delete("temp/arquivosXml.zip");

                    using (ZipFile zip = new ZipFile())
                    {
                        string[] arquivos;
                        arquivos = email.anexo.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (string str in arquivos)
                        {
                            // Every file goes at the root of the archive; one whose file name is
                            // already there goes under the name of its own folder.
                            zip.AddFile(str, zip.ContainsEntry(Path.GetFileName(str)) ? Path.GetFileName(Path.GetDirectoryName(str)) : "");
                        }


                        zip.Save("temp/arquivosXml.zip");
                        zip.Dispose();

                    }

                    // The path is relative to the current directory, as is the temp folder created
                    // above.
                    return "temp/arquivosXml.zip";
                }
                catch (Exception ex)
                {
                    erro = ex;

                }
            }
        }



        /// <summary>
        /// Unpacks the whole archive into destino, replacing files that already exist there without
        /// prompting.
        /// </summary>
        public static void DescompactarDiretorio(string arquivoZip, string destino)
        {

            using (ZipFile zip = new ZipFile(arquivoZip))
            {
                zip.ExtractAll(destino, ExtractExistingFileAction.OverwriteSilently);
            }


        }


        /// <summary>
        /// Reads every setting from the email/parametros element of the given file. Each required
        /// child must exist, otherwise accessing Value throws. smtp_login is the only optional
        /// child.
        /// </summary>
        public static EmailControl getConfigEmail(string dirXmlConfig)
        {



            EmailControl email = new EmailControl();

            XElement nfeXml = XElement.Load(dirXmlConfig);
            nfeXml = nfeXml.Element("email");
            nfeXml = nfeXml.Element("parametros");

            email.smtp = nfeXml.Element("smtp").Value;
            email.porta = nfeXml.Element("port").Value;
            email.usuario = nfeXml.Element("email_emitente").Value;
            email.senha = nfeXml.Element("senha").Value;
            email.emails = nfeXml.Element("email_destino").Value;
            email.anexo = nfeXml.Element("anexo").Value;
            email.assunto = nfeXml.Element("assunto").Value;
            email.messagem = nfeXml.Element("mensagem").Value;

            if (nfeXml.Element("smtp_login") != null)
                email.smtp_login = nfeXml.Element("smtp_login").Value;
          

            // Only "S" or "s" turns SSL on; any other text turns it off.
            if (nfeXml.Element("ssl").Value.ToUpper() == "S")
            {
                email.ssl = true;
            }
            else
            {
                email.ssl = false;
            }

            return email;


        }



        /// <summary>
        /// Combines the server settings saved by setConfig with the recipients, message and
        /// attachments taken from the given parameters file. smtp_login is not read, so the sender
        /// address is used as the login.
        /// </summary>
        public static EmailControl getConfigEmailSaved(string dirXmlConfig)
        {





            EmailControl email = new EmailControl();

            XElement nfeXml = XElement.Load("config/emailconfig.xml");
            email.smtp = nfeXml.Element("smtp").Value;
            email.porta = nfeXml.Element("porta").Value;
            email.usuario = nfeXml.Element("usuario").Value;
            email.senha = nfeXml.Element("senha").Value;
            // The value must be text that bool.Parse accepts, which is what setConfig writes.
            email.ssl = bool.Parse(nfeXml.Element("ssl").Value);


            XElement nfeXml2 = XElement.Load(dirXmlConfig);
            nfeXml2 = nfeXml2.Element("email");
            nfeXml2 = nfeXml2.Element("parametros");

            email.emails = nfeXml2.Element("email_destino").Value;
            email.messagem = nfeXml2.Element("mensagem").Value;
            email.assunto = nfeXml2.Element("assunto").Value;
            email.anexo = nfeXml2.Element("anexo").Value;


       



            return email;


        }



        /// <summary>
        /// Loads only the saved server settings; recipients, message and attachments stay null.
        /// </summary>
        public static EmailControl getConfigEmail()
        {







            EmailControl email = new EmailControl();

            XElement nfeXml = XElement.Load("config/emailconfig.xml");
            email.smtp = nfeXml.Element("smtp").Value;
            email.porta = nfeXml.Element("porta").Value;
            email.usuario = nfeXml.Element("usuario").Value;
            email.senha = nfeXml.Element("senha").Value;
            email.ssl = bool.Parse(nfeXml.Element("ssl").Value);


            return email;


        }


        public static void gerarLog(string email, string menssagem)
        {
            // Logs are grouped into one folder per month (six digits, month then year) under temp
            // in the current directory, with one file per day inside it.
            string caminho = Directory.GetCurrentDirectory().ToString() + "\\temp\\" + DateTime.Now.ToString("MMyyyy");

            // If directory does not exist, create it.
            if (!Directory.Exists(caminho))
            {
                Directory.CreateDirectory(caminho);
            }

            // The file is opened in append mode, so repeated calls add lines to the day's file.
            System.IO.StreamWriter sw = new StreamWriter(caminho + "\\logmail" + DateTime.Now.ToString("ddMMyyyy") + ".txt", true);


            sw.WriteLine("[" + DateTime.Now + "][" + email + "][" + menssagem + "]");
            sw.Close();
            sw.Dispose();
        }


        /// <summary>
        /// Appends a "status|message" line to a fixed file in the current directory.
        /// </summary>
        public static void gerarRetornoSistema(string status, string menssagem)
        {


            System.IO.StreamWriter sw = new StreamWriter("retornoEmail.txt", true);

            sw.WriteLine(status + "|" + menssagem);

            sw.Close();
            sw.Dispose();

        }


        /// <summary>
        /// Overwrites the saved server file with the five connection settings; recipients, message,
        /// attachments and smtp_login are not stored. The config folder must already exist.
        /// </summary>
        public static void setConfig(EmailControl email)
        {


            XElement nfeXml = new XElement("config");
            nfeXml.Add(new XElement("smtp", email.smtp));
            nfeXml.Add(new XElement("porta", email.porta));
            nfeXml.Add(new XElement("usuario", email.usuario));
            nfeXml.Add(new XElement("senha", email.senha));
            // A bool is written as "true" or "false", which matches the bool.Parse used by the
            // readers.
            nfeXml.Add(new XElement("ssl", email.ssl));

            nfeXml.Save("config/emailconfig.xml");





        }




        /// <summary>
        /// Only the first parametros element found in the document is examined. The method returns
        /// its provedor text, or "" when there is no parametros element or that element has no
        /// provedor child.
        /// </summary>
        public static string getProvedor(string dirxml)
        {

            string provedor = "";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(dirxml);
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("parametros");
            for (int i = 0; i < nodeList.Count; i++)
            {

                try
                {
                    // A missing provedor child makes the indexer return null, so reading InnerText
                    // throws and the catch below returns "".
                    provedor = nodeList[i]["provedor"].InnerText;
                    return provedor;
                }
                catch (Exception)
                {
                    provedor = "";
                    return provedor;
                }

            }

            return provedor;
        }




        /// <summary>
        /// Returns server settings for a known provider name, matched case-insensitively. An
        /// unknown name leaves smtp null and ssl false. The user, password and recipients are never
        /// filled in here.
        /// </summary>
        public static EmailControl autoconfiguracao(string provedor)
        {
            EmailControl email = new EmailControl();
            // Port 587 is used for every provider; only the host and the SSL flag vary.
            email.porta = "587";


            switch (provedor.ToLower())
            {
                case "gmail":
                    email.smtp = "smtp.gmail.com";
                    email.ssl = true;
                    break;
                case "hotmail":
                    email.smtp = "smtp.live.com";
                    email.ssl = true;
                    break;


                case "sercomtel":
                    email.smtp = "smtps.sercomtel.com.br";
                    email.ssl = false;
                    break;


                case "bol":
                    email.smtp = "smtps.bol.com.br";
                    email.ssl = false;
                    break;

                case "ig":
                    email.smtp = "smtp.ig.com.br";
                    email.ssl = true;
                    break;

                case "yahoo":
                    email.smtp = "smtp.yahoo.com.br";
                    email.ssl = true;
                    break;

            }

            return email;

        }

    }
}
