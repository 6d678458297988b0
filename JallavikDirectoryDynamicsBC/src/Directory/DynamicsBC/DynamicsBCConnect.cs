/*
 * Static connector that sends the service's HTTP requests using the DynamicsBCConfig singleton.
 * RefreshToken keeps the token cached in that config. Each request helper refreshes the token,
 * builds its URL from config parts, issues a blocking GET through DynamicsBCHttpClient, and
 * returns the body or an empty value. The OData metadata document is fetched once and kept in a
 * static field. GetEntities and GetEntityProperties turn it into JSON arrays of names and types.
 */
using Jallavik.Directory.GraphTokenLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;

namespace Jallavik.Directory.DynamicsBC
{
    internal class DynamicsBCConnect
    {
        public static DynamicsBCConnect Instance { get { return _instance; } }
        static readonly DynamicsBCConnect _instance = new DynamicsBCConnect();

        private DynamicsBCConnect()
        {
            // ServicePointManager.SecurityProtocol is a process-wide setting. It is applied when
            // the singleton is created, which GetAccessToken's call through Instance forces.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls13 | System.Net.SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Every method reads the same settings object that COM callers and Login modify.
        /// </summary>
        private static DynamicsBCConfig cfg { get { return DynamicsBCConfig.Instance; } }

        /// <summary>
        /// Check if access token is available and refresh if necessary
        /// </summary>
        /// <returns>true:ok/false:error</returns>
        internal static bool RefreshToken()
        {
            // Refresh AccessToken if empty or expired
            if (cfg.AccessToken.Length == 0 || cfg.ValidUntil < DateTimeOffset.Now)
            {
                // A token is fetched only when the cache is empty or ValidUntil has passed. No
                // margin is subtracted, so a token close to expiry is still reused. On failure the
                // cached values stay as they were and false is returned; the request helpers below
                // ignore this result.
                if (Instance.GetAccessToken(out string token, out DateTimeOffset validUntil))
                {
                    cfg.AccessToken = token;
                    cfg.ValidUntil = validUntil;
                }
                else return false;
            }
            return true;
        }


        #region API Functions

        /// <summary>
        /// Get Microsoft DynamicsBC access token
        /// </summary>
        /// <param name="token">Reference to access token variable</param>
        /// <param name="validUntil">Reference to valid to datetime offset variable</param>
        internal bool GetAccessToken(out string token, out DateTimeOffset validUntil)
        {
            // JSON settings for GraphToken: the Microsoft login authority, the API base URL as
            // resource, and the app credentials from config.
            var configObj = new JObject
            {
                ["Instance"] = "https://login.microsoftonline.com",
                ["ApiUrl"] = cfg.BaseUrl,
                ["ClientId"] = cfg.ClientId,
                ["ClientSecret"] = cfg.ClientSecret,
                ["Tenant"] = cfg.TenantId,
                ["CertificateName"] = cfg.CertificateName
            };

            GraphToken graphToken = new GraphToken();
            graphToken.SetProxy(cfg.ProxyUse, cfg.ProxySvr, cfg.ProxyByP, cfg.ProxyUsr, cfg.ProxyPwd);
            // Succeeds when GetToken reports success or when it leaves a non-empty token even
            // while reporting failure. The returned expiry is read as Unix seconds and converted
            // to local time.
            if (graphToken.GetToken(configObj.ToString(), out token, out long unixTime) || !string.IsNullOrEmpty(token))
            {
                validUntil = DateTimeOffset.FromUnixTimeSeconds(unixTime).ToLocalTime();
                DynamicsBCLogger.Debug($"Access token valid until: {validUntil}.");
                return true;
            }
            else
            {
                // On failure ValidUntil is set to now, and RefreshToken does not store these
                // values.
                token = string.Empty;
                validUntil = DateTimeOffset.Now;
                DynamicsBCLogger.Error("Failed to get access token.");
                return false;
            }
        }


        /// <summary>
        /// Read available tenant environments
        /// </summary>
        /// <param name="jsEnvironments">Available environments</param>
        /// <returns>true:ok/false:error</returns>
        internal static bool GetEnvironments(out String jsEnvironments)
        {
            // Uses a fixed admin path, so Platform, Version and TenantId do not apply here. Only a
            // non-empty "value" array counts as success.
            String EnvironmentsUri = cfg.BaseUrl + "/admin/v2.10/applications/businesscentral/environments";
            jsEnvironments = RequestEnvironments(EnvironmentsUri);
            return jsEnvironments?.Length > 0;
        }


        /// <summary>
        /// Read available environment companies
        /// </summary>
        /// <param name="jsCompanies">Available companies</param>
        /// <returns>true:ok/false:error</returns>
        internal static bool GetCompanies(out String jsCompanies)
        {
            // Produces BaseUrl/Platform/TenantId/Environment/Version/companies, so Environment
            // must be set before companies can be listed.
            String sCompaniesUri = cfg.BaseUrl + "/" + cfg.Platform + "/" + cfg.TenantId + "/" + cfg.Environment + "/" + cfg.Version + "/companies";
            jsCompanies = RequestCompanies(sCompaniesUri);
            return jsCompanies?.Length > 0;
        }


        /// <summary>
        /// Read environment MetaData entities
        /// </summary>
        /// <param name="bAll">All or default entities</param>
        /// <param name="jsEntities">Found entities</param>
        /// <returns>true:ok/false:error</returns>
        internal static bool GetEntities(bool bAll, out String jsEntities)
        {
            // Loads or reuses the cached metadata. bAll returns every EntitySet; otherwise only
            // the four listed default names are kept.
            GetBaseMetaData("$metadata");
            IEnumerable<XElement> entities = null;
            if (bAll)
                entities = _xmlMetaData.Descendants(_edm + "EntitySet");
            else
            {
                var lstDefaults = new List<String> { "contacts", "customers", "vendors", "salesOrders" };
                entities = _xmlMetaData.Descendants(_edm + "EntitySet").Where(e => lstDefaults.Contains(e.Attribute("Name")?.Value));
            }
            // Each EntitySet becomes {Name, EntityType}. With no matches the result is "[]" and
            // still true.
            var oEntities = new JObject(new JProperty("EntitySets", new JArray(entities.Select(e => new JObject { ["Name"] = e.Attribute("Name")?.Value, ["EntityType"] = e.Attribute("EntityType")?.Value, }))));
            // Returns just the array, not the wrapping object.
            jsEntities = oEntities["EntitySets"].ToString();
            return true;
        }


        /// <summary>
        /// Read environment properties
        /// </summary>
        /// <param name="entitySet">Provided entity</param>
        /// <param name="jsProperties">Found properties</param>
        /// <returns>true:ok/false:error</returns>
        internal static bool GetEntityProperties(String entitySet, out String jsProperties)
        {
            jsProperties = String.Empty;
            if (string.IsNullOrEmpty(entitySet))
            {
                DynamicsBCLogger.Error("EntitySet name is empty.");
                return false;
            }

            GetBaseMetaData("$metadata");

            // Finds the EntitySet by exact name and takes its qualified EntityType.
            string entityType = _xmlMetaData.Descendants(_edm + "EntitySet").FirstOrDefault(e => e.Attribute("Name")?.Value == entitySet)?.Attribute("EntityType")?.Value;
            if (entityType != null)
            {
                // Drops the namespace qualifier, e.g. "a.b.contact" becomes "contact", which is
                // then matched against the Name of EntityType elements.
                string sEntityType = entityType.Split('.').Last();
                var etEntityType = _xmlMetaData.Descendants(_edm + "EntityType").FirstOrDefault(e => e.Attribute("Name")?.Value == sEntityType);
                if (etEntityType != null)
                {
                    // Lists the plain Property elements plus only the NavigationProperty named
                    // "picture", the one navigation field GetFieldMapping knows how to expand.
                    var oProperties = new JObject(new JProperty("Properties", new JArray(
                               etEntityType.Elements(_edm + "Property").Select(e => new JObject { ["Name"] = e.Attribute("Name")?.Value, ["Type"] = e.Attribute("Type")?.Value })
                               .Concat(etEntityType.Elements(_edm + "NavigationProperty").Where(e => (String)e.Attribute("Name") == "picture").Select(e => new JObject { ["Name"] = e.Attribute("Name")?.Value, ["Type"] = e.Attribute("Type")?.Value }))
                            )));
                    jsProperties = oProperties["Properties"].ToString();
                    return true;
                }
                else DynamicsBCLogger.Error($"EntityType '{sEntityType}' not found.");
            }
            else DynamicsBCLogger.Error($"EntitySet '{entitySet}' not found.");

            return false;
        }


        /// <summary>
        /// Get contacts from environment
        /// </summary>
        /// <param name="top">Page size</param>
        /// <param name="skip">Page skip value</param>
        /// <returns>Status or found contacts</returns>
        internal static String GetContacts(int top, int skip)
        {
            // Example with top 200, skip 400, mapping "displayName, email" and filter "type eq
            // 'Person'":
            // .../companies({CompanyId})/{Entity}?$top=200&$skip=400&$select=displayName,
            // email&$filter=type eq 'Person'.
            string sSelect = cfg.FieldMapping.Length > 0 ? $"$select={cfg.FieldMapping}" : string.Empty;
            string sFilter = (string.IsNullOrEmpty(cfg.Filter)) ? string.Empty : "&$filter=" + cfg.Filter;

            String sContactsUri = $"{cfg.BaseUrl}/{cfg.Platform}/{cfg.TenantId}/{cfg.Environment}/{cfg.Version}/companies({cfg.CompanyId})/{cfg.Entity}?$top={top}&$skip={skip}&{sSelect}{sFilter}";

            // The body is returned as-is; a non-success status yields an empty string.
            return RequestService(sContactsUri);
        }


        /// <summary>
        /// Get number of contacts in environment
        /// </summary>
        /// <returns>Number of stored contacts</returns>
        internal static int GetEntityCount()
        {
            // $count answers with a bare number. An empty or non-numeric reply, including any
            // failed request, gives 0, the same as an empty entity.
            String sCountUri = cfg.BaseUrl + "/" + cfg.Platform + "/" + cfg.TenantId + "/" + cfg.Environment + "/" + cfg.Version + "/companies(" + cfg.CompanyId + ")/" + cfg.Entity + "/$count";
            String sCountValue = RequestService(sCountUri);
            return int.TryParse(sCountValue, out int count) ? count : 0;
        }


        /// <summary>
        /// Get contact picture
        /// </summary>
        /// <param name="pictureUrl">Provided picture url</param>
        /// <returns>Base64 encoded Image / data-url</returns>
        internal static String GetContactPicture(String pictureUrl)
        {
            // A failed download gives an empty array, which becomes an empty string. Only base64
            // is returned, without a data-URL prefix.
            Byte[] pictureContent = RequestContactPicture(pictureUrl);
            return Convert.ToBase64String(pictureContent);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Cached for the life of the process and never reset in this class. After the first
        /// successful load, a later change of Environment still uses the first document.
        /// </summary>
        static XDocument _xmlMetaData = null;

        static readonly XNamespace _edmx = "http://docs.oasis-open.org/odata/ns/edmx";
        /// <summary>
        /// Qualifies the EntitySet, EntityType and property element names inside the metadata
        /// document.
        /// </summary>
        static readonly XNamespace _edm = "http://docs.oasis-open.org/odata/ns/edm";

        /// <summary>
        /// A cached document returns at once. If the response is not XML, XDocument.Parse throws
        /// and the cache stays null, so the next call tries again. The .Result calls block until
        /// the response arrives.
        /// </summary>
        private static void GetBaseMetaData(String item)
        {
            if (_xmlMetaData != null)
                return;

            RefreshToken();
            String BaseUrl = cfg.BaseUrl + "/" + cfg.Platform + "/" + cfg.TenantId + "/" + cfg.Environment + "/" + cfg.Version + "/" + item;
            using (DynamicsBCHttpClient httpClient = new DynamicsBCHttpClient())
            {
                var response = httpClient.GetAsync(BaseUrl).Result.Content.ReadAsStringAsync();
                response.Wait();
                _xmlMetaData = XDocument.Parse(response.Result);
            }
        }


        /// <summary>
        /// The reply is a JSON object whose "value" property holds the environment array. An object
        /// without "value" is logged as an error, and JSON that is not an object is logged as
        /// invalid. Text that is not JSON makes JsonConvert throw to the caller's catch.
        /// </summary>
        private static String RequestEnvironments(string urlEnvironments)
        {
            RefreshToken();
            using (DynamicsBCHttpClient httpClient = new DynamicsBCHttpClient())
            {
                var response = httpClient.GetAsync(urlEnvironments).Result.Content.ReadAsStringAsync();
                response.Wait();
                if (!string.IsNullOrEmpty(response.Result))
                {
                    if (JsonConvert.DeserializeObject(response.Result) is JObject environmentValue)
                    {
                        if (environmentValue["value"] != null) // ! error object
                            return environmentValue["value"].ToString();
                        else DynamicsBCLogger.Error($"Environments response error: ", environmentValue);
                    }
                    else DynamicsBCLogger.Error("Environments response with invalid content: '" + response.Result + "'");
                }
                else DynamicsBCLogger.Error("Environments response with empty content returned.");
            }
            return string.Empty;
        }


        /// <summary>
        /// Same parsing as RequestEnvironments, applied to the companies reply.
        /// </summary>
        private static String RequestCompanies(string urlCompanies)
        {
            RefreshToken();
            using (DynamicsBCHttpClient httpClient = new DynamicsBCHttpClient())
            {
                var response = httpClient.GetAsync(urlCompanies).Result.Content.ReadAsStringAsync();
                response.Wait();
                if (!String.IsNullOrEmpty(response.Result))
                {
                    if (JsonConvert.DeserializeObject(response.Result) is JObject environmentValue)
                    {
                        if (environmentValue["value"] != null) // ! error object
                            return environmentValue["value"].ToString();
                        else
                            DynamicsBCLogger.Error($"Companies response error: ", environmentValue);
                    }
                    else DynamicsBCLogger.Error("Companies response invalid content: '" + response.Result + "'");
                }
                else DynamicsBCLogger.Error("Companies response with empty content returned.");
            }
            return string.Empty;
        }


		/// <summary>
		/// Send a GET request to a Microsoft DynamicsBC service url.
		/// </summary>
		/// <param name="serviceUrl">Service url</param>
		/// <returns>Service response</returns>
		private static String RequestService(string serviceUrl)
        {
            // The body is read before the status is checked, but it is returned only for success
            // codes.
            RefreshToken();
            using DynamicsBCHttpClient httpClient = new DynamicsBCHttpClient();
            using var response = httpClient.GetAsync(serviceUrl).Result;
            var result = response.Content.ReadAsStringAsync();
            result.Wait();
            if (response.IsSuccessStatusCode)
            {
                DynamicsBCLogger.Debug("Service URL: " + serviceUrl);
                return result.Result.ToString();
            }
            else DynamicsBCLogger.Error($"Error: {response}");
            return string.Empty;
        }


        /// <summary>
        /// Get the picture content of a Microsoft DynamicsBC contact.
        /// </summary>
        /// <param name="serviceUrl">Picture url</param>
        /// <returns>Picture bytes</returns>
        private static Byte[] RequestContactPicture(String serviceUrl)
        {
            // Same flow as RequestService, but the body is read as raw bytes for the image.
            RefreshToken();
            using DynamicsBCHttpClient httpClient = new DynamicsBCHttpClient();
            using var response = httpClient.GetAsync(serviceUrl).Result;
            var result = response.Content.ReadAsByteArrayAsync();
            result.Wait();
            if (response.IsSuccessStatusCode)
                return result.Result;
            else DynamicsBCLogger.Error($"Error: {response}");
            return Array.Empty<byte>();
        }

        #endregion Private Methods
    }

}
