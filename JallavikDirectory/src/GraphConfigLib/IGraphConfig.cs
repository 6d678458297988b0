namespace Jallavik.Directory.GraphConfigLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM clients call through this interface. Its member order sets the slot layout that
    /// early-bound clients depend on. It has no Guid attribute, so the interface ID is generated
    /// from names and signatures, and changing a signature changes it. Strings cross as BSTR, and
    /// out strings come back as caller-owned BSTRs.
    /// </summary>
    [ComVisible(true)]
    public interface IGraphConfig
    {
        /// <summary>
        /// get entity schema for entity specified by given parameter
        /// </summary>
        /// <param name="apiurl">api url used to retrieve underlying schema</param>
        /// <param name="apiversion">the api's version, e.g 'v1.0' or 'beta'</param>
        /// <param name="sEntity">name of entity to retrieve schema of</param>
        /// <param name="xmlSchema">returned xml schema as string</param>
        /// <returns>true on success, otherwise false</returns>
        bool GetSchema(string apiurl, string apiversion, string sEntity, out string xmlSchema);

        /// <summary>
        /// retrieve array of organisation's mailboxes in json format
        /// </summary>
        /// <param name="apiurl">api url used to retrieve underlying schema</param>
        /// <param name="appstoken">access token of entra application</param>
        /// <param name="apiversion">API version</param>        
        /// <param name="jsonMailboxList">returned json string</param>
        /// <returns>true on success, otherwise false</returns>
        bool GetMailboxList(string apiurl, string appstoken, string apiversion, out string jsonMailboxList);

        /// <summary>
        /// retrieve array of organisation's mailbox permissions in json format
        /// </summary>
        /// <param name="apiurl">api url used to retrieve underlying schema</param>
        /// <param name="appstoken">access token of entra application</param>
        /// <param name="apiversion">API version</param>        
        /// <param name="jsonMailboxList">[in] json string with array mailbox data</param>
        /// <param name="jsonPermissions">[out] api result</param>
        /// <returns>true on success, otherwise false</returns>
        bool GetMailboxPermissions(
            string apiurl,
            string appstoken,
            string apiversion,
            string jsonMailboxList,
            out string jsonPermissions
            );

        /// <summary>
        /// retrieve array of mailbox subfolders in json format
        /// </summary>
        /// <param name="apiurl">api url used to retrieve underlying schema</param>
        /// <param name="appstoken">access token of entra application</param>
        /// <param name="apiversion">API version</param>        
        /// <param name="upn">name of the mailbox</param>
        /// <param name="jsonSubfolderList">returned json string</param>
        /// <returns>true on success, otherwise false</returns>
        bool GetSubfolders(string apiurl, string appstoken, string apiversion, string upn, out string jsonSubfolderList);

        /// <summary>
        /// retrieves last error messagespecified by parameter
        /// </summary>
        /// <param name="sError">last error message</param>
        void GetLastError(out string sError);

        /// <summary>
        /// set proxy configuration
        /// </summary>
        /// <param name="bUse">flag if to use at all</param>
        /// <param name="sSrv">proxy server url</param>
        /// <param name="sByP">proxy bypass list, each separted by ';'</param>
        /// <param name="sUsr">proxy user name, optional</param>
        /// <param name="sPwd">proxy user password, optional</param>
        void SetProxy(bool bUse, string sSrv, string sByP, string sUsr, string sPwd);
    }
}
