/*
 * Lets the user pick one currently valid certificate from their personal store through the Windows
 * dialog, then writes its subject, thumbprint, serial number and validity dates to certificado.xml
 * in the working directory as Windows-1252. Errors are shown in message boxes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using System.IO;
using System.Text;

namespace certificado
{
    static class Program
    {
        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The count includes this process, so more than one means another copy is already
            // running and this one exits.
            if (System.Diagnostics.Process.GetProcessesByName("certificado").Count() > 1)
                return;
            
            try
            {
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                // OpenExistingOnly throws if the store does not exist, which lands in the catch.
                store.Open(OpenFlags.OpenExistingOnly);

                X509Certificate2Collection collection = (X509Certificate2Collection)store.Certificates;
                // Filtering by DateTime.Now drops expired and not-yet-valid certificates; false
                // keeps those whose chain does not validate.
                X509Certificate2Collection collection1 = collection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);

                // Seleciona certificato com diálogo do windows
                X509Certificate2Collection escolhidos = X509Certificate2UI.SelectFromCollection(collection1, "Seleção de certificado", "Selecione o certificado digital da sua empresa", X509SelectionFlag.SingleSelection);
                // Count is zero when the user cancels, so no file is written and any earlier file
                // is left as it was.
                if (escolhidos.Count > 0)
                {
                    XElement xml = new XElement("certificado");
                    xml.Add(new XElement("Nome", escolhidos[0].Subject.ToString()));
                    xml.Add(new XElement("DigitalThumbPrint", escolhidos[0].Thumbprint.ToString()));
                    xml.Add(new XElement("Serial", escolhidos[0].SerialNumber.ToString()));
                    // Short dates follow the current culture, so their format differs between
                    // machines.
                    xml.Add(new XElement("Dtinicial", escolhidos[0].NotBefore.ToShortDateString()));
                    xml.Add(new XElement("DtFinal", escolhidos[0].NotAfter.ToShortDateString()));
                    // Passing false overwrites any existing file instead of appending.
                    using (StreamWriter xmlSalva = new StreamWriter("certificado.xml", false, Encoding.GetEncoding(1252)))
                    {
                        xml.Save(xmlSalva);
                    }
                }
            }
            catch (Exception Ex)
            {
                // The message and the stack trace appear in two separate boxes, one after the
                // other.
                MessageBox.Show(Ex.Message);
                MessageBox.Show(Ex.StackTrace);
            }


        }
    }
}
