using CyviTor;

using Newtonsoft.Json.Linq;

using System;

namespace Jallavik.Directory.GraphContactServerLib
{
  /// <summary>
  /// Class GraphContact
  ///
  /// One contact or user as Graph returns it, with its photo (the base64 body of its $batch
  /// response, or null). Data is read by key through GetFieldValue; the named properties are
  /// not filled from the JSON.
  /// </summary>
  internal class GraphContact : IECOMContact
  {
    private JObject _jContact;
    private string _photo;

    internal GraphContact(JObject jContact, string photo)
    {
      _jContact = jContact;
      _photo = photo;
    }

    /// <summary>
    /// The value at the key, which may be a path such as "emailAddresses[0].address"; a missing
    /// value gives an empty string.
    /// </summary>
    public string GetFieldValue(string bstrKey)
    {
      JToken jValue = _jContact.SelectToken(bstrKey);
      return jValue?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// "jpegPhoto" gives the photo's bytes, or null without a photo.
    /// </summary>
    public object GetBinaryFieldValue(string bstrKey)
    {
      if (bstrKey == "jpegPhoto" && _photo != null)
        return Convert.FromBase64String(_photo);
      return null;
    }

    /// <summary>
    /// Writes are ignored; the contact cannot be changed through this class.
    /// </summary>
    public void SetFieldValue(string bstrKey, string bstrValue)
    {
    }

    public void SetBinaryFieldValue(string bstrKey, object varValue)
    {
    }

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
  }
}
