/*
 * Shows a window whose client area is filled by an embedded Chromium view of the PGDAS-D 2018
 * declaration page.
 */
using CefSharp;
using CefSharp.WinForms;
using System.Windows.Forms;

namespace IntegradorPGDAS18.View
{
    /// <summary>Teste de conexão: abre no navegador embutido o endereço do PGDAS-D que o Form_WebBrowser carrega.</summary>
    public class Form_TestBed : Form
    {
        private WebView _webView;
        private System.ComponentModel.IContainer components = null;

        public Form_TestBed()
        {
            InitializeComponent();

            // The view is created only when CEF initializes; otherwise the window stays empty.
            if (CEF.Initialize(new Settings()))
            {
                _webView = new WebView("https://www8.receita.fazenda.gov.br/SimplesNacional/Aplicacoes/ATSPO/pgdasd2018.app/declaracao?clear=1", new BrowserSettings());
                _webView.Dock = DockStyle.Fill;
                Controls.Add(_webView);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(897, 557);
            this.Name = "Form_TestBed";
            this.Text = "Seltara - Teste de conexão";
            this.ResumeLayout(false);
        }
    }
}
