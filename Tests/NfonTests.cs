/*
 * Reads phone-book entries and extensions through NfonContactSrv with JSON settings, and Walk
 * collects one field per entry until the walk ends. Tests cover paging that has to skip restricted
 * entries, taking them when asked, and extensions. They also cover the NfonSettings object, whose
 * connection and import type a later server in the same process uses, the request signature, and
 * opens that fail.
 */
extern alias Nfon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Host;
using Nfon::NfonReplicator;
using Xunit;

namespace Tests
{
    public class NfonTests
    {
        /// <summary>
        /// The field defaults to DisplayName; a fresh server is opened per call.
        /// </summary>
        static List<string> Walk(string settings, string field = "DisplayName")
        {
            object server = Driver.Create("NfonReplicator.NfonContactSrv");
            Assert.Equal("eOK", Driver.Name(Driver.Call(server, "OpenSourceDatabase", settings, "")));
            var names = new List<string>();
            Assert.Equal("eFALSE", Driver.Name(Driver.Contacts(server, c => names.Add(Driver.Field(c, field)))));
            return names;
        }

        [Fact]
        public void PhoneBookIsReadOverEveryPageWithoutRestrictedEntries()
        {
            // Four of the five entries appear; the restricted one is left out unless addRestricted
            // is true.
            Assert.Equal(new[] { "Ada Lovelace", "Blaise Pascal", "Dorothy Vaughan", "Emmy Noether" },
                Walk(Stand.Settings("nfon-phonebook.json")));
            // one entry a page: the page that holds only the restricted entry is passed over
            Assert.Equal(new[] { "Ada Lovelace", "Blaise Pascal", "Dorothy Vaughan", "Emmy Noether" },
                Walk(Stand.Settings("nfon-phonebook.json").Replace("\"PageSize\": 2", "\"PageSize\": 1")));
        }

        [Fact]
        public void RestrictedEntriesAreTakenWhenAsked()
        {
            var ids = Walk(Stand.Settings("nfon-phonebook.json").Replace("\"addRestricted\": false", "\"addRestricted\": true"), "EntryID");
            // With restricted entries taken, all five ids come back in order.
            Assert.Equal(new[] { "101", "102", "103", "104", "105" }, ids);
        }

        [Fact]
        public void ExtensionsAreAllTaken()
        {
            // For extensions, the extension number is mapped to PrimaryTelephoneNumber.
            Assert.Equal(new[] { "200", "201", "202" }, Walk(Stand.Settings("nfon-extensions.json"), "PrimaryTelephoneNumber"));
        }

        [Fact]
        public void SettingsObjectConfiguresTheContactServerOfTheProcess()
        {
            object settings = Driver.Create("NfonReplicator.NfonSettings");
            Driver.Call(settings, "SetConnection", "http", "127.0.0.1", "8101");
            Driver.Call(settings, "SetExtra", "false", "2", "5");
            Driver.Call(settings, "GetAsJson", new object[0], out var all);
            // GetAsJson gives back the settings set above, with import type 2.
            Assert.Contains("\"type\":2", (string)all[0]);
            // Empty text is rejected with false.
            Assert.False((bool)Driver.Call(settings, "SetToJson", ""));
            // only the credentials: connection and import type come from the settings object
            var names = Walk("{ \"apiKey\": \"nfon-key-1\", \"apiSecret\": \"nfon-secret-1\", \"kNumber\": \"K1234\" }");
            // The connection and type from the settings object lead to the extension entries.
            Assert.Equal(new[] { "Reception", "Support", "Sales" }, names);
        }

        [Fact]
        public void SignatureCoversMethodHeadersAndPath()
        {
            // Computes the expected value: HMAC-SHA1 keyed with "s" over the UTF-8 text, then
            // Base64.
            string Expected(string text) => Convert.ToBase64String(new HMACSHA1(Encoding.UTF8.GetBytes("s")).ComputeHash(Encoding.UTF8.GetBytes(text)));
            // For GET the signed text is method, md5, content type, date and path, one per line.
            Assert.Equal(Expected("GET\nmd5\napplication/json\nTue, 01 Dec 2026 10:00:00 GMT\n/api/x?a=1"),
                NfonConnector.Sign("s", "GET", "md5", "application/json", "Tue, 01 Dec 2026 10:00:00 GMT", "/api/x?a=1"));
            // For PUT the md5 and content type are passed but left out of the signed text.
            Assert.Equal(Expected("PUT\nTue, 01 Dec 2026 10:00:00 GMT\n/api/x"),
                NfonConnector.Sign("s", "PUT", "md5", "application/json", "Tue, 01 Dec 2026 10:00:00 GMT", "/api/x"));
        }

        [Fact]
        public void MistakesInSettingsOrSecretFailTheOpenWithALastError()
        {
            object server = Driver.Create("NfonReplicator.NfonContactSrv");
            // Without apiKey the open throws and still sets a last error.
            Assert.ThrowsAny<Exception>(() => Driver.Call(server, "OpenSourceDatabase", "{ \"apiSecret\": \"x\", \"kNumber\": \"K1234\" }", ""));
            Assert.NotEqual("", Driver.LastError(server));

            // A 403 refusal surfaces as a WebException, and the same status is kept as the last
            // error.
            var refused = Assert.Throws<WebException>(() => Driver.Call(server, "OpenSourceDatabase", Stand.Settings("nfon-phonebook.json").Replace("nfon-secret-1", "wrong"), ""));
            Assert.Contains("403", refused.Message);
            Assert.Contains("403", Driver.LastError(server));
        }
    }
}
