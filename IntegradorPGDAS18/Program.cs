namespace IntegradorPGDAS18

{
    #region Referências

    using IntegradorPGDAS18.Controller;
    using IntegradorPGDAS18.View;

    using System;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows.Forms;

    #endregion

    static class Program
    {
        /// <summary>
        /// Windows Forms and the embedded browser need a single-threaded apartment on the UI
        /// thread.
        /// </summary>
        [STAThread]
        private static void Main(string[] param)
        {
            // Ativa os estilos visuais do Windows
            Application.EnableVisualStyles();

            // Desativa essa funcionalidade devido a instabilidade que ela proporciona
            Application.SetCompatibleTextRenderingDefault(false);

            // Only the first argument is read, as the input file path; any further arguments are
            // ignored.
            if (param.Count() > 0)
            {
                string pathXmlCalcular = param[0];

                PGDAS18 pgdas18 = new PGDAS18();
                pgdas18.ImportarXml(pathXmlCalcular);

                pgdas18.Calcular();

                pgdas18.GerarXmlRetorno("pgdas18_retorno.xml");

                // The result file is written before this check, so an unavailable service still
                // leaves a result on disk; the browser window opens only when the message does not
                // begin with that text.
                if (pgdas18.Mensagem.StartsWith("Serviço indisponível"))
                    return;

                // Carga do página para gerar do DAS do PGDAS da forma como a Receita retorna sem alteração
                Application.Run(new Form_WebBrowser(pgdas18));
            }
            else // Carga da página para teste de conexão
                Application.Run(new Form_TestBed());
        }
    }
}
