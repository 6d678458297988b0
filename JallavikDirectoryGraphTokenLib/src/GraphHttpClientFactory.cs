/*
 * Supplies MSAL with HttpClient objects that go through the proxy configured in AppSet, or plain
 * clients when no proxy is enabled. The proxy is built once in the constructor from whatever
 * AppSet holds at that moment, so later AppSet changes only reach factories created afterwards.
 * GetHttpClient wraps that proxy in a new handler on every call.
 */
using System;
using System.Net;
using System.Net.Http;
using Microsoft.Identity.Client;

namespace Jallavik.Directory.GraphTokenLib
{
    /// <summary>
    /// Required to allow msal logging to use a custom proxy server
    /// </summary>
    internal class GraphHttpClientFactory : IMsalHttpClientFactory
    {
        private readonly WebProxy? _proxy = null;
        public GraphHttpClientFactory()
        {
            if( AppSet.Instance.ProxyUse)
            {
                // ProxyByP is a semicolon-separated bypass list: "a.local;b.local" becomes two
                // entries, and an empty string gives none.
                string[] bypassList = AppSet.Instance.ProxyByP!.Length > 0 ? AppSet.Instance.ProxyByP!.Split(';') : new string[0];
                _proxy = new WebProxy()
                {
                    Address = new Uri(AppSet.Instance.ProxySvr!),
                    BypassProxyOnLocal = false,
                    UseDefaultCredentials = false,
                    BypassList = bypassList,
                    Credentials = new NetworkCredential(AppSet.Instance.ProxyUsr, AppSet.Instance.ProxyPwd)
                };
            }
        }
        public HttpClient GetHttpClient()
        {
            if (_proxy != null)
            {
                HttpClientHandler handler = new HttpClientHandler()
                {
                    Proxy = _proxy,
                    UseProxy = true,
                };

                return new HttpClient(handler);
            }
            else
            {
                return new HttpClient();
            }
        }
    }
}
