/*
 * Declares the two COM interfaces through which the host drives the Business Central connector.
 * The factory returns the configuration object. Its string properties carry the connection
 * settings, and its methods sign in and list environments, companies, entities and entity
 * properties, each reporting success as a bool with the data in an out string.
 */
using System;
using System.Runtime.InteropServices;

namespace Jallavik.Directory.DynamicsBC
{
    /// <summary>
    /// COM interface of the factory the host creates by ProgId.
    /// </summary>
    [ComVisible(true)]
    [Guid("3D2B8E61-5A7C-4F0E-9B13-6C4A2E8D1F57")]
    public interface IDynamicsBCConfigFactory
    {
        IDynamicsBCConfig GetInstance();
    }

    /// <summary>
    /// COM interface of the configuration: everything the host does after GetInstance goes
    /// through it.
    /// </summary>
    [ComVisible(true)]
    [Guid("8F4C1A27-6E3B-4D95-A0C8-5B7E2F9D3A16")]
    public interface IDynamicsBCConfig
    {
        /// <summary>
        /// These members carry no DispIds, so the vtable slots follow declaration order; new
        /// members belong at the end.
        /// </summary>
        String BaseUrl { get; set; }
        String Platform { get; set; }
        String Version { get; set; }
        String TenantId { get; set; }
        String ClientId { get; set; }
        String ClientSecret { get; set; }
        String CertificateName { get; set; }
        String Environment { get; set; }
        String Company { get; set; }
        String CompanyId { get; set; }
        int Pagesize { get; set; }
        String Filter { get; set; }
        String Entity { get; set; }
        String AsXml { get; set; }
        String FieldMapping { get; set; }

        void SetProxy(int bUse, String sSrv, String sByP, String sUsr, String sPwd);
        bool Login();
        bool Environments(out String jsoEnvironment);
        bool Companies(out String jsoCompanies);
        bool Properties(String entity, out String jsonProperties);
        bool Entities(bool all, out String jsonEntities);
    }
}
