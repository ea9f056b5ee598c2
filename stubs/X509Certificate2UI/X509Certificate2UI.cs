// Substituto (stubs/): X509Certificate2UI do Windows, a janela de seleção de certificado, que no
// Mono lança NotImplementedException. Lista a coleção dada (emitido para, emitido por, válido até)
// e devolve uma coleção com o certificado escolhido, ou vazia se cancelada. Enter escolhe a linha
// destacada (a primeira ao abrir), Esc cancela. Compilado como classe interna em cada parte que a
// chama, só fora do Windows.
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    internal static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificados, string titulo, string mensagem, X509SelectionFlag selecao)
        {
            X509Certificate2Collection escolhidos = new X509Certificate2Collection();
            using (Form janela = new Form())
            {
                janela.Text = titulo;
                janela.ClientSize = new Drawing.Size(640, 260);
                janela.StartPosition = FormStartPosition.CenterScreen;
                janela.MinimizeBox = janela.MaximizeBox = janela.ShowInTaskbar = false;

                ListView lista = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
                lista.Columns.Add("Emitido para", 300);
                lista.Columns.Add("Emitido por", 200);
                lista.Columns.Add("Válido até", 110);
                foreach (X509Certificate2 certificado in certificados)
                    lista.Items.Add(new ListViewItem(new[] { certificado.GetNameInfo(X509NameType.SimpleName, false), certificado.GetNameInfo(X509NameType.SimpleName, true), certificado.NotAfter.ToShortDateString() }) { Tag = certificado });
                if (lista.Items.Count > 0)
                    lista.Items[0].Selected = lista.Items[0].Focused = true;
                lista.ItemActivate += (s, e) => janela.DialogResult = DialogResult.OK;

                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                Button cancelar = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel };
                FlowLayoutPanel botoes = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                botoes.Controls.Add(cancelar);
                botoes.Controls.Add(ok);
                janela.Controls.Add(lista);
                janela.Controls.Add(botoes);
                janela.Controls.Add(new Label { Text = mensagem, Dock = DockStyle.Top, Height = 30, TextAlign = Drawing.ContentAlignment.MiddleLeft, Padding = new Padding(6, 0, 0, 0) });
                janela.AcceptButton = ok;
                janela.CancelButton = cancelar;
                janela.Shown += (s, e) => lista.Focus();

                if (janela.ShowDialog() == DialogResult.OK)
                    foreach (ListViewItem linha in lista.SelectedItems)
                        escolhidos.Add((X509Certificate2)linha.Tag);
            }
            return escolhidos;
        }
    }
}
