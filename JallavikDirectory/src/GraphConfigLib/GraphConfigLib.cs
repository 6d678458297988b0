namespace Jallavik.Directory.GraphConfigLib
{
    using Jallavik.Directory.MsGraphConfigLib;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;

    /// <summary>
    /// COM clients create this class by its ProgId. Every query method returns true on success and
    /// puts its result text in an out string. On failure the out string is empty and the message is
    /// left in LastError.
    /// </summary>
    [ComVisible(true)]
    [Guid("53A2D0F4-DDE4-41C0-B505-D138928D175F")]
    [ProgId(@"Jallavik.Directory.GraphConfig")]
    public class GraphConfig : IGraphConfig
    {
        /// <summary>
        /// logging support
        /// </summary>
        internal static NLog.Logger m_Log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// cache last error message for client 
        /// </summary>
        internal static string LastError = string.Empty;

        #region public methods

        /// <summary>
        /// retrieves last error messagespecified by parameter
        /// </summary>
        /// <param name="sError">last error message</param>
        public void GetLastError(out string sError)
        {
            // LastError is static, so all instances and threads share it. A successful call never
            // clears it, so it can still hold an older message after a later call succeeds.
            sError = LastError;
        }

        /// <summary>
        /// SecurityProtocol applies to the whole process. Creating any instance changes the
        /// protocols for every later request in the host, not only for this object's requests.
        /// </summary>
        public GraphConfig()
        {
            // Graph support needs TLS12 !
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
        }

        /// <summary>
        /// get entity schema for entity specified by given parameter
        /// </summary>
        /// <param name="apiurl">api url used to retrieve underlying schema</param>        
        /// <param name="apiversion">the api's version, e.g 'v1.0' or 'beta'</param>
        /// <param name="sEntity">name of entity to retrieve schema of</param>
        /// <param name="xmlSchema">returned xml schema as string</param>
        /// <returns>true on success, otherwise false</returns>
        public bool GetSchema(string apiurl, string apiversion, string sEntity, out string xmlSchema)
        {
            try
            {
                string sUrl = apiurl.TrimEnd(new char[] { '/' }) + "/" + apiversion + "/$metadata";
                xmlSchema = string.Empty;
                // A null apiurl throws here and is caught below, so the caller sees only false and
                // LastError.
                return GetSchemaResolved(sUrl, sEntity, out xmlSchema);
            }
            catch (Exception ex)
            {
                m_Log.Error(ex);
                LastError = ex.Message;
            }

            xmlSchema = string.Empty;
            return false;
        }

        /// <summary>
        /// get metadata schema of CSDL document
        /// </summary>
        /// <param name="url">complete service root url, where the CSDL document is available at</param>
        /// <param name="sEntity">entity to retrieve</param>
        /// <param name="xmlSchema">returned xml schema as string</param>
        /// <returns>true on success, otherwise false</returns>
        private bool GetSchemaResolved(string url, string sEntity, out string xmlSchema)
        {
            try
            {
                // The metadata document is requested without an Authorization header and without
                // the AppSet token.
                HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;

                // proxy
                if (AppSet.Instance.ProxyUse)
                {
                    // proxy configure
                    var lstByPass = AppSet.Instance.ProxyByP.Length > 0 ? AppSet.Instance.ProxyByP.Split(';') : new string[0];
                    // The proxy settings come from whatever SetProxy last stored. An empty bypass
                    // string gives an empty list, not one empty entry.
                    WebProxy webProxy = new WebProxy
                    {
                        Address = new Uri(AppSet.Instance.ProxySvr),
                        BypassProxyOnLocal = false,
                        UseDefaultCredentials = false,

                        // *** These creds are given to the proxy server, not the web server ***
                        BypassList = lstByPass,

                        Credentials = new NetworkCredential(AppSet.Instance.ProxyUsr, AppSet.Instance.ProxyPwd)
                    };
                    webRequest.Proxy = webProxy;
                }

                XmlTextReader xmlreader = new XmlTextReader((webRequest.GetResponse() as HttpWebResponse).GetResponseStream());
                // With DTDs ignored and no resolver, loading the document pulls in no external
                // entities or DTDs.
                xmlreader.DtdProcessing = DtdProcessing.Ignore;
                xmlreader.XmlResolver = null;
                XElement root = XElement.Load(xmlreader);
                // closing the reader closes the response, which frees the connection for later calls
                xmlreader.Close();

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlreader.NameTable);
                nsmgr.AddNamespace("graph", "http://docs.oasis-open.org/odata/ns/edm");
                // "graph" is bound to the CSDL namespace that all queries below use. "edmx" is
                // bound to whatever namespace the root element carries, so the envelope version is
                // not fixed.
                nsmgr.AddNamespace("edmx", root.Name.Namespace.ToString());
                
                // Only the first EntityType with this name is used. If none matches, entity is
                // null, the next step throws, and the call returns false.
                XElement entity = root.XPathSelectElement("//graph:EntityType[@Name='" + sEntity + "']", nsmgr);
                var handler = new SchemaHandler(nsmgr, root);
                // Base types are merged first because ResolveComplexType searches all descendant
                // properties. That way, types used by inherited properties are pulled in as well.
                handler.ResolveBaseType(ref entity);
                handler.ResolveComplexType(ref entity);
                // The result is the entity element with its base types and referenced complex and
                // enum types nested inside it. It is not a complete CSDL document.
                xmlSchema = entity.ToString();
                return true;
            }
            catch (Exception ex)
            {
                m_Log.Error(ex);
                LastError = ex.Message;
            }

            xmlSchema = string.Empty;
            return false;
        }

        /// <summary>
        /// retrieve array of organisation's mailboxes in json format
        /// </summary>
        /// <param name="apiurl">api url used to retrieve underlying schema</param>
        /// <param name="appstoken">access token of entra application</param>
        /// <param name="appversion">API version</param>        
        /// <param name="jsonMailboxList">returned json string</param>
        /// <returns>true on success, otherwise false</returns>
        public bool GetMailboxList(string apiurl, string appstoken, string appversion, out string jsonMailboxList)
        {
            try
            {
                // AppSet is one instance for the whole process. Each call overwrites the url,
                // token and version, so overlapping calls with different values share whichever
                // was set last.
                AppSet.Instance.Init(apiurl, appstoken, appversion);
                var mbxHandler = new MailboxResultHandler();
                // This blocks until the request finishes. The handler follows nextLink pages
                // inside its callback, so every page is already collected when this returns.
                var resultSt = GetMailboxListAsync(mbxHandler).GetAwaiter().GetResult();
                // Any status other than OK gives false. That includes Unused, which means the
                // token was empty and no request was sent; LastError is not updated in that case.
                if (resultSt == HttpStatusCode.OK)
                {
                    jsonMailboxList = mbxHandler.ToString();
                    return true;
                }
                Console.WriteLine(string.Format("{0} : {1}", resultSt, apiurl));
            }
            catch(Exception ex)
            {
                m_Log.Error(ex);
                LastError = ex.Message;
            }
            
            jsonMailboxList = string.Empty;
            return false;
        }

        /// <summary>
        /// retrieve a org's mailboxes
        /// </summary>
        /// <param name="mbxHandler">result handler on async query</param>
        /// <returns>result state</returns>
        private async static Task<HttpStatusCode> GetMailboxListAsync(MailboxResultHandler mbxHandler)
        {
            using HttpClient httpClient = new HttpClient(new GraphHttpProxyHandler());
            ProtectedApiCallHelper proxy = new ProtectedApiCallHelper(httpClient);
            // $select limits the user properties to the ones the mailbox handler copies into its
            // result.
            var webApiUrl = AppSet.Instance.AppUri + "/" + AppSet.Instance.AppVersion + "/users?$select=id,displayName,mail,userType,accountEnabled,userPrincipalName,assignedLicenses";
            return await proxy.CallWebApiAndProcessResultASync(webApiUrl, AppSet.Instance.AppToken, mbxHandler.GetMailboxListCallback);
        }

        /// <summary>
        /// retrieve array of organisation's mailbox permissions in json format
        /// </summary>
        /// <param name="apiurl">api url used to retrieve underlying schema</param>
        /// <param name="appstoken">access token of entra application</param>
        /// <param name="apiversion">API version</param>        
        /// <param name="jsonMailboxList">[in] json string with array mailbox data</param>
        /// <param name="jsonPermissions">[out] api result</param>
        /// <returns>true on success, otherwise false</returns>
        public bool GetMailboxPermissions(
            string apiurl,
            string appstoken,
            string apiversion,
            string jsonMailboxList,
            out string jsonPermissions)
        {
            try
            {
                AppSet.Instance.Init(apiurl, appstoken, apiversion);

                // The input must be a JSON array of objects, each with a "mail" property, in the
                // shape GetMailboxList returns. Any other JSON makes Parse throw.
                JArray jia = JArray.Parse(jsonMailboxList);
                if (null == jia)
                {
                    jsonPermissions = string.Empty;
                    return false;
                }

                using HttpClient httpClient = new HttpClient(new GraphHttpProxyHandler());
                ProtectedApiCallHelper proxy = new ProtectedApiCallHelper(httpClient);

                var mbxHandler = new MailboxResultHandler();

                List<Task<HttpStatusCode>> lstTasks = new List<Task<HttpStatusCode>>();
                foreach (JToken jit in jia)
                {
                    JObject jitem = (JObject)jit;
                    // The mail address, not the id, goes into the request path. An entry with no
                    // "mail" property throws and fails the whole call.
                    var mailbox = jitem["mail"].ToString();

                    #region [ Permissions are not patched in v1.0, implementation is beta API specific ]

                    var webApiUrl = AppSet.Instance.AppUri + "/" + AppSet.Instance.AppVersion + "/users/" + mailbox + "/oauth2PermissionGrants";
                    // All requests are started before any is awaited and share one client. Their
                    // callbacks can overlap, which is why the handler locks its result array.
                    lstTasks.Add(proxy.CallWebApiAndProcessResultASync(webApiUrl, AppSet.Instance.AppToken, mbxHandler.GetMailboxPermissionsCallback));

                    #endregion
                }

                Task[] tasks = lstTasks.ToArray();
                // A faulted request surfaces here as an exception and is caught below. Error
                // statuses are not checked: such a mailbox just adds no grants, and the call still
                // returns true.
                Task.WaitAll(tasks);
                // The grants appear in the order the responses complete, not in the order of the
                // mailbox list.
                jsonPermissions = mbxHandler.GetPermissions();
                return true;
            }
            catch (Exception ex)
            {
                m_Log.Error(ex);
                LastError = ex.Message;
            }

            jsonPermissions = string.Empty;
            return false;
        }

        /// <summary>
        /// retrieve array of mailbox subfolders in json format
        /// </summary>
        /// <param name="apiurl">api url used to retrieve underlying schema</param>
        /// <param name="appstoken">access token of entra application</param>
        /// <param name="apiversion">API version</param>        
        /// <param name="upn">name of the mailbox</param>
        /// <param name="jsonSubfolderList">returned json string</param>
        /// <returns>true on success, otherwise false</returns>
        public bool GetSubfolders(string apiurl, string appstoken, string apiversion, string upn, out string jsonSubfolderList)
        {
            try
            {
                AppSet.Instance.Init(apiurl, appstoken, apiversion);

                // retrieve subfolders
                // http://graph.microsoft.io/en-us/docs/api-reference/v1.0/api/mailfolder_list_childfolders
                // 'contacts' from v1.0 are served by 'contactFolder' subfolders so default api url is patched in this special case
                var sbUrl = AppSet.Instance.AppUri + "/beta/users/" + upn + "/contactFolders";
                // This URL always uses the beta path. The apiversion argument is stored in AppSet
                // but does not affect this request.
                var fldHandler = new SubfoldersResultHandler(sbUrl);

                // The token is passed directly here. Further pages use AppSet.AppToken, which Init
                // has just set to the same value.
                var resultSt = GetSubfoldersAsync(sbUrl, appstoken, fldHandler).GetAwaiter().GetResult();
                if (resultSt == HttpStatusCode.OK)
                {
                    jsonSubfolderList = fldHandler.ToString();
                    return true;
                }
                Console.WriteLine(string.Format("{0} : {1}", resultSt, sbUrl));
            }
            catch (Exception ex)
            {
                m_Log.Error(ex);
                LastError = ex.Message;
            }

            jsonSubfolderList = string.Empty;
            return false;
        }

        /// <summary>
        /// retrieve subfolders of a mailbox's contactFolders
        /// </summary>
        /// <param name="urlMBox">mailbox address base</param>
        /// <param name="accesstoken">access token of entra application</param>
        /// <param name="fldHandler">result handler on async query</param>
        /// <returns>result state</returns>
        private async static Task<HttpStatusCode> GetSubfoldersAsync(
            string urlMBox,
            string accesstoken,
            SubfoldersResultHandler fldHandler)
        {
            // access token from aad application
            using HttpClient httpClient = new HttpClient(new GraphHttpProxyHandler());
            ProtectedApiCallHelper proxy = new ProtectedApiCallHelper(httpClient);

            // The handler adds this page's folders and fetches every further page before this task
            // completes.
            return await proxy.CallWebApiAndProcessResultASync(urlMBox, accesstoken, fldHandler.GetSubfoldersCallback);
        }
        
        /// <summary>
        /// set proxy configuration
        /// </summary>
        /// <param name="bUse">flag if to use at all</param>
        /// <param name="sSrv">proxy server url</param>
        /// <param name="sByP">proxy bypass list, each separted by ';'</param>
        /// <param name="sUsr">proxy user name, optional</param>
        /// <param name="sPwd">proxy user password, optional</param>
        public void SetProxy(bool bUse, string sSrv, string sByP, string sUsr, string sPwd)
        {
            // These values are only stored, and they stay for the life of the process. Proxies are
            // built from them each time a request or client is created, so a change takes effect
            // on the next call.
            AppSet.Instance.ProxyUse = bUse;
            AppSet.Instance.ProxySvr = sSrv;
            AppSet.Instance.ProxyByP = sByP;
            AppSet.Instance.ProxyUsr = sUsr;
            AppSet.Instance.ProxyPwd = sPwd;
        }

        #endregion
    }

    /// <summary>
    /// graph proxy http support
    /// </summary>
    internal class GraphHttpProxyHandler : HttpClientHandler
    {
        /// <summary>
        /// Constructs a new instance
        /// </summary>
        public GraphHttpProxyHandler()
        {
            // proxy
            if (AppSet.Instance.ProxyUse)
            {
                // proxy configure
                var lstByPass = AppSet.Instance.ProxyByP.Length > 0 ? AppSet.Instance.ProxyByP.Split(';') : new string[0];
                // If ProxySvr is not an absolute URI, this constructor throws and the calling
                // public method returns false.
                WebProxy webProxy = new WebProxy
                {
                    Address = new Uri(AppSet.Instance.ProxySvr),
                    BypassProxyOnLocal = false,
                    UseDefaultCredentials = false,

                    // *** These creds are given to the proxy server, not the web server ***
                    BypassList = lstByPass,

                    Credentials = new NetworkCredential(AppSet.Instance.ProxyUsr, AppSet.Instance.ProxyPwd)
                };
                Proxy = webProxy;
            }
        }
    }

    /// <summary>
    /// simplified approach to http request/response communication
    /// </summary>
    public class ProtectedApiCallHelper
    {
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="httpClient">The HTTP client.</param>
        public ProtectedApiCallHelper(HttpClient httpClient)
        {
            this.HttpClient = httpClient;
        }

        /// <summary>
        /// Gets the HTTP client.
        /// </summary>
        /// <value>
        /// The HTTP client.
        /// </value>
        protected HttpClient HttpClient { get; private set; }

        /// <summary>
        /// Calls the web API and process result ASYNC.
        /// </summary>
        /// <param name="webApiUrl">The web API URL.</param>
        /// <param name="accessToken">The access token.</param>
        /// <param name="processResult">The process result.</param>
        public async Task<HttpStatusCode> CallWebApiAndProcessResultASync(string webApiUrl, string accessToken, Action<JObject> processResult)
        {
            // Unused is returned when the token is null or empty. No request is sent and LastError
            // is left unchanged.
            HttpStatusCode ret = HttpStatusCode.Unused;
            if (!string.IsNullOrEmpty(accessToken))
            {
                var defaultRequestHeaders = HttpClient.DefaultRequestHeaders;
                // Default headers stay on the client across calls, so Accept and ConsistencyLevel
                // are added only once per client.
                if (defaultRequestHeaders.Accept == null ||
                    !defaultRequestHeaders.Accept.Any(m => m.MediaType == "application/json"))
                {
                    HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                }

                // v1.0 needs only
                if (!HttpClient.DefaultRequestHeaders.Contains("ConsistencyLevel"))
                {
                    HttpClient.DefaultRequestHeaders.Add("ConsistencyLevel", "eventual");
                }

                // The Authorization header is replaced on every call, so a reused client always
                // carries the token passed in.
                defaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", accessToken);

                HttpResponseMessage response = await HttpClient.GetAsync(webApiUrl);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // A body that is not a JSON object reaches the callback as null.
                    JObject result = JsonConvert.DeserializeObject(content) as JObject;                    
                    processResult(result);
                }
                else if (response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    var content = await response.Content.ReadAsStringAsync();
                    JObject result = JsonConvert.DeserializeObject(content) as JObject;
                    var error = result?["error"];
                    if (null != error)
                    {
                        // LastError becomes the Graph error code and message on two lines, set at
                        // once as parallel requests may fail together.
                        GraphConfig.LastError = error["code"] + Environment.NewLine + error["message"];
                        return response.StatusCode;
                    }                        
                }
                else
                {
                    // A non-JSON error body is copied into LastError verbatim.
                    GraphConfig.LastError = "Unhandled media type" + Environment.NewLine + await response.Content.ReadAsStringAsync();
                }
                // Successes, non-JSON errors and JSON error bodies without an "error" member all
                // end here. Only a success calls processResult.
                ret = response.StatusCode;
            }

            return ret;
        }
    } // public class ProtectedApiCallHelper
} // end of namespace Jallavik.Directory.GraphConfigLib
