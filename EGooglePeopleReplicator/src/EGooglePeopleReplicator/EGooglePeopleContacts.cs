/*
 * Downloads every connection of the configured resource from the People API and keeps each person
 * as an EGooglePeopleContact, in the order the pages deliver them. All the work happens in the
 * constructor, which blocks on each asynchronous call and pages until no next-page token comes
 * back. After that, the indexer only serves the cached list. Proxy, resource, field list and page
 * size come from EGooglePeopleSettings.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Google.Apis.Auth.OAuth2;
using Newtonsoft.Json.Linq;

namespace EGooglePeopleReplicator
{
    /// <summary>
    /// All connections of people/me, read page by page from the People API with the credential's
    /// access token.
    /// </summary>
    class EGooglePeopleContacts
    {
        internal const string API_URL = "https://people.googleapis.com/v1/";

        private readonly List<EGooglePeopleContact> _contacts = new List<EGooglePeopleContact>();

        internal EGooglePeopleContacts(UserCredential credential)
        {
            // The access token is fetched once and reused for every page request of this run.
            string sToken = credential.GetAccessTokenForRequestAsync().GetAwaiter().GetResult();
            var handler = new HttpClientHandler();
            // An empty bypass setting gives an empty list rather than a single empty host; several
            // hosts are separated by semicolons.
            if (EGooglePeopleSettings.ProxyUse)
            {
                handler.Proxy = new WebProxy()
                {
                    Address = new Uri(EGooglePeopleSettings.ProxySvr),
                    BypassProxyOnLocal = false,
                    UseDefaultCredentials = false,
                    BypassList = EGooglePeopleSettings.ProxyByP.Length > 0 ? EGooglePeopleSettings.ProxyByP.Split(';') : new string[0],
                    Credentials = new NetworkCredential(EGooglePeopleSettings.ProxyUsr, EGooglePeopleSettings.ProxyPwd)
                };
                handler.UseProxy = true;
            }

            // Disposing the client also disposes the handler it was given.
            using (var client = new HttpClient(handler))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", sToken);
                string sPageToken = null;
                do
                {
                    // The first request has no pageToken. With PageSize 100 and a returned token
                    // "abc", the next request ends in "&pageSize=100&pageToken=abc". The field
                    // list and the token are URL-escaped.
                    string sUrl = $"{API_URL}{EGooglePeopleSettings.Resource}/connections?personFields={Uri.EscapeDataString(EGooglePeopleSettings.PersonFields)}" +
                        $"&pageSize={EGooglePeopleSettings.PageSize}" + (sPageToken == null ? "" : "&pageToken=" + Uri.EscapeDataString(sPageToken));
                    var response = client.GetAsync(sUrl).GetAwaiter().GetResult();
                    string sBody = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // Any failed page ends the whole constructor with the status code and the
                    // response body, and the pages already read are lost with it.
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException($"People API {(int)response.StatusCode}: {sBody}");

                    JObject page = JObject.Parse(sBody);
                    // A page without a connections array adds nothing.
                    foreach (JObject person in (page["connections"] as JArray) ?? new JArray())
                        _contacts.Add(new EGooglePeopleContact(person));
                    sPageToken = (string)page["nextPageToken"];
                    // When totalPeople is present it sets the maximum of the progress report; when
                    // it is absent, the running count serves as both step and maximum.
                    EGooglePeopleServer.SendProgressInfo(_contacts.Count, (int?)page["totalPeople"] ?? _contacts.Count, "contacts read");
                }
                while (!string.IsNullOrEmpty(sPageToken));
            }
        }

        /// <summary>
        /// The contact at that index, null past the end
        /// </summary>
        internal EGooglePeopleContact this[int nIndex]
        {
            // Negative indexes also give null.
            get { return nIndex >= 0 && nIndex < _contacts.Count ? _contacts[nIndex] : null; }
        }
    }
}
