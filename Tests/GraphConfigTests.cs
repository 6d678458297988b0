/*
 * Runs GraphConfig's admin queries against the Graph endpoint at Stand.Graph: entity schemas, the
 * mailbox list over several pages, mailbox permissions and contact subfolders. Out appends an out
 * slot, fails the test with the last error when a call returns false, and returns the filled out
 * value. The token comes from GraphToken through Stand.GraphToken, while GetSchema needs none.
 * Schema results are parsed as XML in the EDM namespace, so the tests can check how base types,
 * complex types and enum types are nested.
 */
using System.Linq;
using System.Xml.Linq;
using Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class GraphConfigTests
    {
        static object Config() => Driver.Create("Jallavik.Directory.GraphConfig");

        static string Out(object config, string method, params object[] args)
        {
            // The last error is the assertion message, so a failed call shows why it failed.
            Assert.True((bool)Driver.Call(config, method, args.Concat(new object[] { "out" }).ToArray(), out var all), Driver.LastError(config));
            // The out slot is the last argument, so Last() picks it up.
            return (string)all.Last();
        }

        [Fact]
        public void AdminQueriesReadSchemaMailboxesPermissionsAndSubfolders()
        {
            object config = Config();
            string token = Stand.GraphToken();
            Assert.StartsWith("<EntityType Name=\"contact\"", Out(config, "GetSchema", Stand.Graph, "v1.0", "contact"));

            var mailboxes = JArray.Parse(Out(config, "GetMailboxList", Stand.Graph, token, "v1.0"));
            Assert.Equal(5, mailboxes.Count);    // two pages
            Assert.Equal("Guest", (string)mailboxes[4]["userType"]);
            // A JObject indexer gives null only for a missing property, so this shows jobTitle is
            // left out rather than sent as JSON null.
            Assert.Null(mailboxes[0]["jobTitle"]);

            // The permissions query takes the mailbox list as its JSON input.
            var grants = JArray.Parse(Out(config, "GetMailboxPermissions", Stand.Graph, token, "v1.0", mailboxes.ToString()));
            // Both sides are sorted, so the grants must name exactly the listed mailbox ids,
            // whatever order they come back in.
            Assert.Equal(mailboxes.Select(m => (string)m["id"]).OrderBy(x => x), grants.Select(g => (string)g["principalId"]).OrderBy(x => x));

            var folders = JArray.Parse(Out(config, "GetSubfolders", Stand.Graph, token, "v1.0", "ada.lovelace@example.com"));
            Assert.Equal(new[] { "Customers", "Empty", "Suppliers", "Archive" }, folders.Select(f => (string)f["displayName"]));
        }

        [Fact]
        public void SchemaNestsBaseTypesAndTheComplexAndEnumTypesUsed()
        {
            // CSDL elements sit in this namespace; unqualified names would match nothing.
            XNamespace edm = "http://docs.oasis-open.org/odata/ns/edm";
            var user = XElement.Parse(Out(Config(), "GetSchema", Stand.Graph, "v1.0", "user"));
            // The base type is nested inside the entity's element, and its own base, entity, is
            // nested one level further down.
            var directoryObject = user.Element(edm + "EntityType");
            Assert.Equal("directoryObject", (string)directoryObject.Attribute("Name"));
            Assert.Equal("entity", (string)directoryObject.Element(edm + "EntityType").Attribute("Name"));
            // Single requires exactly one complex type at the top level of user.
            Assert.Equal("assignedLicense", (string)user.Elements(edm + "ComplexType").Single().Attribute("Name"));

            var contact = XElement.Parse(Out(Config(), "GetSchema", Stand.Graph, "v1.0", "contact"));
            Assert.Equal(new[] { "emailAddress", "physicalAddress", "phone" }, contact.Elements(edm + "ComplexType").Select(c => (string)c.Attribute("Name")));
            // The enum is nested inside the complex type that uses it, not at the top level.
            Assert.Equal("phoneType", (string)contact.Elements(edm + "ComplexType").Last().Element(edm + "EnumType").Attribute("Name"));

            // no members of its own; a collection of a type whose name has digits; a type that holds itself
            var group = XElement.Parse(Out(Config(), "GetSchema", Stand.Graph, "v1.0", "group"));
            // Even with no members of its own, group still carries its base type.
            Assert.Equal("directoryObject", (string)group.Element(edm + "EntityType").Attribute("Name"));
            var configuration = XElement.Parse(Out(Config(), "GetSchema", Stand.Graph, "v1.0", "certificateBasedAuthConfiguration"));
            Assert.Equal(new[] { "x509CertificateRule", "publicError" }, configuration.Elements(edm + "ComplexType").Select(c => (string)c.Attribute("Name")));
            // publicError holds no nested copy of itself, so a self-reference does not repeat.
            Assert.Empty(configuration.Elements(edm + "ComplexType").Last().Elements(edm + "ComplexType"));
        }

        [Fact]
        public void UnknownEntityOrRefusedTokenGiveFalseAndTheError()
        {
            object config = Config();
            // An unknown entity gives false and a non-empty last error.
            Assert.False((bool)Driver.Call(config, "GetSchema", Stand.Graph, "v1.0", "nothing", "out"));
            Assert.NotEqual("", Driver.LastError(config));

            Assert.False((bool)Driver.Call(config, "GetMailboxList", Stand.Graph, "not-a-token", "v1.0", "out"));
            // The error is the service's code and message joined by a line break; \r is removed so
            // either line ending compares equal.
            Assert.Equal("InvalidAuthenticationToken\nAccess token validation failure. Invalid audience.", Driver.LastError(config).Replace("\r", ""));

            Assert.False((bool)Driver.Call(config, "GetSubfolders", Stand.Graph, Stand.GraphToken(), "v1.0", "nobody@example.com", "out"));
            Assert.StartsWith("Request_ResourceNotFound\n", Driver.LastError(config).Replace("\r", ""));

            // an empty token: false, and no request (the last error stays)
            Assert.False((bool)Driver.Call(config, "GetMailboxList", Stand.Graph, "", "v1.0", "out"));
            Assert.StartsWith("Request_ResourceNotFound\n", Driver.LastError(config).Replace("\r", ""));
        }
    }
}
