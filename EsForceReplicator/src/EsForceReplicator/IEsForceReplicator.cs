using System.Runtime.InteropServices;
using CyviTor;

namespace EsForceReplicator
{
    /// <summary>
    /// COM interface of the replicator: a contact server, and the configuration calls of the
    /// host's setup screen.
    /// </summary>
    [ComVisible(true), Guid("5E3F7A21-9C4B-4D6E-8F12-A7B3C5D9E041")]
    public interface IEsForceReplicator : IContactSrv3
    {
        int DoLogin(string sXmlSettings);
        int GetObjects(out string sXmlObjects);
        int GetObjectAttributes(string sObject, out string sXmlMetaData);
    }

    /// <summary>
    /// Settings AuthenticationType: 1 is OAuth, any other value Password.
    /// </summary>
    public enum eAuthenticationType
    {
        Password = 0,
        OAuth = 1
    }
}
