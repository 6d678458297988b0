/*
 * Gathers Graph API JSON responses: user listing pages go into the handler itself, which is a
 * JArray, and permission grants go into a separate array. ProtectedApiCallHelper calls these
 * methods as callbacks with each parsed response. The mailbox callback follows each next-page link
 * by sending a new request that calls back into the same method on the same instance, so every
 * page lands in one array. GetMailboxPermissions sends its requests in parallel against one shared
 * handler, so the permissions callback locks the array it fills.
 */
namespace Jallavik.Directory.MsGraphConfigLib
{
    using Jallavik.Directory.GraphConfigLib;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Linq;
    using System.Net.Http;

    /// <summary>
    /// result class for mailbox permission retrieval
    /// </summary>
    internal class MailboxResultHandler : JArray
    {
        /// <summary>
        /// result permissions collection 
        /// </summary>
        private readonly JArray arrScopes = new JArray();

        /// <summary>
        /// retrieve current permissions as mandanted json
        /// </summary>
        public string GetPermissions()
        {
            // Call only after every request has completed, or some grants may still be missing.
            return arrScopes.ToString();
        }

        /// <summary>
        /// resolve mailbox properties of api call response and
        /// add it to the result object
        /// </summary>
        /// <param name="jResult">response from api call</param>
        public void GetMailboxListCallback(JObject jResult)
        {
            #region [ extract selected mailbox properties ]   

            // Properties starting with '@' are OData annotations such as the context or the next
            // link, not data.
            var nodes = jResult
                .Properties()
                .Where(p => !p.Name.StartsWith("@"));

            foreach (var node in nodes)
            {
                // JSONPath filter: selects every descendant object that has an 'id' property, at
                // any depth.
                var items = node.SelectTokens("$..[?(@.id)]");               
                foreach (JObject item in items)
                {                    
                    var id = item.Properties().Where(x => x.Name == "id").FirstOrDefault();
                    var displayName = item.Properties().Where(x => x.Name == "displayName").FirstOrDefault();
                    var mail = item.Properties().Where(x => x.Name == "mail").FirstOrDefault();
                    var principalName = item.Properties().Where(x => x.Name == "userPrincipalName").FirstOrDefault();
                    var userType = item.Properties().Where(x => x.Name == "userType").FirstOrDefault();
                    var accountEnabled = item.Properties().Where(x => x.Name == "accountEnabled").FirstOrDefault();
                    var assignedLicenses = item.Properties().Where(x => x.Name == "assignedLicenses").FirstOrDefault();
                    
                    // Properties are copied in a fixed order that differs from the lookup order
                    // above: the user type and enabled flag come before the principal name.
                    Add(new JObject(id, displayName, mail, userType, accountEnabled, principalName, assignedLicenses));
                }
            }
            // A response with a next link starts a nested request and blocks on it, so later pages
            // are added before this call returns.
            var next = jResult["@odata.nextLink"];
            if (null != next)
            {
                // retrieve next batch of mailboxes
                using var httpClient = new HttpClient(new GraphHttpProxyHandler());
                var proxy = new ProtectedApiCallHelper(httpClient);
                proxy.CallWebApiAndProcessResultASync(next.ToString(), AppSet.Instance.AppToken, GetMailboxListCallback).Wait();
            }

            #endregion
        }

        /// <summary>
        /// resolve scoped permissions of api call response and
        /// add it to the result object
        /// </summary>
        /// <param name="jResult">response from api call</param>
        public void GetMailboxPermissionsCallback(JObject jResult)
        {
            var arrValues = JArray.FromObject(jResult["value"]);
            if (null == arrValues)
                return;

            #region [ extract selected scopes ]   

            foreach (JObject jValue in arrValues)
            {
                var principal = jValue.Properties().Where(x => x.Name == "principalId").FirstOrDefault();
                var scope = jValue.Properties().Where(x => x.Name == "scope").FirstOrDefault();
                if (null != principal && null != scope)
                {
                    // Several requests from GetMailboxPermissions can reach this callback at the
                    // same time.
                    lock (arrScopes)
                    {
                        arrScopes.Add(jValue);
                    }
                }
            }
            #endregion
        }
    }
}
