/*
 * Builds an HttpClient whose handler takes its proxy server, bypass list and credentials from the
 * shared settings, with a timeout from the same settings. When the proxy setting is off, the
 * handler keeps its defaults.
 */
using System;
using System.Net.Http;

namespace EsForceReplicator
{
    class EsForceClientHandler : HttpClientHandler
    {
        public EsForceClientHandler()
        {
            if (EsForceSettings.ProxyUse)
            {
                // An empty bypass setting gives an empty list; otherwise the entries are split on
                // semicolons, so "a;b" gives two bypass patterns.
                var bypass = (EsForceSettings.ProxyByP.Length > 0) ? EsForceSettings.ProxyByP.Split(';') : new string[] {};
                var proxyObj = new System.Net.WebProxy
                {
                    Address = new Uri(EsForceSettings.ProxySvr),
                    BypassProxyOnLocal = false,
                    UseDefaultCredentials = false, 
                    BypassList = bypass,
                    Credentials = new System.Net.NetworkCredential(EsForceSettings.ProxyUsr, EsForceSettings.ProxyPwd)
                };  
                Proxy = proxyObj;
                UseProxy = true;

            }
        }
    }

    class EsForceHttpClient : HttpClient
    {

        public EsForceHttpClient() : base(new EsForceClientHandler())
        {
            // The timeout applies to each request sent through this client, including the token
            // request made at login.
            this.Timeout = TimeSpan.FromSeconds(EsForceSettings.HTTP_TIMEOUT_SECONDS);
        }
    }
}
