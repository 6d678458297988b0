/*
 * Wraps one contact record, a dictionary that maps field names to string values, as an
 * IECOMContact the host can query by key. Reads go only to that dictionary. The store-reference
 * keys always come back empty, and so do absent keys and null values, so a caller never gets null
 * back.
 */
using CyviTor;
using System.Collections.Generic;
using System.Dynamic;

namespace Jallavik.Directory.Domino
{
    class EDominoContact : IECOMContact
    {
        /// <summary>
        /// The dictionary passed to the constructor is held by reference, not copied, so later
        /// changes to it show through GetFieldValue; it may also be null.
        /// </summary>
        Dictionary<string, string> _record;
        public EDominoContact(Dictionary<string, string> record) { _record = record;  }
        /// <summary>
        /// The three store-reference keys are checked first, and only then the record. Example:
        /// with {"mail": "a@b", "fax": null}, "mail" gives "a@b", while "fax", "phone" and
        /// "StoreID" all give an empty string. Key matching follows the comparer of the dictionary
        /// that was passed in.
        /// </summary>
        public string GetFieldValue(string bstrKey)
        {
            if( bstrKey == "DatabaseID" || bstrKey == "entryIDStore" || bstrKey == "StoreID")
            {
                return string.Empty; // no internal store references
            }
            if(_record !=null && _record.ContainsKey(bstrKey))
            {
                if(_record[bstrKey]!=null)
                {
                   return _record[bstrKey];
                }
                return string.Empty;               
            }
            return string.Empty;
        }

        public void SetFieldValue(string bstrKey, string bstrValue)
        {
        }

        /// <summary>
        /// Plain auto-properties that hold whatever a caller assigns; nothing here fills them from
        /// the record, and GetFieldValue never reads them.
        /// </summary>
        public string DatabaseName { get; set; }
        public string EntryIDDB { get; set; }
        public string EntryIDStore { get; set; }
        public string EntryID { get; set; }
        public string DisplayName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string JobTitle { get; set; }
        public string Company { get; set; }
        public string Department { get; set; }
        public string OfficeRoomNumber { get; set; }
        public string CustomerID { get; set; }
        public string BusinessAddressStreet { get; set; }
        public string BusinessAddressPostalCode { get; set; }
        public string BusinessAddressCity { get; set; }
        public string BusinessAddressState { get; set; }
        public string BusinessAddressCountry { get; set; }
        public string PrivateAddressStreet { get; set; }
        public string PrivateAddressPostalCode { get; set; }
        public string PrivateAddressCity { get; set; }
        public string PrivateAddressState { get; set; }
        public string PrivateAddressCountry { get; set; }
        public string OtherAddressStreet { get; set; }
        public string OtherAddressPostalCode { get; set; }
        public string OtherAddressCity { get; set; }
        public string OtherAddressState { get; set; }
        public string OtherAddressCountry { get; set; }
        public string EMail { get; set; }
        public string EMail2 { get; set; }
        public string EMail3 { get; set; }
        public string SIPAddress { get; set; }
        public string WebPageURL { get; set; }
        public string PhoneBusiness { get; set; }
        public string PhoneBusiness2 { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string AssistantTelephoneNumber { get; set; }
        public string PhoneHome { get; set; }
        public string PhoneHome2 { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string PhoneMobile { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string PagerTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string ISDNTelephoneNumber { get; set; }
        public string TTYTTDTelephoneNumber { get; set; }
        public string FaxBusiness { get; set; }
        public string FaxHome { get; set; }
        public string Body { get; set; }
        public string DirectWebLink { get; set; }
        public string CtiServerUserName { get; set; }

        /// <summary>
        /// This is an explicit implementation, so it can only be reached through an IECOMContact
        /// reference. Binary values are never available here, and the result is always null.
        /// </summary>
        object IECOMContact.GetBinaryFieldValue(string bstrKey)
        {
            return null;
        }

        public void SetBinaryFieldValue(string bstrKey, object varValue)
        {
        }
    }
}
