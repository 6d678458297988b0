/*
 * Builds the HTTP client for Dynamics 365 Web API calls: DecompressionHandler applies the
 * configured proxy and gzip/deflate decompression, and Dynamics365HttpClient adds the OData
 * headers once at construction. GetAsyncWait fetches one page synchronously, returns its value
 * array and updates the caller's link to the nextLink for the following page.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jallavik.Directory.Dynamics365
{
    class DecompressionHandler : HttpClientHandler
    {
        public DecompressionHandler()
        {
            if (ReplicatorSettings.ProxyUse)
            {
                // The bypass setting is a semicolon-separated list; an empty setting yields no
                // bypass entries.
                String[] bypassList = ReplicatorSettings.ProxyByP.Length > 0 ? ReplicatorSettings.ProxyByP.Split(';') : new String[0];
                Proxy = new WebProxy
                {
                    Address = new Uri(ReplicatorSettings.ProxySvr),
                    BypassProxyOnLocal = false,
                    UseDefaultCredentials = false,
                    BypassList = bypassList,
                    Credentials = new NetworkCredential(ReplicatorSettings.ProxyUsr, ReplicatorSettings.ProxyPwd)
                };
                UseProxy = true;
            }
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        }
    }


    class Dynamics365HttpClient : HttpClient
    {
        public Dynamics365HttpClient(String PageSize) : base(new DecompressionHandler())
        {
            var headers = DefaultRequestHeaders;
            headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            headers.Add("OData-MaxVersion", "4.0");
            headers.Add("OData-Version", "4.0");
            // The server page size is requested through Prefer only for plain OData queries,
            // because FetchXml queries carry their own count attribute.
            if (!ReplicatorSettings.IsFetchXml)
            {
                headers.Add("Prefer", "odata.maxpagesize=" + PageSize);
            }
            if (ReplicatorSettings.UseAnnotations())
            {
                // When both apply, Prefer carries both values, since Add appends to the existing
                // header rather than replacing it.
                headers.Add("Prefer", "odata.include-annotations=*");
            }
        }

        public Boolean GetAsyncWait(String token, ref String sNextLink, out JArray jContacts)
        {
            // The token is set on every call, so the one most recently renewed by the caller is
            // used.
            DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", token);
            String sErrorMessage = String.Empty;
            var responseTask = GetAsync(sNextLink);
            // Blocking on Result makes the call synchronous; a network failure surfaces as an
            // AggregateException, which the service wrapper catches like any other exception.
            var contentTask = responseTask.Result.Content.ReadAsStringAsync();
            contentTask.Wait();
            // Any status other than 200, and any unexpected media type, ends in an exception
            // carrying the request URI and the response summary; nothing is retried.
            if (responseTask.Result.StatusCode == HttpStatusCode.OK)
            {
                // Only a body whose media type is exactly application/json is parsed; parameters
                // such as charset are not part of MediaType.
                if (responseTask.Result.Content.Headers.ContentType.MediaType == "application/json")
                {
                    jContacts = new JArray();
                    JObject jObject = JsonConvert.DeserializeObject(contentTask.Result) as JObject;
                    foreach (var jToken in jObject["value"].ToArray())
                    {
                        jContacts.Add(jToken);
                    }
                    // No nextLink means this was the last page, and the empty string tells the
                    // paging code to stop.
                    var jNextLink = jObject["@odata.nextLink"];
                    if (jNextLink != null)
                    {
                        sNextLink = jNextLink.ToString();
                    }
                    else
                    {
                        sNextLink = String.Empty;
                    }
                    return true;
                }
                sErrorMessage = "Unhandled mediatype: " + responseTask.Result.Content.Headers.ContentType.MediaType;
            }
            else
            {
                sErrorMessage = "Failed Request: " + Environment.NewLine + responseTask.Result.RequestMessage.RequestUri?.ToString() + Environment.NewLine + Environment.NewLine + responseTask.Result?.ToString();
            }
            throw new Exception(sErrorMessage);
        }

    }
}
