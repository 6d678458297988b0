/*
 * Drives EsForceReplicator. DoLogin signs in by password or by OAuth from settings XML, and
 * GetObjects and GetObjectAttributes list objects and fields. OpenSourceDatabase takes the
 * settings with the Attributes XML, after which contacts are read batch by batch. Walk collects
 * display name and email per record and checks GetContactNext stays at eFALSE after the end. Other
 * tests cover the proxy, an encrypted token, failed opens, an empty object, and GZipWebRequest
 * against a local HttpListener that checks both directions are gzipped.
 */
extern alias SForce;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Host;
using SForce::EsForceReplicator;
using SForce::Jallavik.Shared.Common.Crypto;
using Xunit;

namespace Tests
{
    public class SalesforceTests
    {
        /// <summary>
        /// Read once for the class and passed as the second argument of every full open.
        /// </summary>
        static readonly string Attributes = Stand.Settings("sforce-attributes.xml");

        static object Replicator() => Driver.Create("EsForceReplicator.EsForceReplicator");

        /// <summary>
        /// Turns each Attribute element into "name=label" for easy comparison.
        /// </summary>
        static string[] Names(string xml) => XElement.Parse(xml).Elements("Attribute").Select(a => (string)a.Attribute("name") + "=" + (string)a.Attribute("label")).ToArray();

        static List<string> Walk(string settings)
        {
            object replicator = Replicator();
            Assert.Equal("eOK", Driver.Name(Driver.Call(replicator, "OpenSourceDatabase", settings, Attributes)));
            var seen = new List<string>();
            Assert.Equal("eFALSE", Driver.Name(Driver.Contacts(replicator, c => seen.Add(Driver.Field(c, "DisplayName") + " " + Driver.Field(c, "Email")))));
            Assert.Equal("eFALSE", Driver.Name(Driver.Call(replicator, "GetContactNext", "out")));    // and stays at the end
            return seen;
        }

        [Fact]
        public void ConfigurationListsObjectsAndTheirFieldsByPassword()
        {
            object replicator = Replicator();
            Assert.Equal(0, Driver.Call(replicator, "DoLogin", Stand.Settings("sforce-password.xml")));
            Driver.Call(replicator, "GetObjects", new object[] { "out" }, out var all);
            // The three objects come back in this order.
            Assert.Equal(new[] { "Contact=Contact", "Account=Account", "Lead=Lead" }, Names((string)all[0]));
            Driver.Call(replicator, "GetObjectAttributes", new object[] { "Contact", "out" }, out all);
            // The field list comes back in the out slot at position 1; Phone is the sixth field.
            Assert.Equal("Phone=Business Phone", Names((string)all[1])[5]);
        }

        [Fact]
        public void TheFirstCallGoesThroughTheProxySet()
        {
            // the service answers as a proxy; a host without a dot is local, and no name is resolved
            object replicator = Replicator();
            // Mode 1 turns the proxy on and 0 turns it off again below.
            Driver.Call(replicator, "SetProxy", 1, "http://127.0.0.1:8106", "", "", "");
            try
            {
                Assert.Equal(0, Driver.Call(replicator, "DoLogin", Stand.Settings("sforce-password.xml").Replace("127.0.0.1:8106", "sforce:8106")));
            }
            finally
            {
                Driver.Call(replicator, "SetProxy", 0, "", "", "", "");
            }
        }

        [Fact]
        public void ConfigurationSignsInByOAuth()
        {
            object replicator = Replicator();
            Assert.Equal(0, Driver.Call(replicator, "DoLogin", Stand.Settings("sforce-oauth.xml")));
            Driver.Call(replicator, "GetObjects", new object[] { "out" }, out var all);
            Assert.Equal(3, Names((string)all[0]).Length);
        }

        [Fact]
        public void ReplicationWalksEveryBatch()
        {
            // the stand-in answers three records a batch: a query and two queryMore calls
            var seen = Walk(Stand.Settings("sforce-password.xml"));
            // Seven records, read as 3 + 3 + 1.
            Assert.Equal(7, seen.Count);
            Assert.Equal("Ada Lovelace ada.lovelace@example.com", seen[0]);
            Assert.Equal("Donald Knuth donald.knuth@example.com", seen[6]);
        }

        [Fact]
        public void ReplicationByOAuthHonoursTheLimit()
        {
            // limitresults of 0 reads everything; 4 stops after four records.
            var seen = Walk(Stand.Settings("sforce-oauth.xml").Replace("limitresults=\"0\"", "limitresults=\"4\""));
            Assert.Equal(4, seen.Count);
        }

        [Fact]
        public void EncryptedTokenIsUsedDecrypted()
        {
            // The token is encrypted with the replicator GUID as key, so a login that succeeds
            // shows the open decrypted it.
            string token = ECryptoManager.EncryptString("sforce-token-1", EsForceSettings.EREPLICATOR_GUID);
            Assert.Equal(7, Walk(Stand.Settings("sforce-password.xml").Replace("sforce-token-1", token)).Count);
        }

        [Fact]
        public void NoAttributesOrAWrongPasswordFailTheOpen()
        {
            object replicator = Replicator();
            // Empty attributes give eFALSE rather than eFAILED; a wrong token gives eFAILED with
            // the login error.
            Assert.Equal("eFALSE", Driver.Name(Driver.Call(replicator, "OpenSourceDatabase", Stand.Settings("sforce-password.xml"), "")));
            Assert.Equal("eFAILED", Driver.Name(Driver.Call(replicator, "OpenSourceDatabase", Stand.Settings("sforce-password.xml").Replace("sforce-token-1", "wrong"), Attributes)));
            Assert.StartsWith("INVALID_LOGIN", Driver.LastError(replicator));
        }

        [Fact]
        public void AnObjectWithoutRecordsIsEmpty()
        {
            object replicator = Replicator();
            Assert.Equal("eOK", Driver.Name(Driver.Call(replicator, "OpenSourceDatabase", Stand.Settings("sforce-password.xml"), "<Object name=\"Lead\"><Attribute name=\"Name\"/></Object>")));
            // An object with no records has no first contact.
            Assert.Equal("eFALSE", Driver.Name(Driver.Call(replicator, "GetContactFirst", "out")));
        }

        [Fact]
        public void RequestsGoGzippedAndRepliesComeBackUnpacked()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8199/");
            // The listener must be started before the request, or the connection would be refused.
            listener.Start();
            var served = Task.Run(() =>
            {
                var context = listener.GetContext();
                var body = new MemoryStream();
                // Unpacking the request body shows it arrived gzipped.
                new GZipStream(context.Request.InputStream, CompressionMode.Decompress).CopyTo(body);
                byte[] answer;
                using (var packed = new MemoryStream())
                {
                    // The inner using disposes the GZipStream before ToArray, which writes out the
                    // gzip trailer; otherwise the answer would be cut short.
                    using (var gz = new GZipStream(packed, CompressionMode.Compress))
                        gz.Write(Encoding.UTF8.GetBytes("answer"), 0, 6);
                    answer = packed.ToArray();
                }
                // The header tells the client to unpack the reply.
                context.Response.AddHeader("Content-Encoding", "gzip");
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
                // Returns the request's Content-Encoding, its Accept-Encoding and its unpacked
                // body, for the check at 567.
                return $"{context.Request.Headers["Content-Encoding"]} {context.Request.Headers["Accept-Encoding"]} {Encoding.UTF8.GetString(body.ToArray())}";
            });
            try
            {
                // With both flags true, the result shows the body sent gzipped and gzip asked for
                // in return.
                var request = new GZipWebRequest(WebRequest.Create("http://127.0.0.1:8199/"), true, true) { Method = "POST" };
                using (var stream = request.GetRequestStream())
                    stream.Write(Encoding.UTF8.GetBytes("question"), 0, 8);
                using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
                    Assert.Equal("answer", reader.ReadToEnd());
                // Result waits for the listener task to finish.
                Assert.Equal("gzip gzip question", served.Result);
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                listener.Stop();
            }
        }
    }
}
