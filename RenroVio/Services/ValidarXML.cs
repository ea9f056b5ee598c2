using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace RenroVio.Services
{
    /// <summary>
    /// Validar o XML assinado contra o schema (xsd) da prefeitura, escolhido pelo código do
    /// município (4106902 Curitiba, 4115200 Maringá); os schemas vão dentro da dll.
    /// </summary>
    public class ValidarXML
    {
        /// <summary>
        /// 0 = ok; abaixo de 0 = o arquivo não passou (-1 inconsistente, -2 sem XML, -3 sem XSD)
        /// </summary>
        public int Retorno { get; private set; }

        /// <summary>
        /// Informações do erro ocorrido, uma linha por erro com linha e coluna
        /// </summary>
        public string RetornoString { get; private set; }

        private string cErro = "";

        public ValidarXML(string arquivoXML, int codMunicipio)
        {
            string cArquivoSchema = "nfse-" + codMunicipio + ".xsd";
            Stream xsd = typeof(ValidarXML).Assembly.GetManifestResourceStream(cArquivoSchema);
            Retorno = 0;
            RetornoString = "";
            if (!File.Exists(arquivoXML))
            {
                Retorno = -2;
                RetornoString = "Arquivo XML não foi encontrado";
                return;
            }
            if (xsd == null)
            {
                Retorno = -3;
                RetornoString = "Arquivo XSD (schema) não foi encontrado para o município " + codMunicipio;
                return;
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            // Um elemento que o schema não declara (outro namespace) também é erro.
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            settings.ValidationEventHandler += new ValidationEventHandler(this.reader_ValidationEventHandler);
            try
            {
                using (xsd)
                    settings.Schemas.Add(null, XmlReader.Create(xsd));
                using (Stream arquivo = File.OpenRead(arquivoXML))
                using (XmlReader reader = XmlReader.Create(arquivo, settings))
                {
                    while (reader.Read())
                    { }
                }
            }
            catch (Exception e)
            {
                cErro += e.Message + "\r\n";
            }

            if (cErro != "")
            {
                Retorno = -1;
                RetornoString = "XML INCONSISTENTE!\r\n\r\nArquivo XML: " + arquivoXML + "\r\nArquivo SCHEMA: " + cArquivoSchema + "\r\n\r\n" + cErro + "\r\n...Final da validação";
            }
        }

        private void reader_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            this.cErro = this.cErro + "Linha: " + e.Exception.LineNumber.ToString() + " Coluna: " + e.Exception.LinePosition.ToString() + " Erro: " + e.Exception.Message + "\r\n";
        }
    }
}
