namespace Jallavik.Directory.MsGraphConfigLib
{
    using Jallavik.Directory.GraphConfigLib;
    using Newtonsoft.Json.Linq;
    using System.Net.Http;

    /// <summary>
    /// result class for subfolder retrievals
    /// </summary>
    internal class SubfoldersResultHandler : JArray
    {
        /// <summary>
        /// base url to identify subfolders,
        /// currently not used
        /// </summary>
        private string _baseurl;

        /// <summary>
        /// construct new instance
        /// </summary>
        /// <param name="baseurl">mailbox address base</param>
        public SubfoldersResultHandler(string baseurl)
        {
            // Stored only. Nothing in this class reads it.
            _baseurl = baseurl;
        }

        /// <summary>
        /// resolve subfolders of api call response and
        /// add it to the result object
        /// </summary>
        /// <param name="jResult">response from api call</param>
        public void GetSubfoldersCallback(JObject jResult)
        {
            // result root context
            var context = jResult["@odata.context"];

            // add folders, recursively
            GetSubfolders(context.ToString(), AppSet.Instance.AppToken, jResult);

            // process next page
            JToken next = jResult["@odata.nextLink"];
            // A new client is made for each page, so the proxy settings are read again every time.
            using HttpClient httpClient = new HttpClient(new GraphHttpProxyHandler());
            ProtectedApiCallHelper proxy = new ProtectedApiCallHelper(httpClient);
            // Pages are followed recursively and synchronously. The first request's task completes
            // only after the last page has been added.
            if (null != next)
                proxy.CallWebApiAndProcessResultASync(next.ToString(), AppSet.Instance.AppToken, GetSubfoldersCallback).Wait();
        }

        /// <summary>
        /// resolve subfolders
        /// </summary>
        /// <param name="context">result root context</param>
        /// <param name="token">access token of entra application</param>
        /// <param name="jResult">result root context</param>
        private void GetSubfolders(string context, string token, JObject jResult)
        {
            // have a look at results 
            var contacts = jResult["value"];
            // Each folder on this page is appended as it arrived, so the result follows page
            // order.
            foreach (JToken jitem in contacts)
            {
                // JArray.Add clones jitem, because it still belongs to the response's "value"
                // array.
                Add(jitem);
            }
        }
    }    
}
