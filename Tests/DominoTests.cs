/*
 * Drives the Domino replicator and its configuration object through the Host Driver by ProgId,
 * against the server that domino.xml points to. Results are compared by code name, such as "eOK",
 * "eFALSE" and "eFAILED". The tests cover a full walk over five records, reads by index, an
 * encrypted password, a refused password, how error replies are logged, and how the configuration
 * lists APIs, views and fields, both through out arrays and through a callback.
 */
extern alias Domino;
using System.Collections.Generic;
using System.Linq;
using Domino::Jallavik.Directory.Domino;
using Domino::Jallavik.Shared.Common.Crypto;
using Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class DominoTests
    {
        /// <summary>
        /// Creates the server and asserts the code name that OpenSourceDatabase returns, so a
        /// failing open can be checked too.
        /// </summary>
        static object Open(string settings, string expected = "eOK")
        {
            object server = Driver.Create("Jallavik.Directory.Domino.Replicate");
            Assert.Equal(expected, Driver.Name(Driver.Call(server, "OpenSourceDatabase", settings, "")));
            return server;
        }

        /// <summary>
        /// The index goes to GetContactAt as a string; all[1] is the contact out value, read by
        /// field name, or null when no contact came back.
        /// </summary>
        static string At(object server, int index, string field, string expected = "eOK")
        {
            Assert.Equal(expected, Driver.Name(Driver.Call(server, "GetContactAt", new object[] { index.ToString() }, out var all)));
            return all[1] == null ? null : Driver.Field(all[1], field);
        }

        [Fact]
        public void ReplicationReadsEveryRecordAcrossBlocks()
        {
            object server = Open(Stand.Settings("domino.xml"));
            var names = new List<string>();
            // A full walk ends on eFALSE, the code after the last record, not on eOK; each contact
            // adds its "@index" and its last name.
            Assert.Equal("eFALSE", Driver.Name(Driver.Contacts(server, c => names.Add(Driver.Field(c, "@index") + " " + Driver.Field(c, "LastName")))));
            Assert.Equal(new[] { "1 Hopper", "2 Turing", "3 Lamarr", "4 Knuth", "5 Liskov" }, names);
            Assert.Equal("eOK", Driver.Name(Driver.Call(server, "CloseSourceDatabase")));
        }

        [Fact]
        public void AnIndexLoadsTheBlockThatHoldsItAndThePastEndGivesFalse()
        {
            object server = Open(Stand.Settings("domino.xml"));
            // GetContactAt counts from 0, so index 4 gives the fifth record, whose "@index" is 5;
            // reading index 1 after it goes back to an earlier record.
            Assert.Equal("Liskov", At(server, 4, "LastName"));
            Assert.Equal("Turing", At(server, 1, "LastName"));
            // Index 5 is one past the last record: the code is eFALSE and no contact is given.
            Assert.Null(At(server, 5, "LastName", "eFALSE"));
        }

        [Fact]
        public void EncryptedPasswordIsUsedDecrypted()
        {
            // The password is encrypted with EDominoSettings.EREPLICATOR_GUID as the phrase, and
            // the open is expected to succeed with the decrypted value.
            string pass = ECryptoManager.EncryptString("domino-pass-1", EDominoSettings.EREPLICATOR_GUID);
            object server = Open(Stand.Settings("domino.xml").Replace("value=\"domino-pass-1\"", $"value=\"{pass}\""));
            Assert.Equal("Hopper", At(server, 0, "LastName"));
        }

        [Fact]
        public void WrongPasswordFailsTheOpenWithALastError()
        {
            object server = Open(Stand.Settings("domino.xml").Replace("domino-pass-1", "wrong"), "eFAILED");
            // After the failed open, the reason is read from the server's last error.
            Assert.Contains("Authenticate async failed", Driver.LastError(server));
        }

        [Fact]
        public void ErrorRepliesAreLoggedWithTheirDetail()
        {
            // An error object with code and message is logged after the prefix as "code message.";
            // a reply without "error" is logged as indented JSON, hence the space in "\"status\":
            // 400".
            EDominoLogger.Error("Reply:", JObject.Parse("{\"error\":{\"code\":\"E42\",\"message\":\"no view\"}}"));
            Assert.EndsWith(";Reply: E42 no view.", EDominoLogger.LastError());
            EDominoLogger.Error("Reply:", JObject.Parse("{\"status\":400}"));
            Assert.Contains(";Reply: {", EDominoLogger.LastError());
            Assert.Contains("\"status\": 400", EDominoLogger.LastError());
        }

        /// <summary>
        /// Records each value found as "key:value:optional", in the order the callbacks come.
        /// </summary>
        class Values : IDominoValueCallback
        {
            public List<string> Found = new List<string>();
            public void OnValueFound(string key, string value, string optional) => Found.Add($"{key}:{value}:{optional}");
        }

        [Fact]
        public void ConfigurationListsApisViewsAndFields()
        {
            object config = Driver.Create("Jallavik.Directory.Domino.EDominoConfig");
            // Each setting is set on its own; Api and View start out empty.
            foreach (var kv in new Dictionary<string, string> { ["Url"] = "http://127.0.0.1:8102/api", ["User"] = "replicator",
                ["Pass"] = "domino-pass-1", ["Authentication"] = "0", ["Api"] = "", ["View"] = "" })
                Driver.Set(config, kv.Key, kv.Value);
            Assert.True((bool)Driver.Call(config, "Login"));

            // ViewsR fails while Api is empty and leaves the reason in the last error; FieldsR
            // fails in the same way until View is set.
            Assert.False((bool)Driver.Call(config, "ViewsR", new object[] { "out" }, out var all));
            Assert.Contains("Api must be set first", EDominoLogger.LastError());
            Assert.True((bool)Driver.Call(config, "ApiNamesR", new object[] { "out" }, out all));
            Assert.Equal(new[] { "names", "crm" }, (string[])all[0]);
            Driver.Set(config, "Api", "names");
            Assert.True((bool)Driver.Call(config, "ViewsR", new object[] { "out" }, out all));
            Assert.Equal(new[] { "People", "Groups" }, (string[])all[0]);
            Assert.False((bool)Driver.Call(config, "FieldsR", new object[] { "out", "out" }, out all));
            Driver.Set(config, "View", "People");
            Assert.True((bool)Driver.Call(config, "FieldsR", new object[] { "out", "out" }, out all));
            Assert.Equal(new[] { "@index", "@unid", "email", "FirstName", "LastName", "OfficePhone" }, (string[])all[0]);
            // Field ids and their display names come back as two out arrays of the same order.
            Assert.Equal(new[] { "@index", "Document id", "E-mail", "First name", "Last name", "Office phone" }, (string[])all[1]);

            var values = new Values();
            Driver.Call(config, "SetCallback", values);
            // Views gives its results through the callback instead of an out array, with an empty
            // optional part.
            Assert.True((bool)Driver.Call(config, "Views"));
            Assert.Equal(new[] { "view:People:", "view:Groups:" }, values.Found);
            Assert.True((bool)Driver.Call(config, "Logout"));
        }
    }
}
