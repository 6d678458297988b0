/*
 * Drives the Dynamics 365 replicator through the Host Driver: it opens with d365.xml or
 * d365-fetch.xml, walks every contact and records the chosen fields. The tests cover paging,
 * including page sizes that divide the record count exactly, a fetch that brings its own page, an
 * encrypted secret, and an unknown entity that fails on the first read.
 */
extern alias D365;
using System.Collections.Generic;
using D365::Jallavik.Directory.Dynamics365;
using D365::Jallavik.Shared.Common.Crypto;
using Host;
using Xunit;

namespace Tests
{
    public class Dynamics365Tests
    {
        /// <summary>
        /// The OData formatted-value annotation of gendercode gives the label text rather than the
        /// stored code.
        /// </summary>
        const string Gender = "gendercode@OData.Community.Display.V1.FormattedValue";

        /// <summary>Opens with the settings and walks every contact; gives the code that ended it.</summary>
        static string Walk(string settings, List<string> seen, params string[] fields)
        {
            object server = Driver.Create("Jallavik.Directory.Dynamics365.Replicate");
            Assert.Equal("eOK", Driver.Name(Driver.Call(server, "OpenSourceDatabase", settings, "")));
            return Driver.Name(Driver.Contacts(server, c =>
            {
                var values = new List<string>();
                foreach (string f in fields)
                    values.Add(f == "jpegPhoto" ? (Driver.Binary(c, f) is byte[] b ? $"PNG:{b[1] == 'P'}" : "none") : Driver.Field(c, f));
                seen.Add(string.Join(" ", values));
            }));
        }

        [Fact]
        public void EntityIsReplicatedOverPagesWithPhotosAndAnnotations()
        {
            var seen = new List<string>();
            // This walk is expected to end on E_ACCESSDENIED after all five contacts.
            Assert.Equal("E_ACCESSDENIED", Walk(Stand.Settings("d365.xml"), seen, "fullname", Gender, "jpegPhoto"));
            Assert.Equal(new[] { "Ada Lovelace Female PNG:True", "Alan Turing Male none", "Grace Hopper Female PNG:True",
                "Edsger Dijkstra Male none", "Frances Allen Female PNG:True" }, seen);
        }

        [Theory]
        [InlineData("d365.xml", "2")]
        [InlineData("d365.xml", "5")]
        [InlineData("d365-fetch.xml", "2")]
        [InlineData("d365-fetch.xml", "5")]
        public void PagingEndsAfterTheLastRecordEvenOnAnExactMultiple(string settings, string pageSize)
        {
            var seen = new List<string>();
            // With five records, page size 2 gives pages of 2, 2 and 1, and page size 5 gives one
            // full page; after a full last page the walk must still stop rather than return more
            // contacts.
            string end = Walk(Stand.Settings(settings).Replace("<PageSize>2</PageSize>", $"<PageSize>{pageSize}</PageSize>"), seen, "fullname");
            Assert.NotEqual("eOK", end);
            Assert.Equal(new[] { "Ada Lovelace", "Alan Turing", "Grace Hopper", "Edsger Dijkstra", "Frances Allen" }, seen);
        }

        [Fact]
        public void AFetchWithItsOwnPageIsPagedOnToTheEnd()
        {
            var seen = new List<string>();
            // The fetch starts at page 1 with two records per page, yet the walk goes on to all
            // five contacts.
            Walk(Stand.Settings("d365-fetch.xml").Replace("<fetch>", "<fetch page=\"1\" count=\"2\">"), seen, "fullname");
            Assert.Equal(5, seen.Count);
        }

        [Fact]
        public void EncryptedSecretIsUsedDecrypted()
        {
            // The secret is encrypted with ReplicatorSettings.EREPLICATOR_GUID as the phrase.
            string secret = ECryptoManager.EncryptString("stand-in-secret-1", ReplicatorSettings.EREPLICATOR_GUID);
            var seen = new List<string>();
            Walk(Stand.Settings("d365-fetch.xml").Replace("stand-in-secret-1", secret), seen, "fullname");
            Assert.Equal(5, seen.Count);
        }

        [Fact]
        public void WrongEntityEndsWithAFailureAndTheRequestError()
        {
            object server = Driver.Create("Jallavik.Directory.Dynamics365.Replicate");
            // The open result is not checked; the failure shows up at GetContactFirst as
            // 0x80004005 (E_FAIL), with the 404 status in the last error.
            Driver.Call(server, "OpenSourceDatabase", Stand.Settings("d365.xml").Replace("<Object>contacts", "<Object>nothing"), "");
            Assert.Equal(unchecked((int)0x80004005), (int)Driver.Call(server, "GetContactFirst", "out"));
            Assert.Contains("StatusCode: 404", Driver.LastError(server));
        }
    }
}
