/*
 * Holds process-wide settings for the People API connection: fixed request values (the resource,
 * the field mask and the page size), proxy values set by the server, and the client id, user,
 * secret and token archive that InitSettings takes from the connection XML. InitSettings can also
 * override the process-wide TLS protocol from a registry value before it reads the XML nodes.
 */
using System;
using System.Net;
using System.Xml;
using Microsoft.Win32;

namespace EGooglePeopleReplicator
{
    static class EGooglePeopleSettings
    {
        /// <summary>
        /// One document is reused for every call; LoadXml replaces its content each time.
        /// </summary>
        private static XmlDocument xmlDoc = new XmlDocument();

        //https://people.googleapis.com/v1/people/me
        //https://people.googleapis.com/v1/people/me?personFields=addresses%2CageRanges%2Cbiographies%2Cbirthdays%2CcalendarUrls%2CclientData%2CcoverPhotos%2CemailAddresses%2Cevents%2CexternalIds%2Cgenders%2CimClients%2Cinterests%2Clocales%2Clocations%2Cmemberships%2Cmetadata%2CmiscKeywords%2Cnames%2Cnicknames%2Coccupations%2Corganizations%2CphoneNumbers%2Cphotos%2Crelations%2CsipAddresses%2Cskills%2Curls%2CuserDefined

        public static string Resource
        {
            get { return "people/me"; }
        }

        /// <summary>
        /// A comma-separated list of People API person fields with no spaces, sent as the field
        /// mask so each contact comes back with all of these fields.
        /// </summary>
        public static string PersonFields
        {
            get
            { 
                //https://developers.google.com/people/api/rest/v1/people#Person
                return "addresses," +
                        "ageRanges," +
                        "biographies," +
                        "birthdays," +
                        "calendarUrls," +
                        "clientData," +
                        "coverPhotos," +
                        "emailAddresses," +
                        "events," +
                        "externalIds," +
                        "genders," +
                        "imClients," +
                        "interests," +
                        "locales," +
                        "locations," +
                        "memberships," +
                        "metadata," +
                        "miscKeywords," +
                        "names," +
                        "nicknames," +
                        "occupations," +
                        "organizations," +
                        "phoneNumbers," +
                        "photos," +
                        "relations," +
                        "sipAddresses," +
                        "skills," +
                        "urls," +
                        "userDefined";
            }
        }

        /// <summary>
        /// Maximum length for retrieving all contacts.
        /// </summary>
        public static int PageSize
        {
            get { return 1000; }
        }

        public static bool ProxyUse { get; set; }

        public static string ProxySvr { get; set; }

        public static string ProxyByP { get; set; }

        public static string ProxyUsr { get; set; }

        public static string ProxyPwd { get; set; }

        /// <summary>
        /// These have private setters, so only InitSettings changes them. client_id comes from the
        /// argument, and the rest come from the XML.
        /// </summary>
        public static string client_id { get; private set; }

        public static string client_user { get; private set; }

        public static string client_secret { get; private set; }

        public static string authstore_archive { get; private set; }

        /// <summary>
        /// Returns true only when both the user name and the secret are non-empty. A missing node
        /// leaves whatever value an earlier call set, and a malformed string makes LoadXml throw
        /// XmlException to the caller.
        /// </summary>
        public static bool InitSettings(string sClientId, string sXmlUserPass)
        {
            client_id = sClientId;

            xmlDoc.LoadXml(sXmlUserPass);

            XmlElement xmlRoot = xmlDoc.DocumentElement;

            if (xmlRoot != null)
            {
                // The initial value is overwritten by TryParse, which accepts enum names or
                // comma-separated flags such as "Tls12, Tls13". ServicePointManager is changed
                // only when the registry value is a string that parses.
                SecurityProtocolType eProts = SecurityProtocolType.Tls13;
                using RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\jallavik\MetaDirectory\Diagnostic");
                // regKey is null when the key is absent, and the null-conditional access then
                // leaves oProts null. The using declaration disposes the key at the end of the
                // enclosing block.
                object oProts = regKey?.GetValue("SecurityProtocol");
                string sProts = oProts as string;
                if (sProts != null)
                {
                    if (Enum.TryParse(sProts, out eProts))
                    {
                        ServicePointManager.SecurityProtocol = eProts;
                        EGooglePeopleServer.SendProgressInfo(1, 1, ServicePointManager.SecurityProtocol + " configured.");
                    }
                    else
                    {
                        EGooglePeopleServer.SendProgressInfo(1, 1, "SecurityProtocol failed to parse: " + sProts);
                    }
                }

                // Reports the protocol actually in use, whether or not the registry changed it.
                EGooglePeopleServer.SendProgressInfo(1, 1, "Using: " + ServicePointManager.SecurityProtocol);

                // The XPath expressions are absolute, so the document's root element must be
                // GooglePeopleRoot for any value to be found.
                XmlNode userNameNode = xmlRoot.SelectSingleNode("/GooglePeopleRoot/SourceUserName");
                if (userNameNode != null)
                {
                    client_user = userNameNode.InnerText;
                }

                XmlNode secretNode = xmlRoot.SelectSingleNode("/GooglePeopleRoot/SourceUserPass");
                if (secretNode != null)
                {
                    client_secret = secretNode.InnerText;
                }

                XmlNode authstoreNode = xmlRoot.SelectSingleNode("/GooglePeopleRoot/GoogleAuthStore");
                if (authstoreNode != null)
                {
                    authstore_archive = authstoreNode.InnerText;
                }

                // This result decides whether OpenSourceDatabase goes on to authorization.
                return !(string.IsNullOrEmpty(client_user) || string.IsNullOrEmpty(client_secret));
            }
            else
            {
                return false;
            }
        }
    }
}
