/*
 * Defines the COM-visible contract that GraphToken implements: getting a token with or without its
 * expiry, reading the last error message, and setting the proxy.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Jallavik.Directory.GraphTokenLib.Properties;

namespace Jallavik.Directory.GraphTokenLib
{
    [ComVisible(true)]
    public interface IGraphToken
    {
        bool GetToken(string appsettings, out string sToken);

        bool GetToken(string appsettings, out string sToken, out long lExpiresOn);

        void GetLastError(out string sError);

        void SetProxy(bool bUse, string sSrv, string sByP, string sUsr, string sPwd);
    }
}
