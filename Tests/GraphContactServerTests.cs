/*
 * Opens GraphContactServer with stored settings, walks every contact and closes, turning each
 * contact into one space-joined line of the chosen fields. Edits to the settings text switch
 * folder recursion, add folders, change the account-status filter or remove the schema, and the
 * tests compare the lines that result. A refused client secret must fail the open itself.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Host;
using Xunit;

namespace Tests
{
    public class GraphContactServerTests
    {
        /// <summary>
        /// Each call uses a fresh server; the settings go in as the first argument and the second
        /// is left empty.
        /// </summary>
        static List<string> Walk(string settings, params string[] fields)
        {
            object server = Driver.Create("Jallavik.Directory.GraphContactServer");
            Assert.Equal("eOK", Driver.Name(Driver.Call(server, "OpenSourceDatabase", settings, "")));
            var seen = new List<string>();
            Assert.Equal("eFALSE", Driver.Name(Driver.Contacts(server, c =>
            {
                var values = new List<string>();
                foreach (string f in fields)
                    values.Add(f == "jpegPhoto" ? (Driver.Binary(c, f) is byte[] b ? $"PNG:{b[1] == 'P' && b[2] == 'N'}" : "none") : Driver.Field(c, f));
                seen.Add(string.Join(" ", values));
            })));
            // Closing after the walk must also succeed.
            Assert.Equal("eOK", Driver.Name(Driver.Call(server, "CloseSourceDatabase")));
            return seen;
        }

        [Fact]
        public void FoldersAndEverySubfolderAreReadOverPagesWithTheirPhotos()
        {
            // default folder over two pages, then Customers, Empty (skipped), Suppliers, Archive
            // (empty), and the subfolders found below Customers at two levels
            Assert.Equal(new[] {
                "c-001 blaise@calc.example PNG:True", "c-002 charles@engines.example none", "c-003 dorothy@naca.example PNG:True",
                "c-101 emmy@algebra.example PNG:True", "c-401 hedy@radio.example none", "c-402 katherine@nasa.example PNG:True",
                "c-201 john@ias.example none", "c-301 kurt@ias.example PNG:True" },
                Walk(Stand.Settings("graphcontacts.xml"), "id", "emailAddresses[0].address", "jpegPhoto"));
        }

        [Fact]
        public void WithoutRecurseOnlyTheConfiguredFoldersAreRead()
        {
            // With recursion off and Suppliers added by id, only the default folder and Suppliers
            // are read, so the Customers subfolders and their contacts drop out.
            string settings = Stand.Settings("graphcontacts.xml").Replace("<Recurse>1</Recurse>", "<Recurse>0</Recurse>")
                .Replace("</Folders>", "<item upn=\"ada.lovelace@example.com\" folder=\"F-suppliers\"/></Folders>");
            Assert.Equal(new[] { "c-001", "c-002", "c-003", "c-401", "c-402" }, Walk(settings, "id"));
        }

        [Fact]
        public void UsersAreFilteredByAccountStatus()
        {
            string settings = Stand.Settings("graphusers.xml");
            // Enabled keeps four of the five users, guests included; Disabled keeps only the one
            // remaining user.
            Assert.Equal(new[] { "Ada Lovelace", "Alan Turing", "Grace Hopper", "Guest Visitor" }, Walk(settings, "displayName"));
            Assert.Equal(new[] { "Ken Thompson" }, Walk(settings.Replace(">Enabled<", ">Disabled<"), "displayName"));
            // with no schema the filter starts the query
            string noSchema = Regex.Replace(settings, "<Schema>.*</Schema>", "<Schema/>", RegexOptions.Singleline);
            Assert.Equal(new[] { "Ken Thompson" }, Walk(noSchema.Replace(">Enabled<", ">Disabled<"), "displayName"));
            // unfiltered; the user list is the one result set, whatever folders the settings hold too
            Assert.Equal(5, Walk(settings.Replace("<FilterStatus>Enabled</FilterStatus>", "").Replace("<Folders/>",
                "<Folders><item upn=\"ada.lovelace@example.com\" folder=\"ada.lovelace@example.com\"/></Folders>"), "displayName").Count);
        }

        [Fact]
        public void RefusedSecretFailsTheOpenWithTheRefusal()
        {
            object server = Driver.Create("Jallavik.Directory.GraphContactServer");
            // Only the secret differs from the working settings, so the refusal code must come
            // from the token request.
            Assert.Equal("eFAILED", Driver.Name(Driver.Call(server, "OpenSourceDatabase", Stand.Settings("graphcontacts.xml").Replace("stand-in-secret-1", "wrong"), "")));
            Assert.Contains("AADSTS7000215", Driver.LastError(server));
        }
    }
}
