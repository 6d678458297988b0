/*
 * Reads contacts or user records page by page from an OData web API and hands each one out as a
 * CyviTor contact. GetContactFirst or GetUserFirst picks a starting list (-1 for users, 0 and up
 * for the configured folders). GetFolder builds that list's URL and waits on Call, and the parsed
 * reply comes back through ProcessResultJson, which fills _jContacts, sends batched photo requests
 * and keeps the next-page link. Batch replies reach ProcessResultMedia, which stores photos by
 * contact id. GetContactNext then walks _jContacts and relies on a First call having loaded it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Jallavik.Directory.GraphContactServerLib
{
    internal class GraphContacts : ProcessResultCallback
    {
        #region members
        private string _NextLink = String.Empty;
        /// <summary>
        /// Contacts of the current page. It is replaced with a new array before each request,
        /// because ProcessResultJson only appends.
        /// </summary>
        private JArray _jContacts;
        /// <summary>
        /// Photo bodies keyed by contact id, filled by ProcessResultMedia and reset with each new
        /// page.
        /// </summary>
        private Hashtable _Photos;
        /// <summary>
        /// %24 is the URL-encoded $, so a PageSize of 50 gives "?%24top=50"; only folder URLs get
        /// this suffix.
        /// </summary>
        private string topQuery;
        /// <summary>
        /// Position in _jContacts of the contact returned last.
        /// </summary>
        private Int32 _idxContact;
        /// <summary>
        /// Holds -1 while the user list is walked; otherwise it is an index into
        /// AppSetSrv.Instance.Folders.
        /// </summary>
        private Int32 _idxFolder;

        #endregion

        #region construct
        internal GraphContacts()
        {
            topQuery = String.Format("?%24top={0}", AppSetSrv.Instance.PageSize);
        }
        #endregion


        #region internal
        /// <summary>
        /// Contacts reach _jContacts only when they carry an id, so the key exists; a contact with
        /// no stored photo yields null from the Hashtable.
        /// </summary>
        internal string GetContactPhoto(JObject jContact)
        {
            return (string)_Photos[jContact["id"].ToString()];
        }

        /// <summary>
        /// Builds a new HttpClient for each call, routed through the configured proxy when ProxyUse
        /// is set. A null URL with a non-empty sExtra posts sExtra as a $batch body; every other
        /// case GETs webApiUrl. The reply goes to processResult before the returned task completes,
        /// and the task's value is the HTTP status.
        /// </summary>
        internal Task<HttpStatusCode> Call(string webApiUrl, ProcessResultCallback processResult, string sExtra = null)
        {
            ProtectedApiCallHelper apiCaller = null;
            if (AppSetSrv.Instance.ProxyUse == true)
            {
                GraphContactServer.NLogger.Trace("Proxy used: " + AppSetSrv.Instance.ProxySvr);
                // ProxyByP is a semicolon-separated bypass list, so "a.local;b.local" yields two
                // entries; an empty setting gives an empty array instead of the single empty entry
                // Split would return.
                string[] prxByP = (AppSetSrv.Instance.ProxyByP.Length > 0) ? AppSetSrv.Instance.ProxyByP.Split(new char[] { ';' }) : new string[0];
                var proxy = new WebProxy()
                {
                    Address = new Uri(AppSetSrv.Instance.ProxySvr),
                    BypassProxyOnLocal = false,
                    UseDefaultCredentials = false,
                    BypassList = prxByP,
                    Credentials = new NetworkCredential(AppSetSrv.Instance.ProxyUsr, AppSetSrv.Instance.ProxyPwd)
                };
                apiCaller = new ProtectedApiCallHelper(new HttpClient(new HttpClientHandler()
                {
                    Proxy = proxy,
                    UseProxy = true
                }), webApiUrl);
            }
            else
            {
                apiCaller = new ProtectedApiCallHelper(new HttpClient(), webApiUrl);
            }
            if ( (webApiUrl == null) && (sExtra.Length > 0) )
                return apiCaller.PostBatchRequestAsync(AppSetSrv.Instance.AppToken, processResult, sExtra);
            else
                return apiCaller.GetSingleRequestAsync(AppSetSrv.Instance.AppToken, processResult, sExtra);
        }


        /// <summary>
        /// Starts at folder 0; folders with no contacts are skipped inside GetContactFirstOf.
        /// </summary>
        internal CyviTor.E_RESULT_CODES GetContactFirst(out CyviTor.IECOMContact ppContact)
        {
            _idxFolder = 0;
            return GetContactFirstOf(0, out ppContact);
        }

        internal CyviTor.E_RESULT_CODES GetUserFirst(out CyviTor.IECOMContact ppContact)
        {
            _idxFolder = -1;
            return GetContactFirstOf(-1, out ppContact);
        }

        /// <summary>
        /// Resets the contact position, loads the list at idxFolder and returns its first entry.
        /// Folders.Count is never below zero, so -1 always passes the range check. An empty list
        /// recurses to the next index: if folders 0 and 1 are empty and folder 2 has three
        /// contacts, the first contact of folder 2 is returned. Running past the last folder or
        /// getting a non-OK reply gives eFALSE with a null contact.
        /// </summary>
        private CyviTor.E_RESULT_CODES GetContactFirstOf(int idxFolder, out CyviTor.IECOMContact ppContact)
        {
            _idxContact = 0;
            JObject jContact;
            ppContact = null;
            if (AppSetSrv.Instance.Folders.Count <= idxFolder)
                return CyviTor.E_RESULT_CODES.eFALSE;
            if (GetFolder(idxFolder) == true)
            {
                if (_jContacts.Count == 0)
                    return GetContactFirstOf(++_idxFolder, out ppContact);
                jContact = _jContacts.Children<JObject>().ElementAt(0);
                ppContact = new GraphContact(jContact, GetContactPhoto(jContact));
                return CyviTor.E_RESULT_CODES.eOK;
            }
            else
                return CyviTor.E_RESULT_CODES.eFALSE;
        }

        /// <summary>
        /// Advances within the current page. Past its end it loads the pending next page, or else
        /// the next folder, and restarts at 0. For example, with three contacts and _idxContact at
        /// 2, the increment gives 3, which triggers the load. eFALSE with a null contact marks the
        /// end.
        /// </summary>
        internal CyviTor.E_RESULT_CODES GetContactNext(out CyviTor.IECOMContact ppContact)
        {
            JObject jContact;
            if (++_idxContact >= _jContacts.Count)
            {
                if (_NextLink.Length > 0)
                {
                    // Cleared first because ProcessResultJson appends to _jContacts and
                    // ProcessResultMedia writes into _Photos. The status of this call is not
                    // checked; an empty page ends the enumeration below.
                    _jContacts = new JArray();
                    _Photos = new Hashtable();
                    Call(_NextLink, this).Wait();
                }
                else
                {
                    // The user list (index -1) is a single result set: it ends here
                    if (_idxFolder == -1 || GetFolder(++_idxFolder) == false)
                    {
                        ppContact = null;
                        return CyviTor.E_RESULT_CODES.eFALSE;
                    }
                    // A newly loaded folder with no contacts is handed to GetContactFirstOf, which
                    // keeps walking the later folders.
                    if (_jContacts.Count == 0)
                        return GetContactFirstOf(_idxFolder, out ppContact);
                }
                _idxContact = 0;
            }
            if (_jContacts.Count == 0)
            {
                ppContact = null;
                return CyviTor.E_RESULT_CODES.eFALSE;
            }
            jContact = _jContacts.Children<JObject>().ElementAt(_idxContact);
            ppContact = new GraphContact(jContact, GetContactPhoto(jContact));
            return CyviTor.E_RESULT_CODES.eOK;
        }
        /// <summary>
        /// Loads one list into _jContacts and _Photos and reports whether the reply was HTTP 200. A
        /// folder entry whose key equals its value selects the user's default contacts, giving
        /// {AppUri}/{AppVersion}/users/u1/contacts?%24top=50. Key u1 with value f9 gives
        /// .../users/u1/contactFolders/f9/contacts plus the same top query.
        /// </summary>
        private bool GetFolder(Int32 iFolder)
        {
            _jContacts = new JArray();
            _Photos = new Hashtable();
            string webApiUrl;
            if (iFolder == -1)
            {
                // The user list gets no top query, so its page size is left to the server.
                webApiUrl = AppSetSrv.Instance.AppUri + "/" + AppSetSrv.Instance.AppVersion + "/users";
            }
            else
            {
                if (iFolder >= AppSetSrv.Instance.Folders.Count)
                    return false;
                var folder = AppSetSrv.Instance.Folders.ElementAt(iFolder);
                string id = folder.Key;
                string displayName = folder.Value;
                if (id == displayName)   // is it the contacts folder?
                    webApiUrl = AppSetSrv.Instance.AppUri + "/" + AppSetSrv.Instance.AppVersion + "/users/" + id + "/contacts" + topQuery;
                else
                    webApiUrl = AppSetSrv.Instance.AppUri + "/" + AppSetSrv.Instance.AppVersion + "/users/" + id + "/contactFolders/" + displayName + "/contacts" + topQuery;
            }
            if (AppSetSrv.Instance.Schema.Count > 0)
            {
                for(int idx = 0; idx < AppSetSrv.Instance.Schema.Count; idx++)
                {
                    // Each schema entry becomes a $select field, with objectID listed first. For
                    // example, Schema ["mail","surname"] appends
                    // "?&$select=objectID,mail,surname", or "&$select=..." after the $top query.
                    if (idx == 0)
                        webApiUrl += (webApiUrl.Contains("?") ? "&" : "?&") + "$select=objectID,";
                    else
                        webApiUrl += ",";
                    webApiUrl += AppSetSrv.Instance.Schema[idx];
                }
            }
            // A filter is added only when SelectUsers is set, and FilterStatus holds one value, so
            // at most one $filter is appended.
            if (AppSetSrv.Instance.SelectUsers == true)
            {
                if (AppSetSrv.Instance.FilterStatus == eFilterStatus.Enabled)
                    webApiUrl += (webApiUrl.Contains("?") ? "&" : "?") + "$filter=accountEnabled eq true";
                if (AppSetSrv.Instance.FilterStatus == eFilterStatus.Disabled)
                    webApiUrl += (webApiUrl.Contains("?") ? "&" : "?") + "$filter=accountEnabled eq false";
            }
            // Wait blocks until the reply has gone through ProcessResultJson, including its photo
            // batches, so _jContacts and _Photos are complete when this returns. A 404 or a
            // missing token also gives false, and the helper logs neither.
            var task = Call(webApiUrl, this);
            task.Wait();

            return task.Result == HttpStatusCode.OK;
        }
        void ProcessResultCallback.ProcessResultJson(string sUrl, JObject jResult, string sExtra)
        {
            List<JObject> jRequests = new List<JObject>();
            JArray jReqList = new JArray();
            //Parse the response object and collect the contacts
            foreach (JProperty jProp in jResult.Properties().Where(p=>p.Name.StartsWith("@")==false))
            {
                IEnumerable<JToken> jContacts = jProp.SelectTokens("$..[?(@.id)]");
                foreach (JObject jContact in jContacts)
                {
                    JToken id = jContact.SelectToken("$.id"); 
                    if (AppSetSrv.Instance.PhotoUse == true)
                    {
                        string contactId = String.Empty;
                        string requestUrl = String.Empty;
                        if (AppSetSrv.Instance.SelectUsers == false)
                        {
                            contactId = id.ToString();
                            string context = jResult["@odata.context"].ToString();
                            // The path is the part of @odata.context after '#', so a context
                            // ending in #users('u1')/contacts gives
                            // /users('u1')/contacts/{id}/photo/$value.
                            requestUrl = "/" + context.Substring(context.IndexOf('#') + 1) + "/" + id.ToString() + "/photo/$value";
                        }
                        JProperty jP1 = new JProperty("id", contactId);
                        JProperty jP2 = new JProperty("method", "GET");
                        JProperty jP3 = new JProperty("url", requestUrl.ToString());
                        jReqList.Add(new JObject(jP1, jP2, jP3));
                        //Request amount
                        if (jReqList.Count % AppSetSrv.Instance.PhotosPerRequest == 0 || (object)jContact == (object)jContacts.Last())
                        {
                            JObject jReq = new JObject(new JProperty("requests", jReqList));
                            jRequests.Add(jReq);
                            jReqList = new JArray();
                        }
                    }
                    // Every contact is kept, whether or not a photo request was queued for it.
                    _jContacts.Add(jContact);
                }
             }
            // Batches go out one at a time after parsing, with a PhotoWait-millisecond pause after
            // each. Each reply is stored by ProcessResultMedia before the next batch is sent.
            foreach(var jRequest in jRequests)
            {
                Call(null, this, jRequest.ToString()).Wait();
                Thread.Sleep(AppSetSrv.Instance.PhotoWait);
            }
            // Read last; a missing link clears _NextLink, so GetContactNext moves on to the next
            // folder.
            JToken jNext = jResult["@odata.nextLink"];
            if (jNext != null)
                _NextLink = jNext.ToString();
            else
                _NextLink = String.Empty;
        }
        /// <summary>
        /// Stores each successful batch response body under its request id, and ignores 404
        /// responses. Other failures are logged when the body carries an error object whose code is
        /// not ErrorItemNotFound; when the body has no error object, they raise HttpException.
        /// </summary>
        void ProcessResultCallback.ProcessResultMedia(string sUrl, JObject jResult, string sExtra)
        {
            JArray jResponses = JArray.FromObject(jResult["responses"]);
            if (jResponses == null)
                return;
            Hashtable table = Hashtable.Synchronized(_Photos);
            foreach (JObject jResponse in jResponses)
            {
                var status = (HttpStatusCode) Convert.ToInt32( jResponse["status"].ToString());
                var id = jResponse["id"];
                var body = jResponse["body"];
                if (status == HttpStatusCode.OK)
                {
                    if ((id != null) && (body != null))
                        table[id.ToString()] = body.ToString();
                }
                else if (status != HttpStatusCode.NotFound)
                {
                    if ((body is JObject) && (body["error"] != null))
                    {
                        var error = body["error"];
                        if (error["code"].ToString() != "ErrorItemNotFound")
                            GraphContactServer.NLogger.Error(error.ToString());
                    }
                    else
                        throw new HttpException( (int) status, "Error reading photo with id " + id.ToString());
                }
            }
        }
        #endregion
    }
}
