/*
 * Talks to a Domino REST API over HTTP using a bearer token kept in static fields.
 * AuthenticateAsync posts the configured user and password to /auth and stores the token with an
 * expiry. Each data call first runs EnsureAuthenticatedAsync, which reuses the token until that
 * expiry and otherwise fetches a new one. The public synchronous wrappers block on the async
 * methods and return a success flag, with an out value that is never null. The metadata calls list
 * scopes, the views of the configured scope and the columns of the configured view.
 * ReadSourceBlockAsync pages through the view's entries in bulksize chunks and returns them as
 * string dictionaries, with timing and size estimates for a full read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Jallavik.Directory.Domino
{
    internal static class EDominoDrapi
    {
        #region Session
        /// <summary>
        /// Bearer token from the last successful /auth call, or null when there is no session. It
        /// is written only inside _authLock and sent as the Authorization header by every data
        /// request.
        /// </summary>
        private static string AUTH_Key = null;
        /// <summary>
        /// UTC instant after which IsAuthenticated reports false. MinValue marks a cleared session.
        /// </summary>
        private static DateTime AUTH_ExpirationTime = DateTime.MinValue;
        private static readonly object _authLock = new object();

        /// <summary>
        /// Both checks are needed. A token can still be present after its expiry, and then
        /// EnsureAuthenticatedAsync requests a new one.
        /// </summary>
        public static bool IsAuthenticated
        {
            get
            {
                return AUTH_Key != null && DateTime.UtcNow < AUTH_ExpirationTime;
            }
        }

        /// <summary>
        /// Runs once before the class is first used. It sets the process-wide
        /// ServicePointManager.SecurityProtocol value, not a setting for a single client.
        /// </summary>
        static EDominoDrapi()
        {
            System.Net.ServicePointManager.SecurityProtocol =
                System.Net.SecurityProtocolType.Tls |
                System.Net.SecurityProtocolType.Tls11 |
                System.Net.SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Posts a JSON body with username and password to {host}/auth. JsonConvert.ToString quotes
        /// and escapes each value, so quotes or backslashes in the password keep the body valid
        /// JSON. On success it stores the token and expiry and returns true. On any exception it
        /// clears the session and falls through to the final return.
        /// </summary>
        private static async Task<bool> AuthenticateAsync()
        {
            try
            {
                var client = new EDominoHttpClient();
                var uri = EDominoSettings.host + "/auth";
                using (var request = new HttpRequestMessage(HttpMethod.Post, uri))
                {
                    var body = new StringContent("{\"password\":" + JsonConvert.ToString(EDominoSettings.password) + ",\"username\":" + JsonConvert.ToString(EDominoSettings.user) + "}", null, "application/json");
                    request.Content = body;

                    var response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    var content = await response.Content.ReadAsStringAsync();

                    var responseObject = JsonConvert.DeserializeObject(content) as JObject;
                    // A body that is not a JSON object makes responseObject null, and a missing
                    // "bearer" property makes the indexer return null. Either way the call here
                    // throws, and the general catch treats it as a parse failure.
                    var bearerToken = responseObject["bearer"].ToString();
                    var expiresInStr = responseObject["expSeconds"]?.ToString() ?? string.Empty;
                    lock (_authLock)
                    {
                        AUTH_Key = bearerToken;
                        if (int.TryParse(expiresInStr, out int expiresInSeconds))
                        {
                            // The expiry is set 300 seconds before the server's value so the token
                            // is renewed before it lapses. For example, expSeconds 7200 gives 6900
                            // seconds (115 minutes), the same as the fallback below. A value of
                            // 300 or less puts the expiry at or before now, so IsAuthenticated is
                            // false at once.
                            AUTH_ExpirationTime = DateTime.UtcNow.AddSeconds(expiresInSeconds - 300);
                        }
                        else
                        {
                            AUTH_ExpirationTime = DateTime.UtcNow.AddMinutes(115);
                            EDominoLogger.Info(string.Format("Could not extract expSeconds, using default expiration at {0:yyyy-MM-dd HH:mm:ss} UTC", AUTH_ExpirationTime));
                        }

                        // Only the first 10 characters of the token are logged. Math.Min keeps
                        // Substring in range for shorter tokens.
                        EDominoLogger.Debug("Authentication successful. Token: " + AUTH_Key.Substring(0, Math.Min(10, AUTH_Key.Length)) + "...");
                        return true;
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                // EnsureSuccessStatusCode raises this exception for non-success status codes as
                // well as for transport failures. Both reset the session so that the next call
                // authenticates again.
                EDominoLogger.Error("Authenticate async failed", ex);
                lock (_authLock)
                {
                    AUTH_Key = null;
                    AUTH_ExpirationTime = DateTime.MinValue;
                }
            }
            catch (Exception ex)
            {
                EDominoLogger.Error("Failed to parse token from Domino REST API", ex);
                lock (_authLock)
                {
                    AUTH_Key = null;
                    AUTH_ExpirationTime = DateTime.MinValue;
                }
            }
            // Reached only after one of the catch blocks has cleared the session.
            return IsAuthenticated;
        }

        /// <summary>
        /// Returns true without a network call while the stored token is inside its expiry window.
        /// Otherwise it performs a full authentication and returns that result.
        /// </summary>
        private static async Task<bool> EnsureAuthenticatedAsync()
        {
            if (IsAuthenticated)
            {
                return true;
            }

            EDominoLogger.Info("Token expired or not authenticated, refreshing...");
            return await AuthenticateAsync();
        }

        /// <summary>
        /// Blocks the calling thread until AuthenticateAsync completes and returns its result.
        /// </summary>
        public static bool Authenticate()
        {
            return AuthenticateAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// With no token there is nothing to revoke, so it only clears local state and reports
        /// success. Otherwise it sends the token to /auth/logout. The local session is cleared on
        /// every path, and the result is false only when the request throws or returns a
        /// non-success status.
        /// </summary>
        private static async Task<bool> LogoutAsync()
        {
            if (AUTH_Key == null)
            {
                ClearAuthentication();
                return true;
            }

            try
            {
                var client = new EDominoHttpClient();
                var uri = EDominoSettings.host + "/auth/logout";
                using (var request = new HttpRequestMessage(HttpMethod.Post, uri))
                {
                    request.Headers.Add("Authorization", "Bearer " + AUTH_Key);
                    var body = new StringContent("{\"logout\":\"Yes\"}", null, "application/json");
                    request.Content = body;

                    var response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    await response.Content.ReadAsStringAsync();
                    EDominoLogger.Debug("User '" + EDominoSettings.user + "' logged out.");
                }

                ClearAuthentication();
                return true;
            }
            catch (Exception ex)
            {
                EDominoLogger.Error("Logout (async) failed", ex);
                ClearAuthentication();
                return false;
            }
        }

        public static bool Logout()
        {
            return LogoutAsync().GetAwaiter().GetResult();
        }

        private static void ClearAuthentication()
        {
            lock (_authLock)
            {
                AUTH_Key = null;
                AUTH_ExpirationTime = DateTime.MinValue;
            }
            EDominoLogger.Debug("Authentication cleared");
        }
        #endregion

        #region E2E Functions
        /// <summary>
        /// Returns false if authentication or the request fails. Even then apiNames is an empty
        /// list, never null.
        /// </summary>
        public static bool GetApiNames(out List<string> apiNames)
        {
            var result = GetApiNamesAsync().GetAwaiter().GetResult();
            apiNames = result.apiNames ?? new List<string>();
            return result.success;
        }

        /// <summary>
        /// Requests {host}/scopes and collects each entry's "apiName", skipping entries where it is
        /// missing or empty. A body that is not a JSON array gives success with an empty list. An
        /// array element that is not an object makes the cast throw, and the call then fails.
        /// </summary>
        private static async Task<(bool success, List<string> apiNames)> GetApiNamesAsync()
        {
            if (!EnsureAuthenticatedAsync().GetAwaiter().GetResult())
            {
                EDominoLogger.Error("Failed to authenticate before retrieving API names");
                return (false, null);
            }

            try
            {
                var apiNames = new List<string>();
                var client = new EDominoHttpClient();
                var uri = EDominoSettings.host + "/scopes";
                using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    request.Headers.Add("Authorization", "Bearer " + AUTH_Key);

                    var response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    var content = await response.Content.ReadAsStringAsync();

                    var responseArray = JsonConvert.DeserializeObject(content) as JArray;
                    if (responseArray != null)
                    {
                        foreach (var item in responseArray)
                        {
                            var jsonObject = (JObject)item;
                            var apiName = jsonObject["apiName"]?.ToString();
                            if (!string.IsNullOrEmpty(apiName))
                            {
                                apiNames.Add(apiName);
                            }
                        }
                        EDominoLogger.Debug(string.Format("Retrieved {0} API names from Domino REST API", apiNames.Count));
                    }
                }
                return (true, apiNames);
            }
            catch (Exception ex)
            {
                EDominoLogger.Error("Get ApiNames (async) failed", ex);
            }
            return (false, null);
        }

        public static bool GetViews(out List<string> views)
        {
            var result = GetViewsAsync().GetAwaiter().GetResult();
            views = result.views ?? new List<string>();
            return result.success;
        }

        /// <summary>
        /// Lists the views of the scope named by EDominoSettings.api through /lists?type=views and
        /// keeps each non-empty "title". It follows the same empty-list and failure rules as
        /// GetApiNamesAsync.
        /// </summary>
        private static async Task<(bool success, List<string> views)> GetViewsAsync()
        {
            if (!EnsureAuthenticatedAsync().GetAwaiter().GetResult())
            {
                EDominoLogger.Warn("Failed to authenticate before retrieving views");
                return (false, null);
            }

            try
            {
                var views = new List<string>();
                var client = new EDominoHttpClient();
                var uri = EDominoSettings.host + "/lists?dataSource=" + EDominoSettings.api + "&type=views";
                using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    request.Headers.Add("Authorization", "Bearer " + AUTH_Key);

                    var response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    var content = await response.Content.ReadAsStringAsync();

                    var responseArray = JsonConvert.DeserializeObject(content) as JArray;
                    if (responseArray != null)
                    {
                        foreach (var item in responseArray)
                        {
                            var jsonObject = (JObject)item;
                            var view = jsonObject["title"]?.ToString();
                            if (!string.IsNullOrEmpty(view))
                            {
                                views.Add(view);
                            }
                        }
                        EDominoLogger.Debug(string.Format("Retrieved {0} views from scope '{1}' in Domino REST API", views.Count, EDominoSettings.api));
                    }
                }
                return (true, views);
            }
            catch (Exception ex)
            {
                EDominoLogger.Error("Get views (async) failed", ex);
            }
            return (false, null);
        }

        public static bool GetFields(out Dictionary<string, string> fields)
        {
            var result = GetFieldsAsync().GetAwaiter().GetResult();
            fields = result.fields ?? new Dictionary<string, string>();
            return result.success;
        }

        /// <summary>
        /// Asks /lists for the configured scope's views, filtered by EDominoSettings.view, with
        /// columns=true. It maps each column's "name" to its "title", reading only the first
        /// element of the returned array. A later column with the same name overwrites the earlier
        /// one.
        /// </summary>
        private static async Task<(bool success, Dictionary<string, string> fields)> GetFieldsAsync()
        {
            if (!EnsureAuthenticatedAsync().GetAwaiter().GetResult())
            {
                EDominoLogger.Error("Failed to authenticate before retrieving fields");
                return (false, null);
            }

            try
            {
                var fields = new Dictionary<string, string>();
                var client = new EDominoHttpClient();
                var uri = new Uri(EDominoSettings.host + "/lists?dataSource=" + EDominoSettings.api + "&type=views&columns=true&filter=" + EDominoSettings.view);
                using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    request.Headers.Add("Authorization", "Bearer " + AUTH_Key);

                    var response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    var content = await response.Content.ReadAsStringAsync();

                    // A body that is not an array makes the First access throw, so the call fails.
                    // An empty array, or a first element without "columns", leaves responseArray
                    // null, and the call returns success with no fields.
                    var responseArray = ((JArray)(JsonConvert.DeserializeObject(content) as JArray).First?["columns"]);
                    if (responseArray != null)
                    {
                        foreach (var item in responseArray)
                        {
                            var name = item["name"]?.ToString();
                            var title = item["title"]?.ToString();
                            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(title))
                            {
                                fields[name] = title ?? "";
                            }
                        }
                    }
                }
                return (true, fields);
            }
            catch (Exception ex)
            {
                EDominoLogger.Error("Get fields (async) failed", ex);
            }
            return (false, null);
        }
        #endregion

        #region Source Read Connector
        /// <summary>
        /// Blocks until one page of the configured view has been read. It returns null when
        /// authentication or the request fails.
        /// </summary>
        public static SourceReadCache ReadCacheBlock(int start = 0)
        {
            return ReadSourceBlockAsync(start).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Performs the same page read as ReadCacheBlock.
        /// </summary>
        public static SourceReadCache GetViews(int start = 0)
        {
            return ReadSourceBlockAsync(start).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Fetches up to bulksize entries of EDominoSettings.view beginning at offset start. The
        /// X-totalcount response header fills TotalEntries, and from it come estimates of the time
        /// and bytes needed to read every entry at this page's rate. A missing or unparsable header
        /// only logs a warning, and TotalEntries and the estimates stay 0.
        /// </summary>
        private static async Task<SourceReadCache> ReadSourceBlockAsync(int start)
        {
            if (!await EnsureAuthenticatedAsync())
            {
                EDominoLogger.Error("Failed to authenticate before reading source");
                return null;
            }

            // Declared outside the try so that the catch block can log the requested URI and any
            // body already received.
            string sUri = string.Empty;
            string responseBody = string.Empty;
            try
            {
                var client = new EDominoHttpClient();
                // Timing covers building the URI, sending the request and reading the full body.
                // The stopwatch stops before parsing, so RequestDurationMs excludes the JSON work.
                var stopwatch = Stopwatch.StartNew();

                sUri = string.Format("{0}/lists/{1}?count={2}&start={3}&dataSource={4}",
                    EDominoSettings.host, EDominoSettings.view, EDominoSettings.bulksize, start, EDominoSettings.api);

                using (var request = new HttpRequestMessage(HttpMethod.Get, sUri))
                {
                    request.Headers.Add("Authorization", "Bearer " + AUTH_Key);
                    
                    var response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    responseBody = await response.Content.ReadAsStringAsync();

                    stopwatch.Stop();

                    var sourceReadCache = new SourceReadCache
                    {
                        CacheSize = EDominoSettings.bulksize,
                        StartIndex = start,
                        RequestDurationMs = stopwatch.ElapsedMilliseconds,
                        ResponseSizeBytes = Encoding.UTF8.GetByteCount(responseBody),
                        Records = ParseRecordsFromResponse(responseBody)
                    };

                    int totalCount = 0;
                    // HttpHeaders compares header names without regard to case.
                    if (response.Headers.Contains("X-totalcount"))
                    {
                        var totalCountHeader = response.Headers.GetValues("X-totalcount").FirstOrDefault();
                        if (totalCountHeader != null && int.TryParse(totalCountHeader, out totalCount))
                        {
                            sourceReadCache.TotalEntries = totalCount;

                            // Calculate estimations for full absolute retrieval time
                            int entriesFetched = Math.Min(EDominoSettings.bulksize + start, totalCount) - start;
                            // Example: bulksize 100, start 200 and totalCount 250 give min(300,
                            // 250) − 200 = 50 entries fetched. The count is zero or negative when
                            // start is at or beyond totalCount, and then no estimate is made.
                            if (entriesFetched > 0 && totalCount > 0)
                            {
                                // This holds only when start is 0 and one page already covered
                                // every entry, so the measured figures are used directly.
                                if (entriesFetched >= totalCount)
                                {
                                    sourceReadCache.EstimatedFullRetrievalTimeMs = sourceReadCache.RequestDurationMs;
                                    sourceReadCache.EstimatedFullRetrievalSizeBytes = sourceReadCache.ResponseSizeBytes;
                                }
                                else
                                {
                                    // Example: 100 entries read in 400 ms as 50,000 bytes, out of
                                    // 1000, give 4 ms and 500 bytes per entry. The estimates are
                                    // then 4,000 ms and 500,000 bytes.
                                    double timePerEntry = (double)sourceReadCache.RequestDurationMs / entriesFetched;
                                    sourceReadCache.EstimatedFullRetrievalTimeMs = (long)(timePerEntry * totalCount);
                                    sourceReadCache.EstimatedFullRetrievalSizeBytes = (long)(((double)sourceReadCache.ResponseSizeBytes / entriesFetched) * totalCount);
                                }
                            }

                            EDominoLogger.Info(string.Format("Source Read complete: {0} - {1} entries", EDominoSettings.view, totalCount));
                            EDominoLogger.Debug(string.Format("readCache: {0} entries starting at {1} ({2} records parsed) in {3}ms ({4} bytes)",
                                sourceReadCache.Records.Count, start, sourceReadCache.Records.Count, sourceReadCache.RequestDurationMs, sourceReadCache.ResponseSizeBytes));
                            EDominoLogger.Debug(string.Format("Estimated full retrieval: {0}ms ({1} bytes)",
                                sourceReadCache.EstimatedFullRetrievalTimeMs, sourceReadCache.EstimatedFullRetrievalSizeBytes));
                        }
                        else
                        {
                            EDominoLogger.Warn("Could not parse X-totalcount header value: " + totalCountHeader);
                        }
                    }
                    else
                    {
                        EDominoLogger.Warn("X-totalcount header not found in response for " + EDominoSettings.view);
                    }

                    // Returned even when the header is missing, so the caller still gets the
                    // records, with TotalEntries left at 0.
                    return sourceReadCache;
                }
            }
            catch (Exception ex)
            {
                EDominoLogger.Error(string.Format("ReadSourceBlock (async) failed (start: {0})", start), ex);
                EDominoLogger.Debug("Requested Uri: " + sUri);
                if (!string.IsNullOrEmpty(responseBody))
                {
                    EDominoLogger.Debug("Response body: " + responseBody);
                }
            }

            // Null signals failure here, unlike the metadata calls, which return an empty
            // collection.
            return null;
        }

        /// <summary>
        /// Expects a JSON array of objects and turns every property value into text, with "" for
        /// null values. Nested objects or arrays become their JSON text. On a parse error it logs
        /// and returns an empty list, so a malformed body reads as a page with no records rather
        /// than as a failure.
        /// </summary>
        private static List<Dictionary<string, string>> ParseRecordsFromResponse(string sResponse)
        {
            var records = new List<Dictionary<string, string>>();

            try
            {
                var contacts = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(sResponse);
                records = contacts
                    .Select(d => d.ToDictionary(k => k.Key, v => v.Value?.ToString() ?? ""))
                    .ToList();
            }
            catch (Exception ex)
            {
                EDominoLogger.Error("Error parsing records", ex);
            }

            return records;
        }
        #endregion
    }

    /// <summary>
    /// Result of one page read: the parsed records, the request's page size and offset, the
    /// server-reported total, and the measured duration and size. It also holds figures
    /// extrapolated to reading every entry.
    /// </summary>
    internal class SourceReadCache
    {
        /// <summary>
        /// Starts as an empty list, so Records is not null even when the object is built without
        /// it.
        /// </summary>
        public List<Dictionary<string, string>> Records { get; set; } = new List<Dictionary<string, string>>();
        public int CacheSize { get; set; }
        public int StartIndex { get; set; }
        public int TotalEntries { get; set; }
        public long RequestDurationMs { get; set; }
        public long ResponseSizeBytes { get; set; }
        public long EstimatedFullRetrievalTimeMs { get; set; }
        public long EstimatedFullRetrievalSizeBytes { get; set; }
    }
}
