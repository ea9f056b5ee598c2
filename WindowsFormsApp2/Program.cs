/*
 * Runs the whole export once without showing a form. LerXml must come before
 * DeleteArquivo.Deletar, because infounique.xml lives in the arquivos folder that Deletar empties,
 * and Logar then fills that folder with fresh results.
 */
using System;
using System.Windows.Forms;
using WindowsFormsApp2;
using WindowsFormsApp2.Controller;

namespace WindowsFormsApp2
{
    static class Program
    {
        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        [STAThread]
        static void Main()
        {                     
            Controller.EcacController loginecac = new EcacController();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            loginecac.LerXml();
            DeleteArquivo.Deletar();
            loginecac.Logar();
        }
    }
}
