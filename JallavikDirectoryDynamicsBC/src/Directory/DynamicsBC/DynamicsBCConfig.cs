/*
 * Keeps one process-wide connection configuration. COM clients reach it through a factory, and
 * DynamicsBCConnect reads it for every URL part, credential, proxy setting and field list it uses.
 * Callers fill it through properties, the AsXml string or SetProxy, then call Login, which obtains
 * and caches an access token through DynamicsBCConnect.RefreshToken. Environments, Companies,
 * Entities and Properties go ahead only when that cached token is non-empty, so Login must succeed
 * first. Each public query wraps its connector call, logs any exception, and reports failure as
 * false with an empty output string.
 */
using Jallavik.Directory;
using Jallavik.Shared.Common.Crypto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml.Linq;

namespace Jallavik.Directory.DynamicsBC
{
    /// <summary>
    /// The GUID and ProgId let COM clients create the factory by name; it hands out the shared
    /// singleton rather than a new configuration.
    /// </summary>
    [ComVisible(true)]
    [Guid("FC87F000-02C2-42A8-BDC9-599512696A6E")]
    [ProgId("Jallavik.Directory.DynamicsBC.ConfigFactory")]
    public class DynamicsBCConfigFactory : IDynamicsBCConfigFactory
    {
        /// <summary>
        /// Always returns the same static object, so settings made through one factory instance are
        /// seen through every other and by DynamicsBCConnect.
        /// </summary>
        public IDynamicsBCConfig GetInstance()
        {
            return DynamicsBCConfig.Instance;
        }
    }


    /// <summary>
    /// Singleton holding connection settings plus the cached token and proxy state; the private
    /// constructor means Instance is the only object that exists.
    /// </summary>
    public class DynamicsBCConfig : IDynamicsBCConfig
    {
        public static DynamicsBCConfig Instance { get { return _instance; } }

        /// <summary>
        /// Unmasked from Common once, during type initialization; SetToXml uses it as the password
        /// when an incoming ClientSecret starts with '$'.
        /// </summary>
        static internal readonly string EREPLICATOR_GUID = Common.EREPLICATOR_PASSWORD_PHRASE;

        private static readonly DynamicsBCConfig _instance = new DynamicsBCConfig();

        public String BaseUrl { get; set; } = "https://api.businesscentral.dynamics.com";
        public String Platform { get; set; } = "v2.0";
        public String Version { get; set; } = "api/v2.0";
        public String TenantId { get; set; }


        /// <summary>
        /// InternalLogin requires ClientId and ClientSecret; CertificateName is passed to the token
        /// request but may be empty.
        /// </summary>
        public String ClientId { get; set; }
        public String ClientSecret { get; set; }
        public String CertificateName { get; set; }


        public String Environment { get; set; }
        public String Company { get; set; }
        /// <summary>
        /// CompanyId, not Company, is placed inside the companies(...) segment of entity and count
        /// URLs.
        /// </summary>
        public String CompanyId { get; set; }
        public int Pagesize { get; set; } = 200;
        /// <summary>
        /// Appended as "&amp;$filter=" only when non-empty; SetToXml sets it to null when the
        /// element is missing, which GetContacts treats like empty.
        /// </summary>
        public String Filter { get; set; } = String.Empty;
        public String Entity { get; set; }

        /// <summary>
        /// Token cache shared with DynamicsBCConnect.RefreshToken; it starts empty, so the first
        /// refresh always requests a token.
        /// </summary>
        internal String AccessToken { get; set; } = String.Empty;
        internal DateTimeOffset ValidUntil { get; set; } = DateTimeOffset.Now;

        /// <summary>
        /// Filled by SetProxy and handed unchanged to GraphToken when a token is requested.
        /// </summary>
        internal bool ProxyUse { get; set; }
        internal String ProxySvr { get; set; } = String.Empty;
        internal String ProxyByP { get; set; } = String.Empty;
        internal String ProxyUsr { get; set; } = String.Empty;
        internal String ProxyPwd { get; set; } = String.Empty;

        /// <summary>
        /// Field ids parsed from the mapping XML; the entry "picture" is turned into an $expand
        /// clause instead of a selected field.
        /// </summary>
        List<String> _FieldMapping = new List<String>();

        private DynamicsBCConfig() { }

        /// <summary>
        /// The getter writes only the connection elements listed in GetAsXml (no page size, proxy
        /// or field mapping); the setter reads the same element names back.
        /// </summary>
        public String AsXml
        {
            get { return GetAsXml(); }
            set { SetToXml(value); }
        }


        /// <summary>
        /// Set with mapping XML, read back as the $select list that GetContacts puts into its
        /// request URL.
        /// </summary>
        public String FieldMapping
        {
            get { return GetFieldMapping(); }
            set { SetFieldMapping(value); }
        }

        /// <summary>
        /// Joins every id except "picture" with ", " and adds "&amp;$expand=picture" if that id was
        /// present. For example, ids displayName, email and picture give "displayName,
        /// email&amp;$expand=picture". With no ids the result is empty, so GetContacts sends no
        /// $select.
        /// </summary>
        private String GetFieldMapping()
        {
            if (_FieldMapping.Count > 0)
            {
                string sProfilePicture = string.Empty;
                if (_FieldMapping.Contains("picture"))
                    sProfilePicture = "&$expand=picture";

                return String.Join(", ", _FieldMapping.Where(f => f != "picture")) + sProfilePicture;
            }
            return string.Empty;
        }

        /// <summary>
        /// Takes the "ids" attribute of every Field element at any depth, drops missing or empty
        /// values and keeps duplicates. Invalid XML makes XDocument.Parse throw after the list was
        /// cleared, which leaves the mapping empty. Otherwise it always returns true.
        /// </summary>
        private bool SetFieldMapping(String sFieldMapping)
        {
            _FieldMapping.Clear();

            var xMapping = XDocument.Parse(sFieldMapping);
            _FieldMapping = xMapping.Descendants("Field").Select(f => f.Attribute("ids")?.Value).Where(v => !String.IsNullOrEmpty(v)).ToList();

            return true;
        }

        /// <summary>
        /// Takes the use flag as an int, so COM callers can pass 0 or 1; any non-zero value enables
        /// the proxy. It writes to Instance, which is this same object.
        /// </summary>
        public void SetProxy(int bUse, String sSrv, String sByP, String sUsr, String sPwd)
        {
            DynamicsBCConfig.Instance.ProxyUse = (bUse != 0);
            DynamicsBCConfig.Instance.ProxySvr = sSrv;
            DynamicsBCConfig.Instance.ProxyByP = sByP;
            DynamicsBCConfig.Instance.ProxyUsr = sUsr;
            DynamicsBCConfig.Instance.ProxyPwd = sPwd;
        }

        /// <summary>
        /// Has to succeed before the query methods below, because they check the AccessToken that
        /// this call fills.
        /// </summary>
        public bool Login()
        {
            return this.InternalLogin();
        }

        public bool Environments(out String jsoEnvironment)
        {
            return this.InternalEnvironments(out jsoEnvironment);
        }

        public bool Companies(out String jsoCompanies)
        {
            return this.InternalCompanies(out jsoCompanies);
        }

        /// <summary>
        /// An empty entity name is rejected here, before the token check and before any metadata
        /// request.
        /// </summary>
        public bool Properties(String entity, out String jsonProperties)
        {
            if (String.IsNullOrEmpty(entity))
            {
                jsonProperties = string.Empty;
                return false;
            }

            return this.InternalProperties(entity, out jsonProperties);
        }

        public bool Entities(bool all, out String jsonEntities)
        {
            return this.InternalEntities(all, out jsonEntities);
        }

        /// <summary>
        /// Checks the three required credentials, then lets RefreshToken reuse a cached token until
        /// ValidUntil passes. Repeated logins therefore do not request new tokens. Missing
        /// credentials return false and keep any earlier token. An exception clears the token, so
        /// later queries fail their token check.
        /// </summary>
        internal bool InternalLogin()
        {
            try
            {
                if (String.IsNullOrEmpty(this.TenantId) || String.IsNullOrEmpty(this.ClientId) || String.IsNullOrEmpty(this.ClientSecret))
                {
                    DynamicsBCLogger.Error("Error: Missing TenantId, ClientId or ClientSecret");
                    return false;
                }

                return DynamicsBCConnect.RefreshToken();
            }
            catch (Exception ex)
            {
                DynamicsBCLogger.Error("Login exception: ", ex);
            }

            this.AccessToken = string.Empty;
            return false;
        }

        /// <summary>
        /// Checks only that a token exists, not that it is still valid; GetEnvironments refreshes
        /// it itself. Every failure path overwrites the output with an empty string.
        /// </summary>
        private bool InternalEnvironments(out String environments)
        {
            try
            {
                if (!String.IsNullOrEmpty(this.AccessToken))
                {
                    if (DynamicsBCConnect.GetEnvironments(out environments))
                        return true;
                }
                else DynamicsBCLogger.Error("DynamicsBCContactConfig error: Missing AccessToken");
            }
            catch (Exception ex)
            {
                DynamicsBCLogger.Error("DynamicsBCContactConfig exception: ", ex);
            }

            environments = string.Empty;
            return false;
        }

        private bool InternalCompanies(out String companies)
        {
            try
            {
                if (!String.IsNullOrEmpty(this.AccessToken))
                {
                    if (DynamicsBCConnect.GetCompanies(out companies))
                        return true;
                }
                else DynamicsBCLogger.Error("DynamicsBCContactConfig error: Missing AccessToken");

            }
            catch (Exception ex)
            {
                DynamicsBCLogger.Error("DynamicsBCContactConfig exception: ", ex);
            }

            companies = string.Empty;
            return false;
        }

        /// <summary>
        /// Same pattern for entity sets; exceptions from fetching or parsing the metadata document
        /// end here and return false.
        /// </summary>
        private bool InternalEntities(bool all, out String entities)
        {
            try
            {
                if (!String.IsNullOrEmpty(AccessToken))
                {
                    if (DynamicsBCConnect.GetEntities(all, out entities))
                        return true;
                }
                else DynamicsBCLogger.Error("DynamicsBCContactConfig error: Missing AccessToken");
            }
            catch (Exception ex)
            {
                DynamicsBCLogger.Error("DynamicsBCContactConfig exception: ", ex);
            }

            entities = string.Empty;
            return false;
        }

        /// <summary>
        /// Same pattern for the property list of one entity set.
        /// </summary>
        private bool InternalProperties(String entity, out String properties)
        {
            try
            {
                if (!String.IsNullOrEmpty(this.AccessToken))
                {
                    if (DynamicsBCConnect.GetEntityProperties(entity, out properties))
                        return true;
                }
                else DynamicsBCLogger.Error("DynamicsBCContactConfig error: Missing AccessToken");
            }
            catch (Exception ex)
            {
                DynamicsBCLogger.Error("DynamicsBCContactConfig exception: ", ex);
            }

            properties = string.Empty;
            return false;
        }

        /// <summary>
        /// SecurityElement.Escape replaces XML special characters, so values with '&lt;' or '&amp;'
        /// survive the round trip through SetToXml. A null property becomes an empty element, which
        /// SetToXml reads back as an empty string.
        /// </summary>
        private String GetAsXml()
        {
            return ("<Configuration> \r\n" +
                        "                        <BaseUrl>" + SecurityElement.Escape(this.BaseUrl) + "</BaseUrl>\r\n" +
                        "                        <Platform>" + SecurityElement.Escape(this.Platform) + "</Platform>\r\n" +
                        "                        <Version>" + SecurityElement.Escape(this.Version) + "</Version>\r\n" +

                        "                        <TenantId>" + SecurityElement.Escape(this.TenantId) + "</TenantId>\r\n" +
                        "                        <ClientId>" + SecurityElement.Escape(this.ClientId) + "</ClientId>\r\n" +
                        "                        <ClientSecret>" + SecurityElement.Escape(this.ClientSecret) + "</ClientSecret>\r\n" +
                        "                        <CertificateName>" + SecurityElement.Escape(this.CertificateName) + "</CertificateName>\r\n" +

                        "                        <Environment>" + SecurityElement.Escape(this.Environment) + "</Environment>\r\n" +
                        "                        <Company>" + SecurityElement.Escape(this.Company) + "</Company>\r\n" +
                        "                        <CompanyId>" + SecurityElement.Escape(this.CompanyId) + "</CompanyId>\r\n" +
                        "                        <Entity>" + SecurityElement.Escape(this.Entity) + "</Entity>\r\n" +
                        "                        <Filter>" + SecurityElement.Escape(this.Filter) + "</Filter>       \r\n" +
                    "                    </Configuration>");
        }

        /// <summary>
        /// Parses before assigning anything, so malformed XML throws and leaves every setting
        /// unchanged. Missing BaseUrl, Platform or Version elements keep their current values.
        /// Every other missing element sets its property to null.
        /// </summary>
        private bool SetToXml(String sXml)
        {
            var doc = XDocument.Parse(sXml);
            this.BaseUrl = doc.Root.Element("BaseUrl")?.Value ?? this.BaseUrl;
            this.Platform = doc.Root.Element("Platform")?.Value ?? this.Platform;
            this.Version = doc.Root.Element("Version")?.Value ?? this.Version;
            this.TenantId = doc.Root.Element("TenantId")?.Value;
            this.ClientId = doc.Root.Element("ClientId")?.Value;
            string cs = doc.Root.Element("ClientSecret")?.Value;
            // A leading '$' marks an encrypted secret, matching the prefix
            // EDefaultEncryptionWithMAC.Encode puts on its output.
            if (!String.IsNullOrEmpty(cs) && cs[0] == '$')
            {
                // Decrypt client Secret
                this.ClientSecret = ECryptoManager.DecryptString(cs, DynamicsBCConfig.EREPLICATOR_GUID);
            }
            else
            {
                // A secret without the '$' prefix, including an empty or missing one, is stored
                // exactly as given.
                this.ClientSecret = cs;
            }
            this.CertificateName = doc.Root.Element("CertificateName")?.Value;
            this.Environment = doc.Root.Element("Environment")?.Value;
            this.Company = doc.Root.Element("Company")?.Value;
            this.CompanyId = doc.Root.Element("CompanyId")?.Value;
            this.Entity = doc.Root.Element("Entity")?.Value;
            this.Filter = doc.Root.Element("Filter")?.Value;
            return true;
        }
    }


    /// <summary>
    /// Singleton with no members beyond its accessor and private constructor.
    /// </summary>
    public class DynamicsBCConfigInternal
    {
        public static DynamicsBCConfigInternal Instance { get { return _instance; } }

        private static readonly DynamicsBCConfigInternal _instance = new DynamicsBCConfigInternal();
        private DynamicsBCConfigInternal() { }
    }
}
