/*
 * Exercises the Google People replicator server through the host's Driver, which calls its members
 * by name, covering configuration, the sign-in token store, paged replication and field mapping.
 * SignIn writes a token file into the per-client folder the server reads, and ClearStore deletes
 * the whole store root. Tests that need credentials therefore run ClearStore and then SignIn
 * first, so each starts from a known store. The replication test packs that store into an archive,
 * empties it, and passes the archive inside the settings XML, so OpenSourceDatabase has to restore
 * it before it can read.
 */
extern alias People;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using People::EGooglePeopleReplicator;
using Xunit;

namespace Tests
{
    public class GooglePeopleTests
    {
        /// <summary>
        /// The client id that ReadConfigurationData must return from the client file, and the key
        /// EStatics uses to name this client's store folder.
        /// </summary>
        const string ClientId = "123456789012-standin.apps.googleusercontent.com";

        /// <summary>
        /// Driver.Create makes a fresh server per call, but the store on disk is shared and is not
        /// reset by it.
        /// </summary>
        static object Server() => Driver.Create("EGooglePeopleReplicator.EGooglePeopleServer");

        static string ClientFile()
        {
            // The client file is rewritten on every call, so calling ClientFile twice only
            // overwrites the same copy.
            string path = Path.Combine(Stand.Dir, "google-client.json");
            File.WriteAllText(path, Stand.Settings("google-client.json"));
            return path;
        }

        /// <summary>A sign-in's result: the token where the broker's FileDataStore keeps it.</summary>
        static void SignIn()
        {
            // The folder must exist before the write below; CreateDirectory does nothing if it is
            // already there.
            Directory.CreateDirectory(EStatics.GoogleAuthStorePath(ClientId));
            // The file name follows the Google library's FileDataStore scheme of type full name,
            // dash, key, here for a TokenResponse stored under the key "user".
            File.WriteAllText(Path.Combine(EStatics.GoogleAuthStorePath(ClientId), "Google.Apis.Auth.OAuth2.Responses.TokenResponse-user"),
                Stand.Settings("google-token.json"));
        }

        static void ClearStore()
        {
            // Directory.Delete throws when the folder is missing, hence the check; the recursive
            // delete removes the folders of every client, not only ClientId's.
            if (Directory.Exists(EStatics.GoogleAuthStorePathInternal))
                Directory.Delete(EStatics.GoogleAuthStorePathInternal, true);
        }

        /// <summary>
        /// Keeps each report as "step/max text" so a test can compare the sequence of progress
        /// reports.
        /// </summary>
        class Progress : IProgressCallback
        {
            public List<string> Lines = new List<string>();
            public void ProgressInfo(int step, int max, string text) => Lines.Add($"{step}/{max} {text}");
        }

        [Fact]
        public void ConfigurationReadsTheClientFileListsKeysAndPacksTheStore()
        {
            object server = Server();
            Assert.Equal(0, Driver.Call(server, "SetConfigurationData", ClientFile()));
            // The returned array lines up with the parameters by position, with the out slots
            // filled, so Skip(1) passes over the file path and keeps the two out values.
            Driver.Call(server, "ReadConfigurationData", new object[] { ClientFile(), "out", "out" }, out var all);
            Assert.Equal(new[] { ClientId, "GOCSPX-stand-in-secret" }, all.Skip(1));
            Driver.Call(server, "GetConfigurationData", new object[] { "out" }, out all);
            // The packed configuration XML lists the contact keys, and PhoneMobile must be among
            // them.
            Assert.Contains("<Key>PhoneMobile</Key>", (string)all[0]);

            Assert.ThrowsAny<Exception>(() => Driver.Call(server, "SetConfigurationData", "/nonexistent/client.json"));
            // A missing file both throws and leaves its message as the last error.
            Assert.Contains("File not found", Driver.LastError(server));

            ClearStore();
            SignIn();
            Assert.True((bool)Driver.Call(server, "GetAuthStoreBase64", new object[] { "out" }, out all));
            // GetAuthStoreBase64 returns true only once a token has been written, and the packed
            // store begins with "$".
            Assert.StartsWith("$", (string)all[0]);
            Assert.Equal(0, Driver.Call(server, "ResetAuthStore"));
        }

        [Fact]
        public void ReplicationRestoresTheStoreFromTheArchiveAndReadsEveryPage()
        {
            ClearStore();
            SignIn();
            Assert.True(EGoogleAuthstore.AuthstoreFolderToBase64(out string archive));
            ClearStore();

            object server = Server();
            var progress = new Progress();
            // Registered before the open, so the reports from reading the pages are recorded.
            Driver.Call(server, "RegisterProgressCallback", progress);
            // The stored settings carry an empty GoogleAuthStore element; the archive is placed
            // inside it.
            string settings = Stand.Settings("google.xml").Replace("<GoogleAuthStore></GoogleAuthStore>", $"<GoogleAuthStore>{archive}</GoogleAuthStore>");
            Assert.Equal("eOK", Driver.Name(Driver.Call(server, "OpenSourceDatabase", ClientId, settings)));
            Assert.True(EGoogleAuthstore.HasPersistedCredentials(ClientId));
            var names = new List<string>();
            // Contacts calls the action for each contact, and eFALSE is the result once no contact
            // is left.
            Assert.Equal("eFALSE", Driver.Name(Driver.Contacts(server, c => names.Add(Driver.Field(c, "DisplayName")))));
            Assert.Equal(new[] { "Ada Lovelace", "Alan Turing", "Grace Hopper", "Edsger Dijkstra", "Frances Allen" }, names);
            // Five contacts in pages of two give reports at 2, 4 and 5. Only the reports ending in
            // "read" are compared; any other reports are ignored.
            Assert.Equal(new[] { "2/5 contacts read", "4/5 contacts read", "5/5 contacts read" }, progress.Lines.Where(l => l.EndsWith("read")));
        }

        [Fact]
        public void PersonMapsToContactFieldsByType()
        {
            ClearStore();
            SignIn();
            object server = Server();
            Assert.Equal("eOK", Driver.Name(Driver.Call(server, "OpenSourceDatabase", ClientId, Stand.Settings("google.xml"))));
            // The index goes in as a string, and the contact comes back in the out slot at
            // position 1.
            Driver.Call(server, "GetContactAt", new object[] { "0" }, out var all);
            var ada = (EGooglePeopleContact)all[1];
            // EntryID holds the People resource name, while DatabaseName and EntryIDDB are fixed
            // per source.
            Assert.Equal(new[] { "Google", "DB39", "people/c1001", "Ada", "Lovelace", "Analytical Engines" },
                new[] { ada.DatabaseName, ada.EntryIDDB, ada.EntryID, ada.FirstName, ada.LastName, ada.Company });
            // The primary number equals the business number here.
            Assert.Equal(new[] { "+44 20 7946 0001", "+44 7700 900001", "+44 20 7946 0002", "+44 20 7946 0009", "+44 20 7946 0001" },
                new[] { ada.PhoneBusiness, ada.PhoneMobile, ada.PhoneHome, ada.FaxBusiness, ada.PrimaryTelephoneNumber });
            Assert.Equal(new[] { "12 St James's Square", "SW1Y 4JH", "1 Marylebone Rd", "ada@home.example", "https://ada.example", "First programmer." },
                new[] { ada.BusinessAddressStreet, ada.BusinessAddressPostalCode, ada.PrivateAddressStreet, ada.EMail2, ada.WebPageURL, ada.Body });
            // DisplayName is read through GetFieldValue and joins the first and last names.
            Assert.Equal("Ada Lovelace", ada.GetFieldValue("DisplayName"));
            Driver.Call(server, "GetContactAt", new object[] { "1" }, out all);
            // The second contact's second business number lands in PhoneBusiness2.
            Assert.Equal("+44 1908 640405", ((EGooglePeopleContact)all[1]).PhoneBusiness2);
        }

        [Fact]
        public void OpenFailsWithoutUserOrSecretAndWithoutStoredCredentials()
        {
            // user and secret stay from an earlier open in the same process: a new host process
            string output = Stand.RunHost($"EGooglePeopleReplicator.EGooglePeopleServer OpenSourceDatabase {ClientId} <GooglePeopleRoot><SourceUserName>user</SourceUserName></GooglePeopleRoot>");
            // The host prints the call's result and then the last error, indented on the next
            // line; settings that hold only a user name fail to read.
            Assert.Contains("OpenSourceDatabase -> eFAILED\n  last error: Failed to read xml settings!", output);

            object server = Server();
            // Cleared after the server is made and with no SignIn, so this open has neither a
            // stored token nor an archive to use.
            ClearStore();
            Assert.Equal("eFAILED", Driver.Name(Driver.Call(server, "OpenSourceDatabase", ClientId, Stand.Settings("google.xml"))));
            Assert.StartsWith("Google People credentials are not available", Driver.LastError(server));
        }
    }
}
