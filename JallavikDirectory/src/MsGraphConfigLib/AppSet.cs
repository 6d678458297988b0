namespace Jallavik.Directory.MsGraphConfigLib
{
    /// <summary>
    /// application settings
    /// </summary>
    public sealed class AppSet
    {
        /// <summary>
        /// global instance
        /// </summary>
        public static AppSet Instance { get; private set; }

        /// <summary>
        /// prevent from outside instantiation
        /// </summary>
        private AppSet()
        {
        }

        /// <summary>
        /// explicit static constructor to tell C# compiler not to mark type as beforefieldinit
        /// </summary>
        static AppSet()
        {
            // singleton instance
            Instance = new AppSet();
        }

        /// <summary>
        /// init members at once
        /// </summary>
        /// <param name="sAppUrl">microsoft graph uri as used in application</param>
        /// <param name="sAppToken">access token of entra application</param>
        /// <param name="sAppVersion">microsoft graph version (v1.0 or beta)</param>
        public void Init(string sAppUrl, string sAppToken, string sAppVersion)
        {
            AppUri = sAppUrl.TrimEnd(new char[] { '/' });
            AppToken = sAppToken;
            AppVersion = sAppVersion;
        }

        /// <summary>
        /// returns true if version 'v1.0' has been selected, otherwise false
        /// </summary>
        /// <returns>v1.0 ?</returns>
        public bool IsVersion1()
        {
            // This is an exact, case-sensitive comparison, so "V1.0" or "v1" counts as not version
            // 1.
            return AppVersion == "v1.0";
        }

        /// <summary>
        /// microsoft graph uri as used in application
        /// </summary>
        public string AppUri
        {
            get;
            private set;
        }

        /// <summary>
        /// access token of entra application
        /// </summary>
        public string AppToken
        {
            get;
            private set;
        }

        /// <summary>
        /// microsoft graph version (v1.0 or beta)
        /// </summary>
        public string AppVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// http proxy support
        /// </summary>
        public bool ProxyUse { get; set; }

        /// <summary>
        /// proxy url
        /// </summary>
        public string ProxySvr { get; set; }

        /// <summary>
        /// proxy bypass list of servers
        /// </summary>
        public string ProxyByP { get; set; }

        /// <summary>
        /// proxy user
        /// </summary>
        public string ProxyUsr { get; set; }

        /// <summary>
        /// proxy password
        /// </summary>
        public string ProxyPwd { get; set; }
    }
}
