/*
 * Presents one JSON item from an API page as a read-only contact for the COM host. GetFieldValue
 * resolves a key against the item, and the few mapped properties choose their key by import type.
 * Extensions use href, name and extensionNumber, while phone book entries use phonebookEntryId,
 * displayName and displayNumber. Every other property reads as null, and every setter and write
 * method throws NotImplementedException.
 */
using CyviTor;
using Newtonsoft.Json.Linq;
using System;

namespace NfonReplicator
{
    internal class NfonContact : IECOMContact
    {
        /// <summary>
        /// Holds one element of the page's items array. NfonContacts creates a new wrapper for each
        /// contact it hands out.
        /// </summary>
        private JToken jContact;
        /// <summary>
        /// Fixed at construction from NfonConfig.Type, so a later configuration change does not
        /// alter how this contact maps its fields.
        /// </summary>
        NfonConfig.ImportType iType;

        public NfonContact(JToken jEntry, NfonConfig.ImportType itype)
        {
            jContact = jEntry;
            iType = itype;
        }

        bool IsExt() => iType == NfonConfig.ImportType.EXTENSIONS;
        /// <summary>
        /// Performs one of three lookups. The key href reads the item's own href, and keys starting
        /// with links read the href under that path. Any other key searches the item's data array
        /// for an entry whose name equals the key and returns its value. A missing field gives an
        /// empty string, never null.
        /// </summary>
        public string GetFieldValue(string bstrKey)
        {
            JToken jFldValue = null;
            // For example, the key displayName builds data[?(@.name == 'displayName')].value, so
            // an item whose data holds {name: displayName, value: X} yields X. SelectToken throws
            // if the filter matches more than one entry.
            if (bstrKey == "href")
                jFldValue = jContact.SelectToken("href");
            else if (bstrKey.StartsWith("links", StringComparison.Ordinal))
                jFldValue = jContact.SelectToken(bstrKey + ".href");
            else
                jFldValue = jContact.SelectToken("data[?(@.name == '" + bstrKey + "')].value");

            return jFldValue?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Always throws, because this wrapper only reads the JSON.
        /// </summary>
        public void SetFieldValue(string bstrKey, string bstrValue)
        {
            throw new NotImplementedException();
        }
        #region IECOMContact implementation

        public object GetBinaryFieldValue(string bstrKey) => throw new NotImplementedException();

        public void SetBinaryFieldValue(string bstrKey, object varValue) => throw new NotImplementedException();

        /// <summary>
        /// Unmapped properties return null, while mapped ones return an empty string when the field
        /// is absent, so callers see two different "no value" results.
        /// </summary>
        public string DatabaseName { get => null; set { throw new NotImplementedException(); } }

        public string EntryIDDB { get => null; set { throw new NotImplementedException(); } }
        public string EntryIDStore { get => null; set { throw new NotImplementedException(); } }


        /// <summary>
        /// For extensions the item's href doubles as the entry ID, while phone book entries use
        /// their phonebookEntryId field.
        /// </summary>
        public string EntryID { get => IsExt() ? GetFieldValue("href") : GetFieldValue("phonebookEntryId"); set { throw new NotImplementedException(); } }
        /// <summary>
        /// Extension items carry the field name, and phone book items carry displayName.
        /// </summary>
        public string DisplayName { get => IsExt() ? GetFieldValue("name") : GetFieldValue("displayName"); set { throw new NotImplementedException(); } }
        public string FirstName { get => null; set { throw new NotImplementedException(); } }
        public string LastName { get => null; set { throw new NotImplementedException(); } }

        public string JobTitle { get => null; set { throw new NotImplementedException(); } }
        public string Company { get => null; set { throw new NotImplementedException(); } }
        public string Department { get => null; set { throw new NotImplementedException(); } }
        public string OfficeRoomNumber { get => null; set { throw new NotImplementedException(); } }
        public string CustomerID { get => null; set { throw new NotImplementedException(); } }




        public string BusinessAddressStreet { get => null; set { throw new NotImplementedException(); } }
        public string BusinessAddressPostalCode { get => null; set { throw new NotImplementedException(); } }
        public string BusinessAddressCity { get => null; set { throw new NotImplementedException(); } }
        public string BusinessAddressState { get => null; set { throw new NotImplementedException(); } }
        public string BusinessAddressCountry { get => null; set { throw new NotImplementedException(); } }
        
        public string PrivateAddressStreet { get => null; set { throw new NotImplementedException(); } }
        public string PrivateAddressPostalCode { get => null; set { throw new NotImplementedException(); } }
        public string PrivateAddressCity { get => null; set { throw new NotImplementedException(); } }
        public string PrivateAddressState { get => null; set { throw new NotImplementedException(); } }
        public string PrivateAddressCountry { get => null; set { throw new NotImplementedException(); } }

        public string OtherAddressStreet { get => null; set { throw new NotImplementedException(); } }
        public string OtherAddressPostalCode { get => null; set { throw new NotImplementedException(); } }
        public string OtherAddressCity { get => null; set { throw new NotImplementedException(); } }
        public string OtherAddressState { get => null; set { throw new NotImplementedException(); } }
        public string OtherAddressCountry { get => null; set { throw new NotImplementedException(); } }





        public string EMail { get => null; set { throw new NotImplementedException(); } }
        public string EMail2 { get => null; set { throw new NotImplementedException(); } }
        public string EMail3 { get => null; set { throw new NotImplementedException(); } }
        public string SIPAddress { get => null; set { throw new NotImplementedException(); } }
        public string WebPageURL { get => null; set { throw new NotImplementedException(); } }




        public string PhoneBusiness { get => null; set { throw new NotImplementedException(); } }
        public string PhoneBusiness2 { get => null; set { throw new NotImplementedException(); } }
        public string CompanyMainTelephoneNumber { get => null; set { throw new NotImplementedException(); } }
        public string AssistantTelephoneNumber { get => null; set { throw new NotImplementedException(); } }
        public string PhoneHome { get => null; set { throw new NotImplementedException(); } }
        public string PhoneHome2 { get => null; set { throw new NotImplementedException(); } }
        /// <summary>
        /// This is the only phone number mapped: extensionNumber for extensions and displayNumber
        /// for phone book entries. Every other phone and fax property is null.
        /// </summary>
        public string PrimaryTelephoneNumber { get => IsExt() ? GetFieldValue("extensionNumber") : GetFieldValue("displayNumber"); set { throw new NotImplementedException(); } }
        public string PhoneMobile { get => null; set { throw new NotImplementedException(); } }
        public string CarTelephoneNumber { get => null; set { throw new NotImplementedException(); } }
        public string RadioTelephoneNumber { get => null; set { throw new NotImplementedException(); } }
        public string PagerTelephoneNumber { get => null; set { throw new NotImplementedException(); } }
        public string OtherTelephoneNumber { get => null; set { throw new NotImplementedException(); } }
        public string CallbackTelephoneNumber { get => null; set { throw new NotImplementedException(); } }
        public string ISDNTelephoneNumber { get => null; set { throw new NotImplementedException(); } }
        public string TTYTTDTelephoneNumber { get => null; set { throw new NotImplementedException(); } }

        public string FaxBusiness { get => null; set { throw new NotImplementedException(); } }
        public string FaxHome { get => null; set { throw new NotImplementedException(); } }

        public string Body{ get => null; set { throw new NotImplementedException(); } }

        /// <summary>
        /// Reads href whatever the import type, so for extensions it equals EntryID.
        /// </summary>
        public string DirectWebLink { get => GetFieldValue("href"); set { throw new NotImplementedException(); } }

        public string CtiServerUserName { get => null; set { throw new NotImplementedException(); } }
        #endregion

    }
}
