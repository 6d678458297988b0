/*
 * Holds process-wide connection settings in static members and fills most of them from an XML
 * document whose root element is authentication. GetUserData reads each value by XPath through
 * GetInnerText, which turns a missing node into an empty string. It then parses numbers and flags
 * with fallbacks, decrypts a marked password and copies it into a SecureString.
 * Service.ConnectToService later reads these members, so GetUserData has to run before a
 * connection is made.
 */
namespace EWSReplicator
{
    using System;
    using System.Net;
    using System.Security;
    using System.Xml;
    using Microsoft.Exchange.WebServices.Data;
    using Jallavik.Directory;
    using Jallavik.Shared.Common.Crypto;

    internal static class EWSSettings
    {
        /// <summary>
        /// Key passed to ECryptoManager.DecryptString when the configured password is stored in
        /// encrypted form.
        /// </summary>
        internal static readonly string EREPLICATOR_GUID = Common.EREPLICATOR_PASSWORD_PHRASE;
        private static ExchangeVersion exVersion;
        public static ExchangeVersion GetExVersion()
        {
            return exVersion;
        }

        public static void SetExVersion(ExchangeVersion version)
        {
            exVersion = version;
        }

        /// <summary>
        /// Every value is assigned again on each call, even when its node is missing. Only the URI
        /// and the password keep their previous value when their node is absent or empty. So a
        /// second call with no uri element leaves an earlier AutodiscoverUrl in place, and
        /// ConnectToService then skips autodiscovery.
        /// </summary>
        public static void GetUserData(string sXml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(sXml);
                string url = GetInnerText(xmlDoc, "/authentication/uri");
                if (url.Length > 0)
                {
                    // new Uri throws UriFormatException on a relative or malformed value; that is
                    // not an XmlException, so it leaves this method as it is rather than being
                    // rewrapped below.
                    AutodiscoverUrl = new Uri(url);
                }
                FolderID = GetInnerText(xmlDoc, "/authentication/folderid");
                string sub = GetInnerText(xmlDoc, "/authentication/folderid/@subtree");
                int tmp = 0;
                // Any integer other than zero turns the flag on: subtree="2" gives true, while
                // "yes" or a missing attribute fails to parse and gives false.
                if (int.TryParse(sub, out tmp))
                {
                    Subtree = tmp != 0;
                }
                else
                {
                    Subtree = false;
                }
                EmailAddress = GetInnerText(xmlDoc, "/authentication/username");
                SecProtoType = GetSecurityType(GetInnerText(xmlDoc, "/authentication/SecProtoType"));
                string pswd = GetInnerText(xmlDoc, "/authentication/password");
                string pwdDec = pswd;
                // A leading '$' marks an encrypted password; anything else is used as plain text.
                if (pswd.Length > 0 && pswd[0] == '$')
                {
                    pwdDec = ECryptoManager.DecryptString(pswd, EREPLICATOR_GUID);
                }
                // An empty result leaves Password as it was, which is null if no password was ever
                // loaded.
                if (pwdDec.Length > 0)
                {
                    // The existing SecureString is cleared and refilled rather than replaced, so
                    // anything already holding this instance sees the new characters.
                    if (Password != null)
                    {
                        Password.Clear();
                    }
                    else
                    {
                        Password = new SecureString();
                    }
                    for (int i = 0; i < pwdDec.Length; i++)
                    {
                        Password.AppendChar(pwdDec[i]);
                    }
                }
                string logging = GetInnerText(xmlDoc, "/authentication/logging/@level");
                // A missing or non-numeric level attribute gives log level 0.
                if (int.TryParse(logging, out tmp))
                {
                    LogLevel = tmp;
                }
                else
                {
                    LogLevel = 0;
                }
                LogPath = GetInnerText(xmlDoc, "/authentication/logging/@path");
                string sshow = GetInnerText(xmlDoc, "/authentication/logging/@showhidden");
                if (int.TryParse(sshow, out tmp))
                {
                    ShowHiddenFolders = tmp != 0;
                }
                else
                {
                    ShowHiddenFolders = false;
                }
            }
            catch (XmlException xmlEx)
            {
                // Only the message is carried over; the XmlException type and its stack trace are
                // not passed on.
                throw new Exception(xmlEx.Message);
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive; an empty, missing or unrecognised name such as
        /// "tls11" falls to the default Tls12.
        /// </summary>
        private static SecurityProtocolType GetSecurityType(string sType)
        {
            switch (sType)
            {
                case "SystemDefault":
                    return SecurityProtocolType.SystemDefault;
                case "Ssl3":
                    return SecurityProtocolType.Ssl3;
                case "Tls":
                    return SecurityProtocolType.Tls;
                case "Tls11":
                    return SecurityProtocolType.Tls11;
                case "Tls13":
                    return SecurityProtocolType.Tls13;
                default:
                    return SecurityProtocolType.Tls12;
            }
        }

        private static string DeNull(string s)
        {
            if (s == null)
                return "";
            return s;
        }
        /// <summary>
        /// An XPath ending in an attribute step selects the attribute node, whose InnerText is the
        /// attribute value; a missing node yields an empty string, never null.
        /// </summary>
        private static string GetInnerText(XmlDocument xmlDoc, string xPath)
        {
            XmlNode tmp = xmlDoc.SelectSingleNode(xPath);
            if (tmp != null)
            {
                return DeNull(tmp.InnerText);
            }
            return "";
        }
        public static string EmailAddress { get; set; }
        public static SecureString Password { get; set; }
        public static Uri AutodiscoverUrl { get; set; }
        public static string FolderID { get; set; }
        public static bool Subtree { get; set; }
        public static bool ShowHiddenFolders { get; set; }
        public static string LogPath { get; set; }
        public static int LogLevel { get; set; }
        public static SecurityProtocolType SecProtoType { get; set; }
        /// <summary>
        /// GetUserData leaves the Proxy members untouched; ConnectToService reads them only when
        /// ProxyUse is true, splitting ProxyByP on ';' into the bypass list.
        /// </summary>
        public static bool ProxyUse { get; set; }
        public static string ProxySvr { get; set; }
        public static string ProxyByP { get; set; }
        public static string ProxyUsr { get; set; }
        public static string ProxyPwd { get; set; }
    }
}
