// Substituto (stubs/) do CefSharp / CefSharp.WinForms, o Chromium embutido que o IntegradorPGDAS18 usa e que
// não se tem aqui. Só os membros que o IntegradorPGDAS18 chama; não desenha página nem roda script: Load dispara
// LoadCompleted para o endereço e o controle mostra (no seu Text) o endereço, os cookies que o CEF
// tem para ele e os scripts que lhe mandaram executar.
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;

namespace CefSharp
{
    public class Settings { }

    public class BrowserSettings { }

    public class LoadCompletedEventArgs : EventArgs
    {
        public LoadCompletedEventArgs(string url) { Url = url; }
        public string Url { get; private set; }
    }

    public delegate void LoadCompletedEventHandler(object sender, LoadCompletedEventArgs url);

    public static class CEF
    {
        internal static readonly CookieContainer Cookies = new CookieContainer();

        public static bool Initialize(Settings settings) { return true; }

        public static bool SetCookie(string url, string domain, string name, string value, DateTime expires)
        {
            var cookie = new Cookie(name, value, "/", domain);
            if (expires != DateTime.MinValue) cookie.Expires = expires;
            Cookies.Add(new Uri(url), cookie);
            return true;
        }
    }
}

namespace CefSharp.WinForms
{
    public class WebView : Control, INotifyPropertyChanged
    {
        readonly string address;

        public WebView(string address, BrowserSettings settings)
        {
            this.address = address;
            BackColor = System.Drawing.Color.White;
        }

        public event LoadCompletedEventHandler LoadCompleted;
        public event PropertyChangedEventHandler PropertyChanged;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsBrowserInitialized"));
            if (address != "") Load(address);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.WordBreak);
        }

        void Escrever(string linha)
        {
            Text += linha + "\r\n";
            Invalidate();
        }

        public void Load(string url)
        {
            Escrever(url);
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri)) Escrever("  cookies: " + CEF.Cookies.GetCookieHeader(uri));
            if (LoadCompleted != null) LoadCompleted(this, new LoadCompletedEventArgs(url));
        }

        public void ExecuteScript(string script) { Escrever("  script: " + script); }

        public void RegisterJsObject(string name, object objectToBind) { Escrever("  objeto: " + name); }
    }
}
