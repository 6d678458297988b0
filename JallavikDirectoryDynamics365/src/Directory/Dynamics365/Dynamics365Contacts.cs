/*
 * Reads Dynamics 365 records page by page over the Web API and hands them out one at a time by a
 * running index. GetContactFirst resets the index to 0 and GetContactNext increments it.
 * GetContactAt serves records from the cached page; at a page boundary, or past the end of a short
 * page, it builds the next URL, renews the token if needed and downloads the next page. Plain
 * queries follow the server's nextLink, while FetchXml queries are rebuilt with an explicit page
 * number, and E_ACCESSDENIED marks the end of the data.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Jallavik.Directory.GraphTokenLib;

using CyviTor;

namespace Jallavik.Directory.Dynamics365
{
    class Dynamics365Contacts
    {
        String _token = String.Empty;
        DateTimeOffset _dtValidUntil;
        String _NextLink = String.Empty;
        Int32 _idxContact = -1;
        JArray _jContacts;
        Int32 _nPageSize;

        Dynamics365HttpClient httpClient = new Dynamics365HttpClient(ReplicatorSettings.PageSize);

        internal Dynamics365Contacts()
        {
            // Paging arithmetic uses this parsed value and falls back to 200 when the setting is
            // not a number; a setting of 0 parses and makes the modulo in GetContactAt throw
            // DivideByZeroException.
            if (!Int32.TryParse(ReplicatorSettings.PageSize, out _nPageSize))
            {
                _nPageSize = 200;
            }
        }

        #region DynamicsRequest



        private Boolean RefreshToken(ref String token, ref DateTimeOffset dtValidUntil)
        {
            // A new token is requested only when none is held yet or the cached one has passed its
            // adjusted expiry; a failed request throws with the service's message or a generic
            // one.
            if (token.Length == 0 || dtValidUntil < DateTimeOffset.Now)
            {
                JObject jTokenJson = new JObject();
                jTokenJson["Instance"] = ReplicatorSettings.AppInstance;
                jTokenJson["ApiUrl" ] = ReplicatorSettings.AppUri;
                jTokenJson["ClientId"] = ReplicatorSettings.ClientId;
                jTokenJson["ClientSecret"] = ReplicatorSettings.ClientSecret;
                jTokenJson["Tenant"] = ReplicatorSettings.Tenant;
                jTokenJson["Object"] = ReplicatorSettings.AppObject;
                
                GraphToken graphToken = new GraphToken();
                if (graphToken.GetToken(jTokenJson.ToString(), out token, out Int64 nValidUntil))
                {
                    // Converts the Unix-seconds expiry to local time and moves it 10 seconds
                    // earlier, so an expiry of 1000 s is treated as 990 s and a token is not used
                    // right as it lapses.
                    dtValidUntil = DateTimeOffset.FromUnixTimeSeconds(nValidUntil).ToLocalTime();
                    dtValidUntil = dtValidUntil.AddSeconds(-10);
                    return true;
                }
                graphToken.GetLastError(out String statusMessage);
                throw new Exception(statusMessage.Length > 0 ? statusMessage : "Failed to get authentication token.");
            }
            return true;
        }

        private String GetFirstLink()
        {
            if (ReplicatorSettings.IsFetchXml)
            {
                XDocument xFetch = XDocument.Parse(ReplicatorSettings.AppObject);
                if (xFetch != null)
                {
                    // Single throws unless the FetchXml names exactly one fetch/entity; the entity
                    // set is formed by appending s, so entity contact is queried at .../contacts.
                    String entity = ((System.Collections.IEnumerable)xFetch.XPathEvaluate("fetch/entity/@name")).OfType<XAttribute>().Single().Value;
                    if (entity != null)
                    {
                        var xFetchElement = xFetch.XPathSelectElement("fetch");
                        // Page and count are added only when the configured query has no page
                        // attribute, so the first request asks for page 1 with the configured page
                        // size.
                        if (xFetchElement.Attribute("page") == null)
                        {
                            xFetchElement.Add(new XAttribute("page", "1"));
                            xFetchElement.Add(new XAttribute("count", _nPageSize.ToString()));
                        }
                        String fetchXml = xFetch.ToString(SaveOptions.DisableFormatting);
                        fetchXml = Uri.EscapeDataString(fetchXml);
                        return $"{ReplicatorSettings.AppUri}/api/data/{ReplicatorSettings.AppVersion}/{entity}s?fetchXml={fetchXml}";
                    }
                }
            }
            String sEntity = $"{ReplicatorSettings.AppUri}/api/data/{ReplicatorSettings.AppVersion}/{ReplicatorSettings.AppObject}s";
            if (ReplicatorSettings.PhotoUse)
            {
                // Adds entityimage to the selected columns so GetBinaryFieldValue has photo data
                // to decode.
                sEntity += "?$select=*,entityimage";
            }
            return sEntity;
        }

        private String GetNextLink()
        {
            if (ReplicatorSettings.IsFetchXml)
            {
                if (_idxContact > 0 && _jContacts == null)
                {
                    return String.Empty;
                }
                // A page shorter than the page size was the last one: with a size of 200 and a
                // first page of 150 records, index 150 gives 150 % 200 = 150 >= 150, so no further
                // request is made.
                if (_idxContact % _nPageSize >= _jContacts.Count)
                {
                    return String.Empty;
                }
                XDocument xFetch = XDocument.Parse(ReplicatorSettings.AppObject);
                var xFetchElement = xFetch.XPathSelectElement("fetch");
                // The page number follows from the index: index 200 at a size of 200 gives page
                // 200 / 200 + 1 = 2.
                xFetchElement.SetAttributeValue("page", (_idxContact / _nPageSize + 1).ToString());
                xFetchElement.SetAttributeValue("count", _nPageSize.ToString());
                String entity = xFetch.XPathSelectElement("fetch/entity").Attribute("name").Value;

                String fetchXml = xFetch.ToString(SaveOptions.DisableFormatting);
                fetchXml = Uri.EscapeDataString(fetchXml);
                return $"{ReplicatorSettings.AppUri}/api/data/{ReplicatorSettings.AppVersion}/{entity}s?fetchXml={fetchXml}";
            }
            // Outside FetchXml mode, the nextLink stored from the last response is followed as
            // given; it is empty after the final page.
            return _NextLink;
        }


        public E_RESULT_CODES GetContactFirst(out IECOMContact ppContact)
        {
            _idxContact = 0;
            return GetContactAt(_idxContact, out ppContact);
        }

        public E_RESULT_CODES GetContactNext(out IECOMContact ppContact)
        {
            return GetContactAt(++_idxContact, out ppContact);
        }

        private E_RESULT_CODES GetContactAt(Int32 idxContact, out IECOMContact ppContact)
        {
            ppContact = null;
            Int32 nIndex = _idxContact % _nPageSize;
            // A download is needed at the start, at every multiple of the page size, and when the
            // index runs past the records of a short page.
            if (_jContacts == null || nIndex == 0 || nIndex >= _jContacts.Count)
            {
                if (_idxContact == 0)
                {
                    _NextLink = GetFirstLink();
                }
                else
                {
                    _NextLink = GetNextLink();
                }
                if (_NextLink.Length > 0)
                {
                    RefreshToken(ref _token, ref _dtValidUntil);
                    if (!httpClient.GetAsyncWait(_token, ref _NextLink, out _jContacts))
                    {
                        return E_RESULT_CODES.E_FAIL;
                    }
                }
                else
                {
                    // No next link means the records are exhausted, which is reported as
                    // E_ACCESSDENIED.
                    return E_RESULT_CODES.E_ACCESSDENIED;
                }
            }
            // An empty page (a FetchXml page past an exact multiple of the page size) is the end
            if (_jContacts.Count == 0)
                return E_RESULT_CODES.E_ACCESSDENIED;
            JObject jContact = _jContacts.Children<JObject>().ElementAt(nIndex);
            ppContact = new Dynamics365Contact(jContact);
            return E_RESULT_CODES.S_OK;
        }

        internal void Close()
        {
            httpClient.Dispose();
        }
        #endregion
    }
}
