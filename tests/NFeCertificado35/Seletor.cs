using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// Uma classe de testes de cada vez: o Mono às vezes cai ao carregar assemblies em várias threads ao mesmo tempo.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Testes.NFeCertificado35
{
    /// <summary>Os testes que abrem a janela de seleção de certificado: um de cada vez.</summary>
    [CollectionDefinition("Seletor de certificado")]
    public class ColecaoSeletor { }

    public static class Seletor
    {
        public static string Gerado(string nome)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "stubs", "gerados", nome));
        }

        /// <summary>
        /// Roda a chamada respondendo à janela de seleção que ela abre nesta thread: destaca a linha
        /// que contém <paramref name="linha"/> (se dada) e tecla <paramref name="tecla"/> (xdotool,
        /// nome de tecla do X: Return, Escape) na janela, de novo a cada 3 s; na terceira vez que a
        /// janela não fecha, fecha-a e falha.
        /// </summary>
        public static T Responder<T>(string tecla, string linha, Func<T> chamada)
        {
            DateTime enviada = DateTime.MinValue;
            int vezes = 0;
            T resultado;
            using (Timer relogio = new Timer { Interval = 300 })
            {
                relogio.Tick += (s, e) =>
                {
                    Form janela;
                    try { janela = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !f.InvokeRequired && f.Visible); }
                    catch (InvalidOperationException) { return; } // outra thread mexeu na lista
                    if (janela == null || (DateTime.Now - enviada).TotalSeconds < 3)
                        return;
                    if (++vezes > 3)
                    {
                        janela.Close();
                        return;
                    }
                    if (linha != null)
                        foreach (ListViewItem item in janela.Controls.OfType<ListView>().Single().Items)
                            if (item.Text.Contains(linha))
                                item.Selected = item.Focused = true;
                    enviada = DateTime.Now;
                    using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", "key --window " + janela.Handle + " " + tecla) { UseShellExecute = false }))
                        xdotool.WaitForExit(5000);
                };
                relogio.Start();
                resultado = chamada();
            }
            Assert.True(vezes <= 3, "a janela de seleção não respondeu a " + tecla);
            return resultado;
        }
    }
}
