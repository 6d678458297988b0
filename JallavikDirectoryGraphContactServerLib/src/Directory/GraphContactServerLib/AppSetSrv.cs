/*
 * Loads connector settings from an XML string into one shared object, gets an access token from
 * them, and prints them for logs. The static constructor creates the single Instance and the
 * private constructor blocks others, so all callers read and change the same settings. Init must
 * run first. It reads the XML, builds a JSON credential block for GraphToken.GetToken, and fills
 * Folders and Schema only after a token is got. AsString then lists the public properties by
 * reflection, leaving out credentials and folders.
 */
namespace Jallavik.Directory.GraphContactServerLib
{
    using Jallavik.Directory.GraphTokenLib;
    using Jallavik.Shared.Common;
    using Jallavik.Shared.Common.Crypto;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
    using System.Xml.Linq;
    using System.Xml.XPath;

    public sealed class AppSetSrv
    {
        #region Properties
        static public AppSetSrv Instance { get; private set; }
        /// <summary>
        /// Passphrase handed to ECryptoManager.DecryptString when the configured client secret
        /// starts with '$'.
        /// </summary>
        internal const string EREPLICATOR_PASSWORD_PHRASE = "PASSWORD_PHRASE_PLACEHOLDER";
        public int PageSize { get; private set; }
        public int PhotoWait { get; private set; }
        public int PhotosPerRequest { get; private set; }
        public bool PhotoUse { get; private set; }
        public string InstanceRef { get; private set; }
        public string AppUri { get; private set; }
        public string Tenant { get; private set; }
        public string ClientId { get; private set; }
        public string ClientSecret { get; private set; }
        public string CertificateName { get; private set; }
        public string AppToken {get;set;}
        public string AppVersion { get; private set; }
        public bool Recurse { get; private set; }
        public bool SelectUsers { get; private set; }
		/// <summary>
		/// Pairs of user principal name and folder, in XML order; duplicates are kept.
		/// </summary>
		public List<KeyValuePair<string, string>> Folders { get; set; }
		public List<string> Schema { get; private set; } 
        public eFilterStatus FilterStatus { get; private set; }
        // set by SetProxy
        public bool ProxyUse { get; set; }
        public string ProxySvr { get; set; }
        public string ProxyByP { get; set; }
        public string ProxyUsr { get; set; }
        public string ProxyPwd { get; set; }
        #endregion Properties

        static AppSetSrv()
        {
            AppSetSrv.Instance = new AppSetSrv();
        }

        private AppSetSrv()
        {}

        /// <summary>
        /// Returns false only when no token is got. Properties read before that stay set, and on a
        /// first call Folders and Schema stay null. Instance, ApiUrl, Tenant, ClientId,
        /// ClientSecret, CertificateName, ApiVersion and Recurse must exist, since
        /// XPathSelectElement returns null for a missing element and reading Value then throws.
        /// </summary>
        public bool Init(string xmlSettings)
        {
            XElement oSettings = XElement.Parse(xmlSettings);

            // TrimEnd removes every trailing slash, so "api/" and "api//" both become "api".
            this.InstanceRef = oSettings.XPathSelectElement("//Instance").Value.TrimEnd('/');
            this.AppUri = oSettings.XPathSelectElement("//ApiUrl").Value.TrimEnd('/');
            this.Tenant = oSettings.XPathSelectElement("//Tenant").Value;
            this.ClientId = oSettings.XPathSelectElement("//ClientId").Value;

            var secret = oSettings.XPathSelectElement("//ClientSecret").Value;
            // A leading '$' marks an encrypted secret; any other value, empty included, is used as
            // written.
            if (!string.IsNullOrEmpty(secret) && secret[0] == '$')
            {
                this.ClientSecret = ECryptoManager.DecryptString(secret, AppSetSrv.EREPLICATOR_PASSWORD_PHRASE);
            }
            else
            {
                this.ClientSecret = secret;
            }

            this.CertificateName = oSettings.XPathSelectElement("//CertificateName").Value;
            this.AppVersion = oSettings.XPathSelectElement("//ApiVersion").Value;

            XElement oSelect = oSettings.XPathSelectElement("//SelectUsers");
            this.SelectUsers = oSelect != null && oSelect.Value == "1";

            this.Recurse = oSettings.XPathSelectElement("//Recurse").Value == "1";

            // FilterStatus is optional (a name or number of eFilterStatus); without it no filter applies.
            XElement oFilter = oSettings.XPathSelectElement("//FilterStatus");
            this.FilterStatus = oFilter != null && Enum.TryParse(oFilter.Value, out eFilterStatus filterStatus) ? filterStatus : eFilterStatus.NoFilter;

            // With SelectUsers on, PhotoUse is forced off and the PhotoUse element need not exist.
            if (SelectUsers)
                this.PhotoUse = false;
            else
                this.PhotoUse = oSettings.XPathSelectElement("//PhotoUse").Value == "1";

            // A missing element keeps the default, but a present element that does not parse gives
            // 0, because int.TryParse writes 0 on failure; the same holds for PhotoWait and
            // PhotosPerRequest.
            int pageSize = 50;
            if (oSettings.XPathSelectElement("//PageSize") != null)
                int.TryParse(oSettings.XPathSelectElement("//PageSize").Value, out pageSize);
            PageSize = pageSize;

            int photoWait = 25;
            if (oSettings.XPathSelectElement("//PhotoWait") != null)
                int.TryParse(oSettings.XPathSelectElement("//PhotoWait").Value, out photoWait);
            this.PhotoWait = photoWait;

            int photosPerRequest = 20;
            if (oSettings.XPathSelectElement("//PhotosPerRequest") != null)
                int.TryParse(oSettings.XPathSelectElement("//PhotosPerRequest").Value, out photosPerRequest);
            this.PhotosPerRequest = photosPerRequest;

            // Only the credential fields go to GraphToken, as a JSON object whose keys match the
            // XML element names.
            var oSec = new JObject();
            oSec.Add("Instance",this.InstanceRef);
            oSec.Add("ApiUrl", this.AppUri);
            oSec.Add("Tenant", this.Tenant);
            oSec.Add("ClientId", this.ClientId);
            oSec.Add("ClientSecret", this.ClientSecret);
            oSec.Add("CertificateName", this.CertificateName);

            GraphToken gt = new GraphToken();
            if (!gt.GetToken(oSec.ToString(), out string token))
            {
                return (false);
            }
            this.AppToken = token;

            this.Folders = new List<KeyValuePair<string, string>>();
            var fList = oSettings.XPathSelectElements("//Folders/item");
            foreach (var f in fList)
            {
                // Items lacking either the upn or the folder attribute are skipped.
                var user = f.Attribute("upn")?.Value;
                var folder = f.Attribute("folder")?.Value;
                if (user != null && folder != null)
                {
                    this.Folders.Add(new KeyValuePair<string, string>(user, folder));
                }
            }

			this.Schema = new List<string>();
			var elements = oSettings.XPathSelectElements("//Schema/field");
			foreach (var e in elements)
            {
				// Fields containing a dot are dropped. Bracket pairs around exactly one character
				// are removed, then the name is URL-encoded, so "first name[0]" becomes "first
				// name" and then "first+name".
				if (e != null && !e.Value.Contains("."))
                {
					string s = System.Text.RegularExpressions.Regex.Replace(e.Value, @"\[.\]", "");
					this.Schema.Add(System.Web.HttpUtility.UrlEncode(s));
				}
			}

			return (true);
        }

        public bool IsVersion1()
        {
            // Exact, case-sensitive match, so "v1" or "V1.0" count as not version 1.
            return AppVersion == "v1.0";
        }

        public string AsString()
        {
            // Names are compared whole, so the static Instance is left out but InstanceRef is
            // still printed.
            string[] exclude = new string[] { "Instance", "ClientSecret", "CertificateName", "AppToken", "Folders" };
            string s = "Properties: " + Environment.NewLine;
            // GetProperties returns the public static and instance properties; each one kept is
            // written as a tab, its name, a colon and its value on its own line, with null printed
            // as empty.
            PropertyInfo[] props = typeof(AppSetSrv).GetProperties();
            foreach (var p in props)
            {
                if (!exclude.Contains(p.Name))
                    s += string.Format("\t{0}: {1}", p.Name, p.GetValue(this)) + Environment.NewLine;
            }
            return s;
        }
    }
}
