/*
 * Tests the Business Central configuration as the host would use it: the instance comes from the
 * factory, and its settings are set through AsXml. The tests log in, list environments, companies,
 * entities and the properties of an entity, then set the field mapping and read it back. They also
 * check that markup characters in a filter survive an AsXml round trip, that an encrypted secret
 * is used decrypted, that an unknown or empty entity has no properties, and that a missing or
 * wrong secret fails the login.
 */
extern alias BC;
using System.Linq;
using BC::Jallavik.Directory.DynamicsBC;
using BC::Jallavik.Shared.Common.Crypto;
using Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class DynamicsBCTests
    {
        /// <summary>The configuration as the host gets it: factory by ProgId, then GetInstance.</summary>
        static object Config(string settings)
        {
            object config = Driver.Call(Driver.Create("Jallavik.Directory.DynamicsBC.ConfigFactory"), "GetInstance");
            Driver.Set(config, "AsXml", settings);
            DynamicsBCConfig.Instance.AccessToken = "";    // no token left from an earlier test
            return config;
        }

        /// <summary>
        /// Calls the method with the given arguments plus an "out" placeholder, asserts that it
        /// returns true, and parses the last out value as a JSON array.
        /// </summary>
        static JArray Out(object config, string method, params object[] args)
        {
            Assert.True((bool)Driver.Call(config, method, args.Concat(new object[] { "out" }).ToArray(), out var all));
            return JArray.Parse((string)all.Last());
        }

        [Fact]
        public void ConfigurationReadsEnvironmentsCompaniesEntitiesAndProperties()
        {
            object config = Config(Stand.Settings("bc.xml"));
            // AsXml gives the settings back, with the tenant id set.
            Assert.Contains("<TenantId>backend-tenant</TenantId>", (string)Driver.Get(config, "AsXml"));
            Assert.True((bool)Driver.Call(config, "Login"));
            Assert.Equal(new[] { "Production", "Sandbox" }, Out(config, "Environments").Select(e => (string)e["name"]));
            Assert.Equal(new[] { "CRONUS USA, Inc.", "My Company" }, Out(config, "Companies").Select(e => (string)e["name"]));
            // With "false", Entities lists four entities; with "true", it lists seven.
            Assert.Equal(new[] { "contacts", "customers", "vendors", "salesOrders" }, Out(config, "Entities", "false").Select(e => (string)e["Name"]));
            Assert.Equal(7, Out(config, "Entities", "true").Count);
            var properties = Out(config, "Properties", "contacts").Select(p => (string)p["Name"]).ToList();
            Assert.Equal("id", properties.First());
            Assert.Equal("picture", properties.Last());

            Driver.Set(config, "FieldMapping", Stand.Settings("bc-fields.xml"));
            // The mapping reads back as the field ids joined by ", "; for bc-fields.xml it also
            // ends in an "&$expand=picture" query part, while the two-field mapping below has
            // none.
            Assert.Equal("displayName, email, phoneNumber&$expand=picture", Driver.Get(config, "FieldMapping"));
            Driver.Set(config, "FieldMapping", "<Fields><Field ids=\"displayName\"/><Field ids=\"email\"/></Fields>");
            Assert.Equal("displayName, email", Driver.Get(config, "FieldMapping"));

            // what AsXml gives is read back the same, markup characters too
            Driver.Set(config, "AsXml", Stand.Settings("bc.xml").Replace("<Filter></Filter>", "<Filter>city eq 'A &amp; B' and no lt 5 &lt; 6</Filter>"));
            // What AsXml gives is set again: the escaped & and < must come back as one & and one
            // <, not as "&amp;" or "&lt;".
            Driver.Set(config, "AsXml", (string)Driver.Get(config, "AsXml"));
            Assert.Equal("city eq 'A & B' and no lt 5 < 6", DynamicsBCConfig.Instance.Filter);
        }

        [Fact]
        public void EncryptedSecretIsUsedDecrypted()
        {
            string secret = ECryptoManager.EncryptString("stand-in-secret-1", DynamicsBCConfig.EREPLICATOR_GUID);
            object config = Config(Stand.Settings("bc.xml").Replace("stand-in-secret-1", secret));
            // ClientSecret gives the plain secret back.
            Assert.Equal("stand-in-secret-1", Driver.Get(config, "ClientSecret"));
            Assert.True((bool)Driver.Call(config, "Login"));
        }

        [Fact]
        public void UnknownOrEmptyEntityHasNoProperties()
        {
            object config = Config(Stand.Settings("bc.xml"));
            Assert.True((bool)Driver.Call(config, "Login"));
            // An unknown entity name and an empty one both make Properties return false.
            Assert.False((bool)Driver.Call(config, "Properties", "nothing", "out"));
            Assert.False((bool)Driver.Call(config, "Properties", "", "out"));
            // a count the service does not give is none
            Assert.Equal(0, DynamicsBCConnect.GetEntityCount());
        }

        [Fact]
        public void LoginFailsWithoutOrWithARefusedSecret()
        {
            // A login with an empty secret and one with a wrong secret both return false.
            Assert.False((bool)Driver.Call(Config(Stand.Settings("bc.xml").Replace("stand-in-secret-1", "")), "Login"));
            Assert.False((bool)Driver.Call(Config(Stand.Settings("bc.xml").Replace("stand-in-secret-1", "wrong")), "Login"));
        }
    }
}
