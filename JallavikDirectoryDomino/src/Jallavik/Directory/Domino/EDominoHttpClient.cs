using System;
using System.Net.Http;

namespace Jallavik.Directory.Domino
{
    /// <summary>
    /// The proxy is fixed when the handler is built, so proxy changes reach only clients created
    /// later.
    /// </summary>
    class EDominoClientHandler : HttpClientHandler
    {
        public EDominoClientHandler()
        {
            if (EDominoSettings.ProxyUse)
            {
                var pCredentials = new System.Net.NetworkCredential(EDominoSettings.ProxyUsr, EDominoSettings.ProxyPwd);
                // ProxyByP must not be null; an empty string means no bypass entries.
                var sByPassArray = EDominoSettings.ProxyByP.Length > 0 ? EDominoSettings.ProxyByP.Split(';') : new string[0];
                var pProxy = new System.Net.WebProxy()
                {
                    Address = new Uri(EDominoSettings.ProxySvr),
                    BypassProxyOnLocal = false,
                    UseDefaultCredentials = false,

                    // *** These creds are given to the proxy server, not the web server ***
                    Credentials = pCredentials,

                    // specify your proxy bypass address list entries like
                    // "<local>", "*.example", "203.0.113.*"
                    // Will all be unchallenged
                    BypassList = sByPassArray
                };
                // *** Need to explicitly override the system proxy
                Proxy = pProxy;
                UseProxy = true;
            }
        }
    }
    internal class EDominoHttpClient : HttpClient
    {
        public EDominoHttpClient() : base ( new EDominoClientHandler() )
        {
            // Every request on this client times out after HTTP_TIMEOUT_SECONDS, 10 seconds.
            Timeout = TimeSpan.FromSeconds(EDominoSettings.HTTP_TIMEOUT_SECONDS);
        }
    }
}
