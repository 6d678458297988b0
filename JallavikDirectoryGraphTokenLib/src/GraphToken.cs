/*
 * Acquires an app-only access token through MSAL's client-credentials flow for callers, including
 * COM clients, that pass their settings as a JSON string. GetToken blocks on AcquireTokenAsync,
 * which parses the JSON and builds a confidential client that authenticates with either a client
 * secret or a certificate from the current user's store. AcquireTokenAsync stores the token and
 * its expiry in instance fields, and GetToken then copies them out. Errors are not thrown to the
 * caller: GetToken returns false and keeps the message for GetLastError. Proxy settings passed to
 * SetProxy go into the shared AppSet and take effect on the next token request, because each
 * request creates its own HTTP client factory.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using NLog;

namespace Jallavik.Directory.GraphTokenLib
{   
    /// <summary>
    /// Exposed to COM under this class identifier and ProgId; callers work through the IGraphToken
    /// members.
    /// </summary>
    [Guid("733861D3-A2FD-4E4E-8DB0-3B8D56BD3D4E")]
    [ProgId("Jallavik.Directory.GraphToken")]
    [ComVisible(true)]
    public class GraphToken : IGraphToken
    {
        private static Logger m_Log = LogManager.GetCurrentClassLogger();

        public GraphToken()
        {
            // Sets the process-wide protocol list, so creating any instance affects every
            // ServicePointManager-based connection in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
        }

        /// <summary>
        /// Written by AcquireTokenAsync and read by GetToken; the value stays on the instance
        /// between calls.
        /// </summary>
        private String AccessToken = String.Empty;
        private DateTimeOffset dtExpiresOn;

        public bool GetToken(string appsettings, out string token)
        {
            long cExpiresOn;
            return GetToken(appsettings, out token, out cExpiresOn);
        }
        /// <summary>
        /// Sync-over-async: the caller's thread waits, and GetResult rethrows the original
        /// exception rather than an AggregateException. An empty AccessToken after the call means
        /// the invalid-scope error was caught inside, and LastError already holds its message. The
        /// expiry is returned as seconds since the Unix epoch.
        /// </summary>
        public bool GetToken(string appsettings, out string token, out long lExpiresOn)
        {
            //try to get the token
            try
            {
                AcquireTokenAsync(appsettings).GetAwaiter().GetResult();
                if (AccessToken.Length > 0)
                {
                    token = AccessToken;
                    lExpiresOn = dtExpiresOn.ToUnixTimeSeconds();

                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex);

                LastError = ex.Message;
                m_Log.Error(ex);
            }

            token = String.Empty;
            lExpiresOn = 0;
            return false;
        }

        /// <summary>
        /// Keeps the latest failure message; a successful call does not clear it.
        /// </summary>
        private string LastError = String.Empty;

        public void GetLastError(out string sError)
        {
            sError = LastError;
        }



        private async Task AcquireTokenAsync(string appsettings)
        {
            // If a required key is missing, the null-forgiving ToString throws, and GetToken
            // catches this and reports a failure.
            JObject appset = JObject.Parse(appsettings);

            string sInstance = appset["Instance"]!.ToString();
            string sApiUrl = appset["ApiUrl"]!.ToString();
            string sClientId = appset["ClientId"]!.ToString();
            string sClientSecret = appset["ClientSecret"]!.ToString();
            string sTenant = appset["Tenant"]!.ToString();

            if (!sApiUrl.EndsWith("/")) sApiUrl += "/";

            string sTenantAuth = string.Format(CultureInfo.InvariantCulture, "{0}/{1}/", sInstance.TrimEnd('/'), sTenant.TrimEnd('/'));

            string sCertificateName;
            JToken? oCert;
            if (appset.TryGetValue("CertificateName", out oCert))
            {
                sCertificateName = oCert.ToString();

                if (sCertificateName.Length > 0)
                {
                    // A name that begins with '[' is treated as absent, so the client secret is
                    // used instead of a certificate.
                    if(sCertificateName[0] == '[') sCertificateName = String.Empty;
                }
            }
            else
            {
                sCertificateName = String.Empty;
            }

            //uses a custum HttpClient wrapper to cater for proxy servers
            IMsalHttpClientFactory customFactory = new GraphHttpClientFactory();

            IConfidentialClientApplication app;
            if (sCertificateName.Length == 0)
            {
                app = ConfidentialClientApplicationBuilder.Create(sClientId)
                    .WithClientSecret(sClientSecret)
                    .WithAuthority(new Uri(sTenantAuth), true)
                    .WithHttpClientFactory(customFactory)
                    .Build();
            }
            else
            {
                X509Certificate2 certificate = ReadCertificate(sCertificateName);
                app = ConfidentialClientApplicationBuilder.Create(sClientId)
                    .WithCertificate(certificate)
                    .WithAuthority(new Uri(sTenantAuth), true)
                    .WithHttpClientFactory(customFactory)
                    .Build();
            }
            string[] scopes = new string[] { sApiUrl + ".default" };

            try
            {
                // Only the invalid-scope service error is caught here; any other exception
                // propagates to GetToken.
                var result = await app.AcquireTokenForClient(scopes)
                    .ExecuteAsync();

                AccessToken = result.AccessToken;
                dtExpiresOn = result.ExpiresOn;
            }
            catch (Microsoft.Identity.Client.MsalServiceException ex) when (ex.Message.Contains("AADSTS70011"))
            {
                // Invalid scope. The scope has to be of the form "https://resourceurl/.default"
                AccessToken = String.Empty;
                LastError = "Scope provided is not supported";
                LastError += Environment.NewLine;
                LastError += "Invalid scope. The scope has to be of the form 'https://resourceurl/.default'";
                LastError += Environment.NewLine;
                LastError += ex.Message;
            }
        }

        /// <summary>
        /// Searches the current user's personal store for certificates that are valid now and whose
        /// subject distinguished name matches the given string, and returns the match with the
        /// latest NotBefore. Throws ArgumentException when the name is blank or nothing matches.
        /// </summary>
        private static X509Certificate2 ReadCertificate(string certificateName)
        {
            if (string.IsNullOrWhiteSpace(certificateName))
            {
                throw new ArgumentException("certificateName should not be empty. Please enter a correct the CertificateName", nameof(certificateName));
            }

            X509Certificate2? cert = null;
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                var certCollection = store.Certificates;

                // Find unexpired certificates.
                var currentCerts = certCollection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);

                // From the collection of unexpired certificates, find the ones with the correct name.
                var signingCert = currentCerts.Find(X509FindType.FindBySubjectDistinguishedName, certificateName, false);

                // Return the first certificate in the collection, has the right name and is current.
                cert = signingCert.OfType<X509Certificate2>()
                                  .OrderByDescending(c => c.NotBefore)
                                  .FirstOrDefault();


                if (cert == null) throw new ArgumentException("certificateName not found. Please enter a correct the CertificateName", nameof(certificateName));
            }
            return cert!;
        }

        /// <summary>
        /// Writes the shared AppSet singleton, so the values apply to every GraphToken in the
        /// process and are read when the next token request creates its HTTP client factory.
        /// </summary>
        public void SetProxy(bool bUse, string sSrv, string sByP, string sUsr, string sPwd)
        {
            AppSet apps = AppSet.Instance;
            apps.ProxyUse = bUse;
            apps.ProxySvr = sSrv;
            apps.ProxyByP = sByP;
            apps.ProxyUsr = sUsr;
            apps.ProxyPwd = sPwd;
        }
    }
}
