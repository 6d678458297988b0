using CyviTor;

using Jallavik.Directory.GraphTokenLib;

using Newtonsoft.Json.Linq;

using NLog;

using System;
using System.Collections.Generic;

using System.Net;
using System.Runtime.InteropServices;

///////////////////////////////////////////////////////////////////////////////////
// 
namespace Jallavik.Directory.GraphContactServerLib
{
  /// <summary>
  /// Class GraphContactServer
  ///
  /// Class to provide contact data from Graph
  /// </summary>
  /// 
  [ComVisible(true)]
  [Guid("6EA2DF20-27B4-4174-8DAC-4AC0293FCB04")]
  [ProgId("Jallavik.Directory.GraphContactServer")]

  public class GraphContactServer : IGraphContactServer, IContactSrv3, IContactSrv2, IContactSrv
  {

    /////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Logger for NLog
    /// </summary>
    /// 
    internal static Logger NLogger = LogManager.GetLogger("GraphContactServer");

    // Object to return contacts
    private GraphContacts _Contacts = null;

    // Last error message
    private string _LastError = string.Empty;

    /////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// constructor
    /// </summary>
    /// 
    public GraphContactServer()
    {
      // Force TLS1.2 (for unknown reason default TLS1.0 sometimes )
      ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
    }

    public void SetNLogName(string sBaseName)
    {
      try
      {
        NLogExt.SetLogfileName("${var:MSGRAPH}", sBaseName);
      }
      catch(Exception ex)
      {
        NLogger.Trace(ex);
        throw;
      }
    }

    /// <summary>
    /// Initial function called from Collab
    /// </summary>
    /// <param name="sXmlConfig">configuration as string in xml-format </param>
    /// <param name="sProfileName">not used for GraphContactServer</param>
    /// <returns></returns>
    public E_RESULT_CODES OpenSourceDatabase(string sXmlConfig, string sProfileName)
    {
      try
      {
        // Initialize configuration parameters
        AppSetSrv.Instance.Init(sXmlConfig);
        NLogger.Debug(AppSetSrv.Instance.AsString());

        // Fetch application token
        GraphToken token = new GraphToken();

        JObject ojson = new JObject()
        {
          { "Instance", AppSetSrv.Instance.InstanceRef},
          { "ApiUrl", AppSetSrv.Instance.AppUri},
          { "ClientId", AppSetSrv.Instance.ClientId},
          { "ClientSecret", AppSetSrv.Instance.ClientSecret},
          { "Tenant", AppSetSrv.Instance.Tenant}
        };

        // Without a token nothing can be read: the open fails with the token's error
        if (!token.GetToken(ojson.ToString(), out string atoken))
        {
          token.GetLastError(out _LastError);
          return E_RESULT_CODES.eFAILED;
        }

        // Store token
        AppSetSrv.Instance.AppToken = atoken;
        // If 'tree-walking' is chosen
        // -> Fetch all subfolders, and store them in the folder setting
        // Only necessary if not explicitely selecting users
        if (!AppSetSrv.Instance.SelectUsers && AppSetSrv.Instance.Recurse)

        {
          // Function will fetch all subfolders of folders listed
          // in AppSetSrv.Instance.Folders and add them to this list
          ProcessSubFolders pF = new ProcessSubFolders(AppSetSrv.Instance.Folders);

          // Rewrite settings list
          // -> Add new subfolders
          foreach (KeyValuePair<string, string> data in pF.GetPreparedFolders())
          {
            if (!AppSetSrv.Instance.Folders.Contains(data))
              AppSetSrv.Instance.Folders.Add(data);
          }
        }

        // Instantiate global Contacts object
        _Contacts = new GraphContacts();

        return E_RESULT_CODES.eOK;
      }
      catch (Exception ex)
      {
        NLogger.Error(ex);
        _LastError = ex.Message;
      }

      return E_RESULT_CODES.eFAILED;

    } // end OpenSourceDatabase

    /// <summary>
    /// Dispose objects
    /// </summary>
    public E_RESULT_CODES CloseSourceDatabase()
    {
      try
      {
        if (_Contacts != null)
        {
          NLogger.Debug("");
          _Contacts = null;
        }

        return E_RESULT_CODES.eOK;
      }
      catch (Exception ex)
      {
        NLogger.Error(ex);
        _LastError = ex.Message;
      }

      return E_RESULT_CODES.eFAILED;
    }

    /// <summary>
    /// Fetch first contact
    /// </summary>
    /// <param name="ppContact">just found contact
    /// -> out-parameter</param>
    /// <returns>
    /// E_RESULT_CODE
    /// </returns>
    public E_RESULT_CODES GetContactFirst(out IECOMContact ppContact)
    {
      try
      {
        if (AppSetSrv.Instance.SelectUsers)
          return _Contacts.GetUserFirst(out ppContact);
        else
          return _Contacts.GetContactFirst(out ppContact);
      }
      catch (Exception ex)
      {
        NLogger.Error(ex);
        _LastError = ex.Message;
        ppContact = null;
      }

      return E_RESULT_CODES.eFAILED;

    } // end GetContactFirst

    /// <summary>
    /// Fetch next contact
    /// </summary>
    /// <param name="ppContact">just found contact
    /// -> out-parameter</param>
    /// <returns>
    /// E_RESULT_CODE
    /// </returns>
    public E_RESULT_CODES GetContactNext(out IECOMContact ppContact)
    {
      try
      {
        return _Contacts.GetContactNext(out ppContact);
      }
      catch (Exception ex)
      {
        NLogger.Error(ex);
        _LastError = ex.Message;
        ppContact = null;
      }

      return E_RESULT_CODES.eFAILED;

    } // end GetContactNext

    /// <summary>
    /// Contacts are read in order only
    /// </summary>
    public E_RESULT_CODES GetContactAt(int nIndex, out IECOMContact ppContact)
    {
      throw new NotImplementedException();
    }

    public void GetLastError(out string strError)
    {
      strError = _LastError;
    }

    public void RegisterProgressCallback(object pCallBack)
    {
    }

    /// <summary>
    /// Set proxy settings
    /// </summary>
    /// <param name="bUse"></param>
    /// <param name="sSrv"></param>
    /// <param name="sByP"></param>
    /// <param name="sUsr"></param>
    /// <param name="sPwd"></param>
    public void SetProxy(int bUse, string sSrv, string sByP, string sUsr, string sPwd)
    {
      AppSetSrv.Instance.ProxyUse = Convert.ToBoolean(bUse);
      AppSetSrv.Instance.ProxySvr = sSrv;
      AppSetSrv.Instance.ProxyByP = sByP;
      AppSetSrv.Instance.ProxyUsr = sUsr;
      AppSetSrv.Instance.ProxyPwd = sPwd;
    }
  }// eof class
} //eof namespace
