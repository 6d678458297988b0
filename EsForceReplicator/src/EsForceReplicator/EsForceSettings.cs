/*
 * Holds the Salesforce connector's configuration as process-wide static properties filled from an
 * XML string. Init first sets pageSize to 500, sessionlength to 90 and limit to 0, then
 * ParseXmlSettings reads the root element's attributes and child elements over those defaults. The
 * AuthenticationType element picks one branch: either the Password fields or the OAuth fields are
 * read, and the other group keeps whatever it held before. Secret values pass through DecryptPass,
 * which decrypts only strings marked with a leading '$'. The proxy properties are not assigned
 * here.
 */
using System;
using System.Xml;

namespace EsForceReplicator
{
    /// <summary>
    /// Settings of the Salesforce connector for OAuth and Password authentication.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    static class EsForceSettings
    {
        /// <summary>
        /// Key passed to DecryptString for each '$'-prefixed secret in DecryptPass.
        /// </summary>
        internal static readonly string EREPLICATOR_GUID = Jallavik.Directory.Common.EREPLICATOR_PASSWORD_PHRASE;

        /// <summary>
        /// Salesforce OAuth token endpoint - <see href="https://login.salesforce.com/services/oauth2/token"/>
        /// </summary>
        internal static readonly string TOKEN_URL = "https://login.salesforce.com/services/oauth2/token";

        /// <summary>
        /// Output HTTP and stream operation timeout settings
        /// </summary>
        internal static readonly int HTTP_TIMEOUT_SECONDS = 10;

        #region Proxy settings
        public static bool ProxyUse { get; set; }
        public static string ProxySvr { get; set; }
        public static string ProxyByP { get; set; }
        public static string ProxyUsr { get; set; }
        public static string ProxyPwd { get; set; }
        #endregion
        #region OAuth settings
        public static string OAuthClientID { get; set; }
        public static string OAuthClientSecret { get; set; }
        public static string OAuthEmail { get; set; }
        public static string OAuthPassword { get; set; }
        /// <summary>
        /// ParseXmlSettings overwrites this default on every call.
        /// </summary>
        public static eAuthenticationType AuthType { get; set; } = eAuthenticationType.OAuth;
        /// <summary>
        /// <para>A custom API path can be used to connect to a specific release of Salesforce.  </para>
        /// <para>Path expamles: "/services/Soap/u/64.0" or "/services/Soap/u/62.0"</para>
        /// </summary>
        public static string OAuthApiPath { get; set; } = "/services/Soap/u/64.0";
        /// <summary>
        /// <para>Endpoint URL for the SOAP API</para>
        /// </summary>
        public static string host { get; set; } = "https://login.salesforce.com/services/Soap/u/62.0";
        #endregion
        #region Other settings
        public static int pageSize { get; set; }
        /// <summary>
        /// Stays at the value Init set unless limitresults parses to a positive number.
        /// </summary>
        public static int limit { get; set; }
        public static int sessionlength { get; set; }
        public static int logLevel { get; set; }
        public static string logPath { get; set; }
        public static string queryobject { get; set; }
        #endregion
        #region Password auth settings
        public static string PasswEmail { get; set; }
        public static string PasswUrl { get; set; }
        public static string PasswToken { get; set; }
        #endregion

        /// <summary>
        /// Defaults are assigned before parsing because ParseXmlSettings changes limit only for a
        /// positive limitresults and never reads pageSize or sessionlength. Malformed XML makes
        /// LoadXml throw after these defaults are already set.
        /// </summary>
        public static void Init(string sXmlSettings)
        {
            pageSize = 500;
            sessionlength = 90;
            limit = 0;
            ParseXmlSettings(sXmlSettings);
        }

        /// <summary>
        /// Returns an empty string for null or empty input. A value starting with '$' is decrypted
        /// whole, '$' included, with EREPLICATOR_GUID. Anything else comes back unchanged, so
        /// "secret" returns "secret".
        /// </summary>
        private static String DecryptPass(String sInput)
        {
            string sRet = string.Empty;
            if (string.IsNullOrEmpty(sInput))
                return sRet;

            if (sInput[0] == '$')
            {
                sRet = Jallavik.Shared.Common.Crypto.ECryptoManager.DecryptString(sInput, EREPLICATOR_GUID);
            }
            else
            {
                sRet = sInput;
            }
            return sRet;
        }

        private static void ParseXmlSettings(string sXmlSettings)
        {
            XmlDocument xdoc = new XmlDocument();
            // With no resolver, the parser does not fetch external DTDs or entities that the
            // settings text refers to.
            xdoc.XmlResolver = null;
            xdoc.LoadXml(sXmlSettings);
            XmlElement xrootElement = xdoc.DocumentElement;

            string sPath = xrootElement.GetAttribute("logpath");
            // GetAttribute returns an empty string for a missing attribute, so logPath is never
            // null.
            logPath = string.IsNullOrEmpty(sPath) ? string.Empty : sPath.Trim();
            int llvl = 4;
            // TryParse sets llvl to 0 on failure, so the fallback of 4 is reassigned for a missing
            // or non-numeric loglevel.
            if (!Int32.TryParse(xrootElement.GetAttribute("loglevel"), out llvl))
                llvl = 4;
            logLevel = llvl;

            int iRes = 0;
            // Zero, negative or unparsable values leave limit unchanged.
            if (Int32.TryParse(xrootElement.GetAttribute("limitresults"), out iRes) && iRes > 0)
                limit = iRes;

            int i;
            // A missing element gives null InnerText, TryParse fails and i is 0.
            Int32.TryParse(xrootElement.SelectSingleNode("AuthenticationType")?.InnerText, out i);

            // Only the value 1 selects OAuth; 0, 2 or a missing element all select Password.
            AuthType = i == 1 ? eAuthenticationType.OAuth : eAuthenticationType.Password;

            if (AuthType == eAuthenticationType.Password)
            {
                PasswEmail = xrootElement.SelectSingleNode("PasswEmail")?.InnerText;
                PasswUrl = xrootElement.SelectSingleNode("PasswUrl")?.InnerText;
                // The password login goes to PasswUrl; without one the default stays.
                host = string.IsNullOrEmpty(PasswUrl) ? host : PasswUrl;
                // Because of DecryptPass, a missing PasswToken element yields an empty string,
                // while PasswEmail and PasswUrl become null.
                PasswToken = DecryptPass(xrootElement.SelectSingleNode("PasswToken")?.InnerText);
            }
            else
            {
                OAuthClientID = xrootElement.SelectSingleNode("OAuthClientID")?.InnerText;
                OAuthClientSecret = DecryptPass(xrootElement.SelectSingleNode("OAuthClientSecret")?.InnerText);
                OAuthEmail = xrootElement.SelectSingleNode("OAuthEmail")?.InnerText;
                OAuthPassword = DecryptPass(xrootElement.SelectSingleNode("OAuthPassword")?.InnerText);
                // The ?? keeps the default only when the element is absent; an empty element sets
                // an empty path.
                OAuthApiPath = xrootElement.SelectSingleNode("OAuthApiPath")?.InnerText ?? OAuthApiPath;
            }

            // Read for both authentication types; null when the Object element is absent.
            queryobject = xrootElement.SelectSingleNode("Object")?.InnerText;
        }
    }
}
