using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace Jallavik.Directory.Domino
{
    /// <summary>
    /// Process-wide settings store shared by the configuration front end and the replication
    /// service.
    /// </summary>
    internal static class EDominoSettings
    {
        // Verify individual guid sequence for decryption key creation, this must be identical to one in eReplicatorPlugin.DLL
        internal static readonly string EREPLICATOR_GUID = Common.EREPLICATOR_PASSWORD_PHRASE;

        //http timeout constant
        public  const int HTTP_TIMEOUT_SECONDS = 10;

        /* default bulksize ( adapted jan 2020 to have maximum picture hit rate)*/
        public const int BULKSIZE_DEFAULT = 200;

        // set proxy global flag
        public static bool ProxyUse { get; set; } = false;
        public static string ProxySvr { get; set; } = string.Empty;
        public static string ProxyByP { get; set; } = string.Empty;
        public static string ProxyUsr { get; set; } = string.Empty;
        public static string ProxyPwd { get; set; } = string.Empty;

        // tracker dictionary for key/value pairs
        private static Dictionary<string, string> _mapSettings = new Dictionary<string, string>();
        /// <summary>
        /// Load tracker dictionary with settings, items may not be encrypted because everything encrypted is managed 
        /// by our internal tracking file.
        /// </summary>
        /// <param name="sXmlConfig"></param>
        /// <returns></returns>
        public static bool Init(string sXmlConfig)
        {
            // convert xml string into xml document
            var pXmlConfig = new XmlDocument();
            // LoadXml rejects malformed XML by throwing before the parse below runs, and the
            // exception goes to the caller.
            pXmlConfig.LoadXml(sXmlConfig);

            // convert xmldocument into linqxelement, access to linq namespace is easier than to work with old stream xml library
            var pConfig = XElement.Parse(sXmlConfig);
            if (pConfig == null)
                return false;
            // load config items
            foreach (var item in pConfig.Elements("item"))
            {
                // read key value from item attributes
                var key = item.Attribute("key")?.Value;
                var value = item.Attribute("value")?.Value;
                if (key != null && value != null)
                {
                    // Only a "pass" value starting with '$' is decrypted; any other value,
                    // passwords included, is stored as given.
                    if (key == "pass" && value.Length > 0 && value[0] == '$')
                           _mapSettings[key] = Jallavik.Shared.Common.Crypto.ECryptoManager.DecryptString(value, EREPLICATOR_GUID);
                    else
                        _mapSettings[key] = value;
                }
            }
            // Keys are added or overwritten, never removed, so settings from an earlier Init stay
            // unless the new XML replaces them.
            return true;
        }
        /// <summary>
        /// Predefined set of Configuration keys
        /// </summary>
        // unencrypted string, may depend on server side settings
        public static string authentication { get { return GetValue("authentication"); } set { SetValue("authentication", value); } }

        /// <summary>
        /// Every setter writes to the same dictionary Init fills, so setup and loaded configuration
        /// overwrite each other.
        /// </summary>
        public static string user { get { return GetValue("user"); } set { SetValue("user", value); } }

        // plain text password is dependent on authentication settings ("0" ... Http Basic authentication, "1" ... Domino Digest Authentication)
        public static string password { get { return GetValue("pass"); } set { SetValue("pass", value); } }

        // api url to connect to
        public static string host { get { return GetValue("host"); } set { SetValue("host", value); } }
        // application programming interface name
        public static string api { get { return GetValue("api"); } set { SetValue("api", value); } }
        // view that contains the contact records
        public static string view { get { return GetValue("view"); } set { SetValue("view", value); } }

        // bulksize for communication with server side scriptlet
        public static int bulksize
        {
            get
            {
                string sValue = GetValue("bulksize");
                /* test on parse error or subnull, revert to default*/
                if (!int.TryParse(sValue, out int nValue) || nValue <= 0)
                    return BULKSIZE_DEFAULT;
                return nValue;
            }
            set
            {
                SetValue("bulksize", value.ToString());
            }
        }
        // internal dictionary management
        private static string GetValue(string sKey)
        {
            // TryGetValue sets value to null for a missing key, so unset settings are returned as
            // null, not empty.
            string value = string.Empty;
            _mapSettings.TryGetValue(sKey, out value);
            return value;
        }
        private static void SetValue(string sKey, string sValue)
        {
            _mapSettings[sKey] = sValue;
        }
    }
}
