using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Jallavik.Directory.DynamicsBC
{
    /// <summary>
    /// Uses the configured proxy when set; the proxy is fixed when the handler is built.
    /// </summary>
    class DynamicsBCClientHandler : HttpClientHandler
    {
        public DynamicsBCClientHandler()
        {
            var cfg = DynamicsBCConfig.Instance;
            if (cfg.ProxyUse)
            {
                var sByPassArray = cfg.ProxyByP.Length > 0 ? cfg.ProxyByP.Split(';') : new string[0];
                Proxy = new WebProxy()
                {
                    Address = new Uri(cfg.ProxySvr),
                    BypassProxyOnLocal = false,
                    UseDefaultCredentials = false,
                    Credentials = new NetworkCredential(cfg.ProxyUsr, cfg.ProxyPwd),
                    BypassList = sByPassArray
                };
                UseProxy = true;
            }
        }
    }

    /// <summary>
    /// Client for every Business Central call: it sends the current access token as bearer.
    /// </summary>
    internal class DynamicsBCHttpClient : HttpClient
    {
        public DynamicsBCHttpClient() : base(new DynamicsBCClientHandler())
        {
            DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", DynamicsBCConfig.Instance.AccessToken);
        }
    }
}
