/*
 * Wraps one person JSON object from the People API connections list and exposes it to the host as
 * a read-only contact. Each property getter resolves a path on the stored object at call time,
 * either by position through Value or by entry type through Typed, and it returns null when the
 * path finds nothing. GetFieldValue reaches the same getters by reflection, so any public string
 * property added here becomes readable by its key. Setters, SetFieldValue and the binary members
 * do nothing.
 */
using System;
using System.Linq;
using CyviTor;
using Newtonsoft.Json.Linq;

namespace EGooglePeopleReplicator
{
    /// <summary>
    /// One person of the People API as a contact. Its public properties are the keys that
    /// GetConfigurationData lists, and GetFieldValue(key) gives that property. Phone numbers and
    /// postal addresses are taken by their type; writes are ignored.
    /// </summary>
    public class EGooglePeopleContact : IECOMContact
    {
        /// <summary>
        /// The parsed person from one result page. It is held by reference and is only ever read.
        /// </summary>
        private readonly JObject _person;

        /// <summary>
        /// The person must not be null, because every path-based getter dereferences it on first
        /// access.
        /// </summary>
        internal EGooglePeopleContact(JObject person)
        {
            _person = person;
        }

        /// <summary>
        /// Resolves a Json.NET path such as "names[0].displayName" and casts the token to string. A
        /// missing list, index or property gives a null token and so a null result, not an
        /// exception, and a numeric value comes back as its text.
        /// </summary>
        private string Value(string sPath)
        {
            return (string)_person.SelectToken(sPath);
        }

        /// <summary>
        /// The nth entry of that list whose type is sType, its value or the named field
        /// </summary>
        private string Typed(string sList, string sType, int nIndex, string sField = "value")
        {
            // Keeps the entries of that list in document order whose "type" equals sType. Entries
            // without a type never match, and a missing list makes entries null. Example:
            // phoneNumbers [home A, work B, work C] with sType "work" keeps [B, C].
            var entries = (_person[sList] as JArray)?.Where(e => (string)e["type"] == sType);
            // In that example, index 1 picks C. An index past the filtered count gives null
            // through ElementAtOrDefault, and so does a matching entry that lacks the requested
            // field.
            return (string)entries?.ElementAtOrDefault(nIndex)?[sField];
        }

        public string GetFieldValue(string bstrKey)
        {
            // Matches a public property by exact, case-sensitive name, so "PhoneMobile" works but
            // "phonemobile" or an unknown key yields an empty string. A property whose value is
            // null also becomes an empty string here, even though the property itself returns
            // null. A null key makes Type.GetProperty throw.
            return typeof(EGooglePeopleContact).GetProperty(bstrKey)?.GetValue(this) as string ?? string.Empty;
        }

        /// <summary>
        /// Writes are dropped, because the contact is only a view of the fetched person.
        /// </summary>
        public void SetFieldValue(string bstrKey, string bstrValue)
        {
        }

        /// <summary>
        /// No binary field is served: every key gets null.
        /// </summary>
        public object GetBinaryFieldValue(string bstrKey)
        {
            return null;
        }

        public void SetBinaryFieldValue(string bstrKey, object varValue)
        {
        }

        /// <summary>
        /// These three identifiers are replicator constants, the same for every contact.
        /// </summary>
        public string DatabaseName { get => EStatics.DATABASENAME; set { } }
        public string EntryIDDB { get => EStatics.DB_ID; set { } }
        public string EntryIDStore { get => EStatics.ENTRYIDSTORE; set { } }
        /// <summary>
        /// The People API resourceName, of the form "people/...", as the service returns it.
        /// </summary>
        public string EntryID { get => Value("resourceName"); set { } }
        /// <summary>
        /// Names and organisations come only from the first entry of each list; any further entries
        /// are not exposed.
        /// </summary>
        public string DisplayName { get => Value("names[0].displayName"); set { } }
        public string FirstName { get => Value("names[0].givenName"); set { } }
        public string LastName { get => Value("names[0].familyName"); set { } }
        public string JobTitle { get => Value("organizations[0].title"); set { } }
        public string Company { get => Value("organizations[0].name"); set { } }
        public string Department { get => Value("organizations[0].department"); set { } }
        public string OfficeRoomNumber { get => Value("locations[0].value"); set { } }
        public string CustomerID { get => Value("externalIds[0].value"); set { } }
        /// <summary>
        /// Addresses are chosen by type, not by position. The first address typed "work" feeds all
        /// five business fields, so the parts always come from one entry. An address with any other
        /// type matches none of the three groups.
        /// </summary>
        public string BusinessAddressStreet { get => Typed("addresses", "work", 0, "streetAddress"); set { } }
        public string BusinessAddressPostalCode { get => Typed("addresses", "work", 0, "postalCode"); set { } }
        public string BusinessAddressCity { get => Typed("addresses", "work", 0, "city"); set { } }
        public string BusinessAddressState { get => Typed("addresses", "work", 0, "region"); set { } }
        public string BusinessAddressCountry { get => Typed("addresses", "work", 0, "country"); set { } }
        public string PrivateAddressStreet { get => Typed("addresses", "home", 0, "streetAddress"); set { } }
        public string PrivateAddressPostalCode { get => Typed("addresses", "home", 0, "postalCode"); set { } }
        public string PrivateAddressCity { get => Typed("addresses", "home", 0, "city"); set { } }
        public string PrivateAddressState { get => Typed("addresses", "home", 0, "region"); set { } }
        public string PrivateAddressCountry { get => Typed("addresses", "home", 0, "country"); set { } }
        public string OtherAddressStreet { get => Typed("addresses", "other", 0, "streetAddress"); set { } }
        public string OtherAddressPostalCode { get => Typed("addresses", "other", 0, "postalCode"); set { } }
        public string OtherAddressCity { get => Typed("addresses", "other", 0, "city"); set { } }
        public string OtherAddressState { get => Typed("addresses", "other", 0, "region"); set { } }
        public string OtherAddressCountry { get => Typed("addresses", "other", 0, "country"); set { } }
        /// <summary>
        /// Email addresses go by position whatever their type, so EMail3 is null when the person
        /// has fewer than three.
        /// </summary>
        public string EMail { get => Value("emailAddresses[0].value"); set { } }
        public string EMail2 { get => Value("emailAddresses[1].value"); set { } }
        public string EMail3 { get => Value("emailAddresses[2].value"); set { } }
        public string SIPAddress { get => Value("sipAddresses[0].value"); set { } }
        public string WebPageURL { get => Value("urls[0].value"); set { } }
        /// <summary>
        /// Phone numbers go by type. The second work number is index 1 of the work-filtered list,
        /// not of the whole list.
        /// </summary>
        public string PhoneBusiness { get => Typed("phoneNumbers", "work", 0); set { } }
        public string PhoneBusiness2 { get => Typed("phoneNumbers", "work", 1); set { } }
        public string CompanyMainTelephoneNumber { get => Typed("phoneNumbers", "main", 0); set { } }
        public string AssistantTelephoneNumber { get => Typed("phoneNumbers", "assistant", 0); set { } }
        public string PhoneHome { get => Typed("phoneNumbers", "home", 0); set { } }
        public string PhoneHome2 { get => Typed("phoneNumbers", "home", 1); set { } }
        /// <summary>
        /// A JSONPath filter picks the number whose metadata has primary true. Without such an
        /// entry the result is null.
        /// </summary>
        public string PrimaryTelephoneNumber { get => Value("phoneNumbers[?(@.metadata.primary == true)].value"); set { } }
        public string PhoneMobile { get => Typed("phoneNumbers", "mobile", 0); set { } }
        public string CarTelephoneNumber { get => Typed("phoneNumbers", "car", 0); set { } }
        public string RadioTelephoneNumber { get => Typed("phoneNumbers", "radio", 0); set { } }
        public string PagerTelephoneNumber { get => Typed("phoneNumbers", "pager", 0); set { } }
        public string OtherTelephoneNumber { get => Typed("phoneNumbers", "other", 0); set { } }
        public string CallbackTelephoneNumber { get => Typed("phoneNumbers", "callback", 0); set { } }
        public string ISDNTelephoneNumber { get => Typed("phoneNumbers", "isdn", 0); set { } }
        /// <summary>
        /// The type strings must match the API's spelling exactly, as with "ttyTdd" here and
        /// "workFax" below; any other spelling yields null.
        /// </summary>
        public string TTYTTDTelephoneNumber { get => Typed("phoneNumbers", "ttyTdd", 0); set { } }
        public string FaxBusiness { get => Typed("phoneNumbers", "workFax", 0); set { } }
        public string FaxHome { get => Typed("phoneNumbers", "homeFax", 0); set { } }
        public string Body { get => Value("biographies[0].value"); set { } }
        /// <summary>
        /// The id of the first metadata source of the person.
        /// </summary>
        public string DirectWebLink { get => Value("metadata.sources[0].id"); set { } }
        /// <summary>
        /// Always null, so GetFieldValue reports an empty string for this key.
        /// </summary>
        public string CtiServerUserName { get => null; set { } }
    }
}
