using System;
using CyviTor;
using Microsoft.Xrm.Sdk;
using NLog;

namespace MSCRMCustomerLib
{
    /// <summary>
    /// Read-only contact view over a CRM entity; most named contact properties are fixed empty
    /// strings.
    /// </summary>
    internal class MSCRMEntity : IECOMContact
    {
        private static Logger m_Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stays null for mockups; members that read it throw a NullReferenceException in that
        /// case.
        /// </summary>
        private Entity _entity;

        /// <summary>
        /// Default Construct, used to create Mockups
        /// </summary>
        public MSCRMEntity()
        {
            _entity = null;
        }

        /// <summary>
        /// Construct this class
        /// </summary>
        public MSCRMEntity(Entity entity)
        {
            _entity = entity;
        }


        /// <summary>
        /// Get Binary field value
        /// </summary>
        public object GetBinaryFieldValue(string bstrKey)
        {
            // The directory key "jpegPhoto" maps to the CRM image attribute "entityimage".
            if (bstrKey == "jpegPhoto") bstrKey = "entityimage";
            // Only raw byte arrays are returned; any other attribute type gives null.
            if (_entity.Contains(bstrKey) && (_entity.Attributes[bstrKey].GetType().FullName.ToLower() == "system.byte[]"))
            {
                return _entity.GetAttributeValue<byte[]>(bstrKey);
            }

            return null;
        }

        /// <summary>
        /// Get the value of a field as a string
        /// </summary>
        /// <param name="bstrKey">REQUIRED: The key of the field</param>
        /// <returns>A string containing the value of the field</returns>
        public string GetFieldValue(string bstrKey)
        {
            // Conversion errors are logged and turned into an empty string, so callers never see
            // them.
            try
            {
                if (_entity.Contains(bstrKey))
                    return GetFieldValue(_entity, bstrKey);
                else
                    return string.Empty;
            }
            catch (Exception e)
            {
                m_Log.Error(e);
                System.Diagnostics.Trace.WriteLine(e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Get the value of a field as a string
        /// </summary>
        public string GetFieldValue(Entity entity, string sKey)
        {
            object obj;

            // Switches on the lower-cased full type name, so only the exact types listed here are
            // converted.
            switch (entity.Attributes[sKey].GetType().FullName.ToLower())
            {
                case "system.string":
                    return entity.GetAttributeValue<string>(sKey);

                case "system.guid":
                    Guid guid = entity.GetAttributeValue<Guid>(sKey);
                    return guid.ToString();

                case "system.boolean":
                    bool b = entity.GetAttributeValue<bool>(sKey);
                    return b.ToString();

                case "system.int32":
                    int i = entity.GetAttributeValue<int>(sKey);
                    return i.ToString();

                case "system.double":
                    double d = entity.GetAttributeValue<double>(sKey);
                    return d.ToString();

                case "system.decimal":
                    decimal m = entity.GetAttributeValue<decimal>(sKey);
                    return m.ToString();

                // Uses the current culture's format and the value's own kind; no time-zone
                // conversion is done.
                case "system.datetime":
                    return entity.GetAttributeValue<DateTime>(sKey).ToString();

                // Aliased values come from linked entities in a query and are unwrapped before
                // conversion.
                case "microsoft.xrm.sdk.aliasedvalue":
                    obj = entity.GetAttributeValue<AliasedValue>(sKey).Value;

                    if (obj.GetType() == typeof(OptionSetValue))
                        return ((OptionSetValue)obj).Value.ToString();
                    else if (obj.GetType() == typeof(EntityReference))
                    {
                        // Prefers the display name, then the logical name, then the Id, e.g. a
                        // reference with no name gives its entity type.
                        if (((EntityReference)obj).Name != null)
                            return ((EntityReference)obj).Name;
                        else if (((EntityReference)obj).LogicalName != null)
                            return ((EntityReference)obj).LogicalName;
                        else
                            return ((EntityReference)obj).Id.ToString();
                    }
                    else
                        return  obj.ToString();


                // Returns the numeric option code, not its label.
                case "microsoft.xrm.sdk.optionsetvalue":
                    return entity.GetAttributeValue<OptionSetValue>(sKey).Value.ToString();

                case "microsoft.xrm.sdk.entityreference":
                    // Returns only the Id, unlike the aliased case, which prefers the name.
                    return entity.GetAttributeValue<EntityReference>(sKey).Id.ToString();
            }

            // Types not listed, such as money values, give an empty string.
            return string.Empty;
        }

        /// <summary>
        /// assistant phone number field
        /// </summary>
        public string AssistantTelephoneNumber
        {
            // Each fixed property reads as empty, and setting it throws because the view is
            // read-only.
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// body field
        /// </summary>
        public string Body
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Business address city field
        /// </summary>
        public string BusinessAddressCity
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Business address country field
        /// </summary>
        public string BusinessAddressCountry
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// business address postal code field
        /// </summary>
        public string BusinessAddressPostalCode
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Business address state field
        /// </summary>
        public string BusinessAddressState
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Business address street field
        /// </summary>
        public string BusinessAddressStreet
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Callback telephone number field
        /// </summary>
        public string CallbackTelephoneNumber
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Car telephone number field
        /// </summary>
        public string CarTelephoneNumber
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Company field
        /// </summary>
        public string Company
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Company main telephone number field
        /// </summary>
        public string CompanyMainTelephoneNumber
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// cti server user name
        /// </summary>
        public string CtiServerUserName
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Customer Id
        /// </summary>
        public string CustomerID
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// database name field
        /// </summary>
        public string DatabaseName
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Department field
        /// </summary>
        public string Department
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Direct web link field
        /// </summary>
        public string DirectWebLink
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Display name
        /// </summary>
        public string DisplayName
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// email address
        /// </summary>
        public string EMail
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// email address 2
        /// </summary>
        public string EMail2
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Email address 3
        /// </summary>
        public string EMail3
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Entry Id
        /// </summary>
        public string EntryID
        {
            // The only named property backed by the entity; it gives the record's Guid as text.
            get { return _entity.Id.ToString(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Entry Id DB
        /// </summary>
        public string EntryIDDB
        {
            get { return string.Empty; }
            set { throw new NotImplementedException();}
        }

        /// <summary>
        /// Entry Id Store
        /// </summary>
        public string EntryIDStore
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Fax business
        /// </summary>
        public string FaxBusiness
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Fax home
        /// </summary>
        public string FaxHome
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// First Name
        /// </summary>
        public string FirstName
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// ISDN telephone number
        /// </summary>
        public string ISDNTelephoneNumber
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Job Title
        /// </summary>
        public string JobTitle
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Last Name
        /// </summary>
        public string LastName
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Office room number
        /// </summary>
        public string OfficeRoomNumber
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Other address - city
        /// </summary>
        public string OtherAddressCity
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Other address - country
        /// </summary>
        public string OtherAddressCountry
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Other address - postal code
        /// </summary>
        public string OtherAddressPostalCode
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Other address - state
        /// </summary>
        public string OtherAddressState
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Other address - street
        /// </summary>
        public string OtherAddressStreet
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Other telephone number
        /// </summary>
        public string OtherTelephoneNumber
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Pager number
        /// </summary>
        public string PagerTelephoneNumber
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Business phone number
        /// </summary>
        public string PhoneBusiness
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Business phone number2
        /// </summary>
        public string PhoneBusiness2
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Home phone number1
        /// </summary>
        public string PhoneHome
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Home phone number2
        /// </summary>
        public string PhoneHome2
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Mobile phone number
        /// </summary>
        public string PhoneMobile
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Primary phone number
        /// </summary>
        public string PrimaryTelephoneNumber
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Private address - city
        /// </summary>
        public string PrivateAddressCity
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Private address - country
        /// </summary>
        public string PrivateAddressCountry
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Private address - postal code
        /// </summary>
        public string PrivateAddressPostalCode
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Private address - state
        /// </summary>
        public string PrivateAddressState
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Private address - street
        /// </summary>
        public string PrivateAddressStreet
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        ///  Radio telephone number
        /// </summary>
        public string RadioTelephoneNumber
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// SIP address field
        /// </summary>
        public string SIPAddress
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Set the value of a binary field
        /// </summary>
        /// <param name="bstrKey">REQUIRED: The key of the field</param>
        /// <param name="varValue">Binary value</param>
        public void SetBinaryFieldValue(string bstrKey, object varValue)
        {
            // Writes are not supported; the contact is read-only.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set the value of a field
        /// </summary>
        /// <param name="bstrKey">REQUIRED: The key of the field</param>
        /// <param name="bstrValue">String value</param>
        public void SetFieldValue(string bstrKey, string bstrValue)
        {
            throw new NotImplementedException();

        }

        /// <summary>
        /// TTY TTD phone number
        /// </summary>
        public string TTYTTDTelephoneNumber
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Web page URL
        /// </summary>
        public string WebPageURL
        {
            get { return string.Empty; }
            set { throw new NotImplementedException(); }
        }
     } // class
} // namespace
