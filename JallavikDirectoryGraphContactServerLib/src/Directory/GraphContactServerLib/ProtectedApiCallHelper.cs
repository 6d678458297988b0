/*
 * Sends one authorized request and passes the parsed JSON reply to a ProcessResultCallback. Both
 * entry points first put the JSON Accept header and the bearer token on the client's default
 * headers. GetSingleRequestAsync then GETs the URL given at construction, while
 * PostBatchRequestAsync POSTs a JSON body to the $batch endpoint. Successful JSON replies go to
 * ProcessResultJson or ProcessResultMedia before the status code is returned; failures other than
 * 404 are logged with their body.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;


namespace Jallavik.Directory.GraphContactServerLib
{
    public class ProtectedApiCallHelper
    {
        public ProtectedApiCallHelper(HttpClient httpClient, string sUrl)
        {
            HttpClient = httpClient;
            WebUrl = sUrl;
        }

        protected HttpClient HttpClient { get; private set; }
        protected string WebUrl { get; private set; }

        /// <summary>
        /// Writes to DefaultRequestHeaders, so the headers apply to every request on this client.
        /// Accept is added only if it is not already present, so repeated calls do not stack
        /// duplicates, while Authorization is replaced each time. A null or empty token returns
        /// false, and nothing is sent.
        /// </summary>
        bool AddHeaders(string accessToken)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                return false;
            }
            var headers = HttpClient.DefaultRequestHeaders;
            if ((headers.Accept == null) || (headers.Accept.Any(m => m.MediaType == "application/json") == false))
                HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            headers.Authorization = new AuthenticationHeaderValue("bearer", accessToken);
            return true;
        }

        internal async Task<HttpStatusCode> PostBatchRequestAsync(string accessToken, ProcessResultCallback processResult, string sJsonData)
        {
            if (!AddHeaders(accessToken))
            {
                GraphContactServer.NLogger.Error("Accesstoken is missing.");
                // Callers compare the status with OK, so Unused makes them treat the call as
                // failed.
                return HttpStatusCode.Unused;
            }
            // Overwrites the URL given at construction, so batch requests always go to
            // {AppUri}/{AppVersion}/$batch.
            WebUrl = AppSetSrv.Instance.AppUri + "/" + AppSetSrv.Instance.AppVersion + "/$batch";
            HttpContent httpCont = new StringContent(sJsonData, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await HttpClient.PostAsync(WebUrl, httpCont);

            if (response.IsSuccessStatusCode)
            {
                // MediaType excludes parameters such as charset, so "application/json;
                // charset=utf-8" still matches.
                if (response.Content.Headers.ContentType.MediaType == "application/json")
                {
                    var jResult = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync()) as JObject;
                    processResult.ProcessResultMedia(WebUrl, jResult, null);
                }
                else
                    GraphContactServer.NLogger.Error("Unhandled mediatype: " + response.Content.Headers.ContentType.MediaType);
            }
            else if (response.StatusCode != HttpStatusCode.NotFound)
            {
                GraphContactServer.NLogger.Error(string.Format("Failed to call the Web Api: {0}", response.StatusCode));
                if (response.Content != null)
                {
                    GraphContactServer.NLogger.Error("Content: " + await response.Content.ReadAsStringAsync());
                }
            }
            // The status is returned on every path, failures included, and callers decide from it.
            return response.StatusCode;
        }

        /// <summary>
        /// sExtra is passed unchanged to ProcessResultJson.
        /// </summary>
        internal async Task<HttpStatusCode> GetSingleRequestAsync(string accessToken, ProcessResultCallback processResult, string sExtra = null)
        {
            if (!AddHeaders(accessToken))
                return HttpStatusCode.Unused;

            HttpResponseMessage response = await HttpClient.GetAsync(WebUrl);

            if (response.IsSuccessStatusCode)
            {
                if (response.Content.Headers.ContentType.MediaType == "application/json")
                {
                    var jResult = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync()) as JObject;
                    processResult.ProcessResultJson(WebUrl, jResult, sExtra);
                }
                else
                    GraphContactServer.NLogger.Error("Unhandled mediatype: " + response.Content.Headers.ContentType.MediaType);
            }
            else if (response.StatusCode != HttpStatusCode.NotFound)
            {
                GraphContactServer.NLogger.Error(string.Format("Failed to call the Web Api: {0}", response.StatusCode));

                if (response.Content != null)
                {
                    string responseContent = await response.Content.ReadAsStringAsync();
                    GraphContactServer.NLogger.Error("Content: " + responseContent);
                }
            }

            return response.StatusCode;
        }
    }
}
