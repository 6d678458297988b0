/*
 * GraphToken.GetToken takes JSON settings and gives back an access token and its expiry in Unix
 * seconds as out values. The tests cover sign-in by client secret and by a certificate imported
 * into the user's store, refusals of secret or scope, and a proxy set by SetProxy. The certificate
 * case runs in a host process of its own, after the key and certificate are in place.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Host;
using Xunit;

namespace Tests
{
    public class GraphTokenTests
    {
        static object NewToken() => Driver.Create("Jallavik.Directory.GraphToken");

        [Fact]
        public void GetTokenGivesTheStandInsTokenAndExpiry()
        {
            object[] all;
            // The token lands in slot 1 and the expiry in slot 2.
            Assert.True((bool)Driver.Call(NewToken(), "GetToken", new object[] { Stand.Settings("graphtoken.json"), "out", "out" }, out all));
            Assert.StartsWith("st-", (string)all[1]);
            long inAnHour = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
            // The expiry must fall about an hour ahead, from two minutes before to five seconds
            // after; at now = T that is T+3480 to T+3605.
            Assert.InRange((long)all[2], inAnHour - 120, inAnHour + 5);
        }

        [Fact]
        public void CertificateSignsInInsteadOfSecret()
        {
            // Mono's store keeps the private key apart from the certificate: certmgr puts it there
            string pfx = System.IO.Path.Combine(Stand.Dir, "client.pfx");
            // The pfx has an empty password, and certmgr reports the one key it imported.
            Assert.Contains("1 keys(s) imported", Stand.Run("certmgr", $"-importKey -c -p \"\" My {pfx}"));
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                // Earlier copies are removed by subject, so the store holds a single matching
                // certificate after the Add.
                store.RemoveRange(store.Certificates.Find(X509FindType.FindBySubjectName, "GraphTokenTest", false));
                // Built from RawData, the added certificate carries no private key; the key comes
                // from the certmgr import.
                store.Add(new X509Certificate2(new X509Certificate2(pfx, "").RawData));
            }
            // a host process of its own reads the store as it now lies on disk
            string output = Stand.RunHost($"Jallavik.Directory.GraphToken GetToken @{Stand.SettingsPath("graphtoken-cert.json")} out");
            // On failure the host's whole output is the assertion message.
            Assert.True(output.Contains("GetToken -> True\n  token: st-"), output);
        }

        [Fact]
        public void WrongSecretOrScopeGivesFalseAndTheRefusal()
        {
            object token = NewToken();
            object[] all;
            // a refused scope after a success: no token is left over from the success
            Assert.True((bool)Driver.Call(token, "GetToken", Stand.Settings("graphtoken.json"), "out"));
            Assert.False((bool)Driver.Call(token, "GetToken", Stand.Settings("graphtoken.json").Replace("\"https://graph.microsoft.com\"", "\"https://graph.microsoft.com User.Read\""), "out"));
            Assert.StartsWith("Scope provided is not supported", Driver.LastError(token));
            // Only the settings are passed; the out slots are filled anyway.
            Assert.False((bool)Driver.Call(token, "GetToken", new object[] { Stand.Settings("graphtoken.json").Replace("stand-in-secret-1", "wrong") }, out all));
            // A refused call gives an empty token, not the one from an earlier success.
            Assert.Equal("", all[1]);
            Assert.Contains("AADSTS7000215", Driver.LastError(token));
        }

        [Fact]
        public void LaterRequestsGoThroughTheProxySet()
        {
            object token = NewToken();
            try
            {
                // nothing listens on port 9: a request that takes the proxy fails
                Driver.Call(token, "SetProxy", true, "http://127.0.0.1:9", "", "", "");
                // The proxy is unreachable, so false here shows the request took it.
                Assert.False((bool)Driver.Call(token, "GetToken", Stand.Settings("graphtoken.json"), "out"));
            }
            finally
            {
                // The proxy is turned off even when the assertion fails, so the GetToken after
                // this goes direct.
                Driver.Call(token, "SetProxy", false, "", "", "", "");
            }
            Assert.True((bool)Driver.Call(token, "GetToken", Stand.Settings("graphtoken.json"), "out"));
        }
    }
}
