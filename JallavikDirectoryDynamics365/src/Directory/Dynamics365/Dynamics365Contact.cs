/*
 * Presents one Dynamics 365 record, taken from a page of Web API JSON, through the IECOMContact
 * interface. Data is read by JSON attribute name: GetFieldValue returns an attribute's text, and
 * GetBinaryFieldValue turns the base64 entityimage attribute into bytes. Both setters and every
 * named property throw NotImplementedException when used, so callers have to go through the two
 * getters. Dynamics365Contacts creates one of these for each record it hands out.
 */
using System;
using CyviTor;

using Newtonsoft.Json.Linq;

namespace Jallavik.Directory.Dynamics365
{
    /// <summary>
    /// InteropForms.IECOMContact
    /// </summary>
    class Dynamics365Contact : JObject, IECOMContact
    {
        /// <summary>
        /// Builds the wrapper through JObject's constructor from the page entry, so the base
        /// indexer used by both getters finds the record's top-level attributes by name.
        /// </summary>
        public Dynamics365Contact(JObject jContact) : base(jContact)
        {
        }

        /// <summary>
        /// Returns the attribute's text for a key that must match the JSON property name exactly,
        /// because the JObject indexer compares names case-sensitively.
        /// </summary>
        public string GetFieldValue(string bstrKey)
        {
            var jToken = base[bstrKey];
            // A key with no property gives null from the indexer and ends as an empty string, so a
            // missing attribute and an empty one look the same to the caller.
            if (jToken != null)
            {
                // A JSON null value also yields an empty string here, because a null JValue prints
                // as empty; a nested object or array comes back as its indented JSON text.
                return jToken.ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// Serves photo data only: the keys jpegPhoto and entityimage both read the entityimage
        /// attribute, which the Web API sends as base64 and which is in the response when the query
        /// selects it (see GetFirstLink with PhotoUse). Any other key, or a record without that
        /// attribute, gives null.
        /// </summary>
        public object GetBinaryFieldValue(string bstrKey)
        {
            if (bstrKey == "jpegPhoto" || bstrKey == "entityimage")
            {
                var jToken = base["entityimage"];
                if (jToken != null)
                {
                    // An attribute holding JSON null has empty text and decodes to an empty byte
                    // array rather than null; text that is not valid base64 throws FormatException
                    // out of this call.
                    return Convert.FromBase64String(jToken.ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Writing back is not supported: both setters throw, so the object serves only as a read
        /// view of the downloaded record.
        /// </summary>
        public void SetFieldValue(string bstrKey, string bstrValue) { throw new NotImplementedException(); }
        public void SetBinaryFieldValue(string bstrKey, object varValue) { throw new NotImplementedException(); }

        /// <summary>
        /// These store and identity properties throw on get and set, so any identifier has to be
        /// read as a raw attribute through GetFieldValue.
        /// </summary>
        public string DatabaseName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string EntryIDDB {get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string EntryIDStore { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string EntryID { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        /// <summary>
        /// Reading any of the typed contact properties from here to the end throws as well; this
        /// class holds no mapping from Dynamics attribute names to these fields, so a consumer must
        /// request attributes by their JSON names.
        /// </summary>
        public string DisplayName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string FirstName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string LastName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string JobTitle { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Company { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Department { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string OfficeRoomNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string CustomerID { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public string BusinessAddressStreet { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string BusinessAddressPostalCode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string BusinessAddressCity { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string BusinessAddressState { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string BusinessAddressCountry { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public string PrivateAddressStreet { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string PrivateAddressPostalCode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string PrivateAddressCity { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string PrivateAddressState { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string PrivateAddressCountry { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public string OtherAddressStreet { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string OtherAddressPostalCode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string OtherAddressCity { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string OtherAddressState { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string OtherAddressCountry { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public string EMail { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string EMail2 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string EMail3 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string SIPAddress { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string WebPageURL { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public string PhoneBusiness { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string PhoneBusiness2 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string CompanyMainTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string AssistantTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public string PhoneHome { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string PhoneHome2 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string PrimaryTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public string PhoneMobile { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string CarTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string RadioTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string PagerTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string OtherTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string CallbackTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string ISDNTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string TTYTTDTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string FaxBusiness { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string FaxHome { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public string Body { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string DirectWebLink { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string CtiServerUserName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    }
}
