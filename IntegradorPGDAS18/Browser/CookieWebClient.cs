/*
 * A WebClient that keeps one CookieContainer across calls: each outgoing HTTP request is given the
 * current container, and the cookies from each HTTP response are added back to it. A session set
 * by one call is therefore sent on the next. Setting the property makes later requests use the new
 * container.
 */
using System;
using System.Net;
using System.Text;

namespace IntegradorPGDAS18.Browser
{
    public class CookieWebClient : WebClient
    {
        /// <summary>
        /// Shared by every request this instance makes. It starts empty.
        /// </summary>
        private CookieContainer container;

        public CookieWebClient()
        {
            Encoding = Encoding.UTF8;
            container = new CookieContainer();
        }

        public CookieContainer CookieContainer
        {
            get
            {
                return container;
            }
            set
            {
                container = value;
            }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest wr = base.GetWebRequest(address);

            HttpWebRequest hwr = wr as HttpWebRequest;

            if (hwr != null)
            {
                hwr.CookieContainer = container;
            }

            return wr;
        }

        /// <summary>
        /// This is the asynchronous path. Cookies are collected here too, so async calls feed the
        /// same container.
        /// </summary>
        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            WebResponse wr = base.GetWebResponse(request, result);
            ReadCookies(wr);
            return wr;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            try
            {
                WebResponse wr = base.GetWebResponse(request);
                ReadCookies(wr);
                return wr;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Non-HTTP responses are skipped. Cookies go into whichever container is current when the
        /// response arrives.
        /// </summary>
        private void ReadCookies(WebResponse r)
        {
            HttpWebResponse hwr = r as HttpWebResponse;

            if (hwr != null)
            {
                CookieCollection cookies = hwr.Cookies;
                container.Add(cookies);
            }
        }
    }
}
