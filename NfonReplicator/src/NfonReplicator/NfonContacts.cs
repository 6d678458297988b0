/*
 * Walks a paged API listing one item at a time for NfonContactSrv. GetFirst starts from
 * InitialUriPath, and GetContacts fetches a page, keeps its next-page link in _Url and selects the
 * items to return. GetNext steps through the page and fetches the next one when it runs out.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace NfonReplicator
{
    internal class NfonContacts : NfonConnector
    {
        private string _Url = string.Empty;
        private JToken[] jContacts;
        private JToken jContact;
        /// <summary>
        /// Position of jContact in jContacts. With a page size of 100, after item 99 GetNext sees
        /// 99 + 1 &gt;= 100 and fetches the next page, returning its first item, or returns null
        /// when _Url is empty.
        /// </summary>
        private int nIndex;

        public NfonContact GetFirst()
        {
            _Url = InitialUriPath();
            if (GetContacts())
                return new NfonContact(jContact, NfonConfig.Type);

            return null;
        }

        public NfonContact GetNext()
        {
            if (nIndex + 1 >= jContacts.Length)
            {
                if (_Url.Length > 0)
                    GetContacts();
                else
                    return null;
            }
            else
                jContact = jContacts[++nIndex];

            if (jContact != null)
                return new NfonContact(jContact, NfonConfig.Type);

            return null;
        }

        private bool GetContacts()
        {
            // Cleared first so that a page that fails to parse or has no items leaves jContact
            // null, which makes GetNext return null.
            jContacts = null;
            jContact = null;

            string sJson = SendRequest(_Url);
            var obj = (JObject)JsonConvert.DeserializeObject(sJson);

            if (obj == null)
                return false;


            JToken href = obj.SelectToken("$.links[?(@.rel == 'next')].href");
            _Url = href == null ? string.Empty : href.ToString();

            if (obj["items"].HasValues)
            {
                if (NfonConfig.AddRestricted || NfonConfig.Type == NfonConfig.ImportType.EXTENSIONS)
                {
                    jContacts = obj["items"].ToArray();
                }
                else
                {
                    var aTokens = obj.SelectTokens("$..data[?(@.name == 'restricted' && @.value == false)]").ToArray();
                    // Each match is a {name, value} object inside data, and three parents up (data
                    // array, data property, item) is the whole item. Items with no restricted
                    // entry are dropped too.
                    jContacts = aTokens.Select(x => x.Parent.Parent.Parent).ToArray();
                }

                // A page whose items are all restricted is passed over for the next one.
                if (jContacts.Length == 0)
                    return _Url.Length > 0 && GetContacts();
                jContact = jContacts.First();
                nIndex = 0;

                return true;
            }
            return false;

        }


    }
}
