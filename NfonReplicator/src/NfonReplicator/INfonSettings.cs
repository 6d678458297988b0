using System;
using System.Runtime.InteropServices;
using NLog;
using NLog.Config;
using Newtonsoft.Json;

namespace NfonReplicator
{
    /// <summary>
    /// ComVisible with a fixed Guid exposes this interface to COM clients under a stable interface
    /// identifier.
    /// </summary>
    [ComVisible(true)]
    [Guid("20D0ED01-EE60-4342-9767-71B99940E6AD")]
    public interface INfonSettings
    {
        /// <summary>
        /// Getters hand values back through out parameters, each mirroring its setter's argument
        /// order.
        /// </summary>
        void GetAuthentication(out string ApiKey, out string ApiSecret, out string KNumber);
        void SetAuthentication(string ApiKey, string ApiSecret, string KNumber);
        void GetConnection(out string sScheme, out string sHost, out int nPort);
        void SetConnection(string sScheme, string sHost, int nPort);
        void GetExtra(out bool bAddRestricted, out int nImportType, out int nPageSize);
        void SetExtra(bool bAddRestricted, int nImportType, int nPageSize);
        void GetAsJson(out string sJsonSettings);
        /// <summary>
        /// Only SetToJson returns a value; every other setter returns void.
        /// </summary>
        Boolean SetToJson(string sJsonSettings);
        /// <summary>
        /// The use flag is an int here, unlike the bool in SetExtra.
        /// </summary>
        void SetProxy(int bUse, string sSrv, string sByP, string sUsr, string sPwd);
    }
}
