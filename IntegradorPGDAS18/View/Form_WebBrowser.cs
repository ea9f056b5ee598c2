/*
 * Opens a browser window that reuses an existing cookie session and steps through the PGDAS18
 * declaration pages by script. The constructor copies the object's cookies for the site into the
 * browser and exposes the object to page script as pgdas18. It then waits for the browser to
 * initialize before loading the start page. Each finished load is matched by address: known steps
 * fill a field or click a button, and the summary page ends the run. Any other page has its forms
 * and links reported back to the object.
 */
using CefSharp;
using CefSharp.WinForms;
using IntegradorPGDAS18.Controller;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IntegradorPGDAS18.View
{
    public class Form_WebBrowser : Form
    {
        /// <summary>
        /// Stays null if browser initialization fails. In that case no handlers are attached and
        /// the form stays empty.
        /// </summary>
        private WebView _webView;
        private PGDAS18 _pgdas18;
        /// <summary>
        /// Once true, the known steps are no longer clicked through.
        /// </summary>
        private bool _concluido;
        private System.ComponentModel.IContainer components = null;

        public Form_WebBrowser(PGDAS18 pgdas18)
        {
            InitializeComponent();
            _pgdas18 = pgdas18;

            Settings settings = new Settings();

            if (CEF.Initialize(settings))
            {
                Uri url = new Uri("https://www8.receita.fazenda.gov.br/");

                // Only cookies matching the site address are copied. This lets the browser send
                // the same session cookies as the object.
                foreach (System.Net.Cookie cookie in _pgdas18.CookieContainer.GetCookies(url))
                {
                    CEF.SetCookie(url.ToString(), cookie.Domain, cookie.Name, cookie.Value, cookie.Expires);
                }

                BrowserSettings browserSettings = new BrowserSettings();

                _webView = new WebView("", browserSettings);
                _webView.LoadCompleted += new LoadCompletedEventHandler(WebView_LoadCompleted);
                _webView.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(WebView_PropertyChanged);
                // The injected handlers in the default branch call this object by the same name.
                _webView.RegisterJsObject("pgdas18", pgdas18);
                _webView.Dock = DockStyle.Fill;
                Controls.Add(_webView);
            }
        }

        private void WebView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;
            switch (propertyName)
            {
                // Navigation waits until the view reports that its browser is initialized.
                case "IsBrowserInitialized":
                    _webView.Load("https://www8.receita.fazenda.gov.br/SimplesNacional/Aplicacoes/ATSPO/pgdasd2018.app/declaracao?clear=1");
                    break;
            }
        }

        private void WebView_LoadCompleted(object sender, LoadCompletedEventArgs url)
        {
            // This flag only ever turns on. An error flag of "S" seen at any load stops all later
            // automatic clicks.
            _concluido = _concluido || _pgdas18.Erro == "S";

            switch (url.Url)
            {
                case "https://www8.receita.fazenda.gov.br/SimplesNacional/Aplicacoes/ATSPO/pgdasd2018.app/declaracao?clear=1":
                    if (!_concluido)
                    {
                        // Writes the object's period into the field, then presses the second
                        // button in document order.
                        _webView.ExecuteScript("document.getElementById('pa').value = '" + _pgdas18.PeriodoApuracao + "'");
                        _webView.ExecuteScript("document.getElementsByTagName('button')[1].click()");
                    }
                    break;
                case "https://www8.receita.fazenda.gov.br/SimplesNacional/Aplicacoes/ATSPO/pgdasd2018.app/declaracao/rpa":
                    if (!_concluido)
                    {
                        _webView.ExecuteScript("document.getElementsByTagName('button')[1].click()");
                    }
                    break;
                case "https://www8.receita.fazenda.gov.br/SimplesNacional/Aplicacoes/ATSPO/pgdasd2018.app/declaracao/atividades":
                    if (!_concluido)
                    {
                        _webView.ExecuteScript("document.getElementsByTagName('button')[1].click()");
                    }
                    break;
                case "https://www8.receita.fazenda.gov.br/SimplesNacional/Aplicacoes/ATSPO/pgdasd2018.app/declaracao/receitas":
                    if (!_concluido)
                    {
                        // On this step the fifth button is pressed, not the second.
                        _webView.ExecuteScript("document.getElementsByTagName('button')[4].click()");
                    }
                    break;
                case "https://www8.receita.fazenda.gov.br/SimplesNacional/Aplicacoes/ATSPO/pgdasd2018.app/ValoresFixos":
                    if (!_concluido)
                    {
                        _webView.ExecuteScript("document.getElementsByTagName('button')[1].click()");
                    }
                    break;
                case "https://www8.receita.fazenda.gov.br/SimplesNacional/Aplicacoes/ATSPO/pgdasd2018.app/Declaracao/ResumoCalculo":
                    // After this page, loads of known steps do nothing, but unknown pages still
                    // get the handlers below.
                    _concluido = true;
                    break;
                default:
                    // Every form submit also sends the form's HTML to SubmitForm. Every link click
                    // also sends its href to Download. The page's own behaviour is not cancelled.
                    _webView.ExecuteScript("var forms = document.getElementsByTagName('form');" +
                        "for (var i = 0; i < forms.length; i++) { var form = forms[i];" +
                        "form.onsubmit = function (e) { pgdas18.SubmitForm(e.currentTarget.outerHTML);} };" +
                        "var anchors = document.getElementsByTagName('a');" +
                        "for (var i = 0; i < anchors.length; i++) { var anchor = anchors[i];" +
                        "anchor.onclick = function (e) { pgdas18.Download(e.currentTarget.href);} };");
                    break;
            }
        }

        /// <summary>
        /// Only designer components are disposed here. The view is a child control, so the base
        /// class disposes it with the form.
        /// </summary>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_WebBrowser));
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(897, 557);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form_WebBrowser";
            this.Text = "Seltara - Indústria de Software";
            this.ResumeLayout(false);
        }
    }
}
