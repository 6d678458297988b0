/*
 * A typed SOAP proxy for the Salesforce partner API: login, query with queryMore paging, and the
 * global and per-object describe calls. SoapHttpClientProtocol sends each call as a wrapped
 * document/literal request in the partner namespace and deserializes the single result element
 * into the classes below. Every call except login attaches SessionHeaderValue as a SOAP header,
 * and the two query calls also attach QueryOptionsValue, so a session from login must be in place
 * before those calls. Records use the separate sobject namespace.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace EsForceReplicator.sforce
{
    /// <summary>
    /// SOAP client of the Salesforce partner API (document/literal), in the form of a web
    /// reference's proxy, with the calls this replicator makes.
    /// </summary>
    [WebServiceBinding(Name = "SoapBinding", Namespace = "urn:partner.soap.sforce.com")]
    public class SforceService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Carries the sessionId taken from a LoginResult. It is sent with every call except login.
        /// </summary>
        public SessionHeader SessionHeaderValue;
        /// <summary>
        /// Optional batch size for query and queryMore.
        /// </summary>
        public QueryOptions QueryOptionsValue;

        public SforceService()
        {
            // The default endpoint is the login server. Later calls go to whatever Url holds at
            // the time of the call.
            this.Url = "https://login.salesforce.com/services/Soap/u/62.0";
        }

        [SoapDocumentMethod("", RequestNamespace = "urn:partner.soap.sforce.com", ResponseNamespace = "urn:partner.soap.sforce.com", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("result")]
        public LoginResult login(string username, string password)
        {
            // Invoke returns the deserialized return values in order; the wrapped response has
            // exactly one, the result element.
            return (LoginResult)this.Invoke("login", new object[] { username, password })[0];
        }

        [SoapHeader("SessionHeaderValue")]
        [SoapHeader("QueryOptionsValue")]
        [SoapDocumentMethod("", RequestNamespace = "urn:partner.soap.sforce.com", ResponseNamespace = "urn:partner.soap.sforce.com", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("result")]
        public QueryResult query(string queryString)
        {
            // Takes a SOQL string. When the result reports done false, its queryLocator feeds
            // queryMore for the next batch.
            return (QueryResult)this.Invoke("query", new object[] { queryString })[0];
        }

        [SoapHeader("SessionHeaderValue")]
        [SoapHeader("QueryOptionsValue")]
        [SoapDocumentMethod("", RequestNamespace = "urn:partner.soap.sforce.com", ResponseNamespace = "urn:partner.soap.sforce.com", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("result")]
        public QueryResult queryMore(string queryLocator)
        {
            // Called again with each new locator until a result reports done true.
            return (QueryResult)this.Invoke("queryMore", new object[] { queryLocator })[0];
        }

        [SoapHeader("SessionHeaderValue")]
        [SoapDocumentMethod("", RequestNamespace = "urn:partner.soap.sforce.com", ResponseNamespace = "urn:partner.soap.sforce.com", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("result")]
        public DescribeGlobalResult describeGlobal()
        {
            // Lists the objects of the organisation, with a label and an API name for each.
            return (DescribeGlobalResult)this.Invoke("describeGlobal", new object[0])[0];
        }

        [SoapHeader("SessionHeaderValue")]
        [SoapDocumentMethod("", RequestNamespace = "urn:partner.soap.sforce.com", ResponseNamespace = "urn:partner.soap.sforce.com", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("result")]
        public DescribeSObjectResult describeSObject(string sObjectType)
        {
            // Expects the API name of an object, as DescribeGlobalSObjectResult.name gives it.
            return (DescribeSObjectResult)this.Invoke("describeSObject", new object[] { sObjectType })[0];
        }
    }

    [XmlType(Namespace = "urn:partner.soap.sforce.com")]
    [XmlRoot(Namespace = "urn:partner.soap.sforce.com", IsNullable = false)]
    public class SessionHeader : SoapHeader
    {
        public string sessionId;
    }

    [XmlType(Namespace = "urn:partner.soap.sforce.com")]
    [XmlRoot(Namespace = "urn:partner.soap.sforce.com", IsNullable = false)]
    public class QueryOptions : SoapHeader
    {
        /// <summary>
        /// By XmlSerializer's Specified convention, batchSize is serialized only while
        /// batchSizeSpecified is true; XmlIgnore keeps the flag itself out of the header.
        /// </summary>
        public int batchSize;

        [XmlIgnore]
        public bool batchSizeSpecified;
    }

    [XmlType(Namespace = "urn:partner.soap.sforce.com")]
    public class LoginResult
    {
        /// <summary>
        /// The instance endpoint that the calls of this session are meant to use.
        /// </summary>
        public string serverUrl;
        public string sessionId;
        public string userId;
    }

    [XmlType(Namespace = "urn:partner.soap.sforce.com")]
    public class QueryResult
    {
        public bool done;

        /// <summary>
        /// Nil once done is true, meaning there are no further batches.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string queryLocator;

        [XmlElement("records")]
        public sObject[] records;

        /// <summary>
        /// The total number of matching rows, not the count in this batch.
        /// </summary>
        public int size;
    }

    /// <summary>
    /// A record: its fields come as the Any elements, in the order of the query's field list.
    /// </summary>
    [XmlType(Namespace = "urn:sobject.partner.soap.sforce.com")]
    public class sObject
    {
        public string type;

        [XmlElement(IsNullable = true)]
        public string Id;

        /// <summary>
        /// Collects every child element that type and Id do not consume, so field values arrive as
        /// untyped XML elements.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Any;
    }

    [XmlType(Namespace = "urn:partner.soap.sforce.com")]
    public class DescribeGlobalResult
    {
        /// <summary>
        /// Each repeated sobjects element becomes one array entry.
        /// </summary>
        [XmlElement("sobjects")]
        public DescribeGlobalSObjectResult[] sobjects;
    }

    [XmlType(Namespace = "urn:partner.soap.sforce.com")]
    public class DescribeGlobalSObjectResult
    {
        public string label;
        public string name;
    }

    [XmlType(Namespace = "urn:partner.soap.sforce.com")]
    public class DescribeSObjectResult
    {
        /// <summary>
        /// Each repeated fields element becomes one array entry.
        /// </summary>
        [XmlElement("fields")]
        public Field[] fields;

        public string label;
        public string name;
    }

    [XmlType(Namespace = "urn:partner.soap.sforce.com")]
    public class Field
    {
        public string label;
        /// <summary>
        /// name is the API name used in queries; label is the display text.
        /// </summary>
        public string name;
    }
}
