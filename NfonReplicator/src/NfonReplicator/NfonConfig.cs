/*
 * Holds the connection, credential, paging and proxy settings that every request reads, fills them
 * from a JSON string and writes them back as JSON. The properties are static, so every COM object
 * in the process shares them, and a ParseConfig or setter call changes what the next request uses.
 */
using System;

namespace NfonReplicator
{
    static class NfonConfig
    {
        /// <summary>
        /// EXTENSIONS takes the value 2 because it follows PHONEBOOK = 1, and the JSON "type" field
        /// stores these integers.
        /// </summary>
        public enum ImportType { PHONEBOOK = 1, EXTENSIONS }


        public static string ApiKey { get; set; }
        public static string ApiSecret { get; set; }
        public static string KNumber { get; set; }
        public static string scheme { get; set; } = "https";
        public static string host { get; set; } = "portal-api.nfon.net";
        public static int port { get; set; } = 8090;
        public static bool AddRestricted { get; set; } = false;
        public static ImportType Type { get; set; } = ImportType.PHONEBOOK;
        public static int PageSize { get; set; } = 100;

        public static bool ProxyUse { get; set; }
        public static string ProxySvr { get; set; }
        public static string ProxyByP { get; set; }
        public static string ProxyUsr { get; set; }
        public static string ProxyPwd { get; set; }

        /// <summary>
        /// When apiKey, apiSecret or kNumber is missing or blank, it sets LastError and throws
        /// InvalidOperationException before changing anything. Optional keys that are absent leave
        /// their current values in place. The JSON text must be an object, since the result is cast
        /// to JObject.
        /// </summary>
        public static void ParseConfig(string sJson)
        {
            var obj = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(sJson);
            
            if (string.IsNullOrWhiteSpace(obj["apiKey"]?.ToString()) ||
                string.IsNullOrWhiteSpace(obj["apiSecret"]?.ToString()) ||
                string.IsNullOrWhiteSpace(obj["kNumber"]?.ToString()))
            {
                NfonReplicatorLog.Error("Some required configuration values are missing");
                throw new InvalidOperationException();
            }

            if (obj["apiKey"] != null)
                ApiKey = obj["apiKey"].ToString();

            if (obj["apiSecret"] != null)
                ApiSecret = obj["apiSecret"].ToString();

            if (obj["kNumber"] != null)
                KNumber = obj["kNumber"].ToString();

            if (obj["addRestricted"] != null)
                AddRestricted = (bool)obj["addRestricted"];

            // Any integer is accepted. InitialUriPath sends every value except 1 to the extensions
            // path.
            if (obj["type"] != null)
                Type = (ImportType)(int)obj["type"];

            if (obj["scheme"] != null)
                scheme = obj["scheme"].ToString();

            if (obj["host"] != null)
                host = obj["host"].ToString();

            if (obj["port"] != null)
                port = (int)obj["port"];

            // The JObject lookup is case-sensitive, so this key must be spelled PageSize, unlike
            // the camel-case keys above.
            if (obj["PageSize"] != null)
                PageSize = (int)obj["PageSize"];
        }

        /// <summary>
        /// Writes the same keys that ParseConfig reads, so its output parses back. The proxy
        /// settings are left out.
        /// </summary>
        public static void GetAsJson( out string sJson)
        {
            var obj = new Newtonsoft.Json.Linq.JObject();

            obj["kNumber"] = KNumber;
            obj["apiKey"] = ApiKey;
            obj["apiSecret"] = ApiSecret;
            obj["scheme"] = scheme;
            obj["host"] = host;
            obj["port"] = port;
            obj["addRestricted"] = AddRestricted;
            obj["type"] = (int)Type;
            obj["PageSize"] = PageSize;

            sJson = Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }
    }
}
