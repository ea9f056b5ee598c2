/*
 * Runs the certificate program under mono in a new temporary folder, drives its selection window
 * with xdotool key presses, and checks the folder afterwards. Return must leave a certificado.xml
 * there describing a currently valid certificate, while Escape must leave no file at all. The test
 * needs a display where the window becomes visible, and the xdotool command on the path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace Testes.Certificado
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so no two runs search for the same
    /// window title at once.
    /// </summary>
    [Collection("Seletor de certificado")]
    public class ProgramaTeste
    {
        /// <summary>
        /// Runs xdotool and returns its trimmed standard output; if it has not finished within 30
        /// seconds it is killed and whatever it wrote is still read.
        /// </summary>
        static string Xdotool(string argumentos)
        {
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", argumentos) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                if (!xdotool.WaitForExit(30000)) xdotool.Kill();
                return xdotool.StandardOutput.ReadToEnd().Trim();
            }
        }

        /// <summary>O programa mostra os certificados válidos; Enter grava certificado.xml, Esc nada.</summary>
        [Theory]
        [InlineData("Return", true)]
        [InlineData("Escape", false)]
        public void EscolheEGravaCertificadoXml(string tecla, bool grava)
        {
            // A fresh random folder is the working directory, so a certificado.xml from an earlier
            // run cannot make the file check pass or fail.
            string pasta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(pasta);
            ProcessStartInfo inicio = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certificado.exe") + "\"") { UseShellExecute = false, WorkingDirectory = pasta };
            inicio.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process programa = Process.Start(inicio))
            {
                try
                {
                    // A janela de seleção (o título tem acentos, que o xdotool não casa).
                    string janela = Xdotool("search --sync --onlyvisible --name \"^Sele.*o de certificado$\"").Split('\n')[0];
                    // Up to three presses, five seconds apart, in case a key arrives before the
                    // list has focus; the loop stops as soon as the program has exited.
                    for (int vezes = 0; vezes < 3 && !programa.HasExited; vezes++)
                    {
                        Xdotool("key --window " + janela + " " + tecla);
                        programa.WaitForExit(5000);
                    }
                    Assert.True(programa.HasExited);
                }
                finally
                {
                    // Killing in finally keeps a stuck window from outliving a failed assertion.
                    if (!programa.HasExited) programa.Kill();
                }
            }
            string arquivo = Path.Combine(pasta, "certificado.xml");
            // The file's presence must match the expected outcome exactly in both directions.
            Assert.Equal(grava, File.Exists(arquivo));
            if (grava)
            {
                XElement xml = XElement.Load(arquivo);
                Assert.Contains("11222333000181", (string)xml.Element("Nome"));
                // A SHA-1 thumbprint written in hex is 40 characters long.
                Assert.Equal(40, ((string)xml.Element("DigitalThumbPrint")).Length);
                Assert.NotEmpty((string)xml.Element("Serial"));
                // The chosen certificate must be valid now: its end date lies in the future and
                // its start date does not.
                Assert.True(DateTime.Parse((string)xml.Element("DtFinal")) > DateTime.Now);
                Assert.True(DateTime.Parse((string)xml.Element("Dtinicial")) <= DateTime.Now);
            }
        }
    }
}
