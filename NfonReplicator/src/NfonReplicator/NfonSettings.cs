using System;
using System.Runtime.InteropServices;

namespace NfonReplicator
{
    /// <summary>
    /// COM settings object; all values go to the shared static NfonConfig, so they affect any open
    /// contact server in this process.
    /// </summary>
    [Guid("5C25548F-4307-4B6F-AE7B-EDC48EA9AA52")]
    [ProgId("NfonReplicator.NfonSettings")]
    [ComVisible(true)]
    public class NfonSettings : INfonSettings
    {
        /// <summary> get Authentication from config </summary>
        /// <param name="ApiKey">ApiKey</param>
        /// <param name="ApiSecret">ApiSecret</param>
        /// <param name="KNumber">KNumber</param>
        public void GetAuthentication(out string ApiKey, out string ApiSecret, out string KNumber)
        {
            ApiKey = NfonConfig.ApiKey;
            ApiSecret = NfonConfig.ApiSecret;
            KNumber = NfonConfig.KNumber;
        }
        /// <summary> Set Authentication to config </summary>
        /// <param name="ApiKey">ApiKey</param>
        /// <param name="ApiSecret">ApiSecret</param>
        /// <param name="KNumber">KNumber</param>
        public void SetAuthentication(string ApiKey, string ApiSecret, string KNumber) 
        {
            NfonConfig.ApiKey = ApiKey;
            NfonConfig.ApiSecret = ApiSecret;
            NfonConfig.KNumber = KNumber;
        }
        /// <summary> get Connection Details from config </summary>
        /// <param name="sScheme">Scheme</param>
        /// <param name="sHost">Hostname</param>
        /// <param name="nPort">Port</param>
        public void GetConnection(out string sScheme, out string sHost, out int nPort)
        {
            sScheme = NfonConfig.scheme;
            sHost = NfonConfig.host;
            nPort = NfonConfig.port;
        }
        /// <summary> Set Connection Details to config </summary>
        /// <param name="sScheme">Scheme</param>
        /// <param name="sHost">Hostname</param>
        /// <param name="nPort">Port</param>
        public void SetConnection(string sScheme, string sHost, int nPort)
        {
            NfonConfig.scheme = sScheme;
            NfonConfig.host = sHost;
            NfonConfig.port = nPort;
        }
        /// <summary> get other Customisation Details from config </summary>
        /// <param name="bAddRestricted">import restricted</param>
        /// <param name="nImportType">Import Type</param>
        /// <param name="nPageSize">Number of records per page</param>
        public void GetExtra(out bool bAddRestricted, out int nImportType, out int nPageSize)
        {
            bAddRestricted = NfonConfig.AddRestricted;
            nImportType = (int)NfonConfig.Type;
            nPageSize = NfonConfig.PageSize;
        }
        /// <summary> Set other Customisation Details to config </summary>
        /// <param name="bAddRestricted">import restricted</param>
        /// <param name="nImportType">Import Type</param>
        /// <param name="nPageSize">Number of records per page</param>
        public void SetExtra(bool bAddRestricted, int nImportType, int nPageSize)
        {
            NfonConfig.AddRestricted = bAddRestricted;
            // Not checked, so any integer is stored as an import type.
            NfonConfig.Type = (NfonConfig.ImportType)nImportType;
            // Zero or negative values are stored unchecked and go into the _pagesize query.
            NfonConfig.PageSize = nPageSize;
        }
        /// <summary> return all settings as json string </summary>
        /// <param name="sJsonSettings">settings as json</param>
        public void GetAsJson(out string sJsonSettings)
        {
            NfonConfig.GetAsJson(out sJsonSettings);
        }

        /// <summary>  for use from OM - sets all parameters with a json string. </summary>
        /// <param name="sJsonSettings">settings as json</param>
        public bool SetToJson(string sJsonSettings)
        {
            // A null string throws here instead of returning false.
            if (sJsonSettings.Length == 0)
                return false;

            // Failed parsing gives false; values assigned before the failing key stay changed.
            try
            {
                NfonConfig.ParseConfig(sJsonSettings);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public void SetProxy(int bUse, string sSrv, string sByP, string sUsr, string sPwd)
        {
            NfonConfig.ProxyUse = bUse != 0;
            NfonConfig.ProxySvr = sSrv;
            NfonConfig.ProxyByP = sByP;
            NfonConfig.ProxyUsr = sUsr;
            NfonConfig.ProxyPwd = sPwd;
        }
    }
}
