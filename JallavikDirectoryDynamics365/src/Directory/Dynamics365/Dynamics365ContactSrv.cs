/*
 * Exposes the Dynamics 365 reader to COM clients as a replication source: OpenSourceDatabase loads
 * the settings and creates the paging reader, GetContactFirst and GetContactNext walk the records,
 * and CloseSourceDatabase disposes the reader's HTTP client. The open, close and read methods
 * catch every exception, log it, keep its message for GetLastError and return E_FAIL instead of
 * letting it cross the COM boundary.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

using CyviTor;

namespace Jallavik.Directory.Dynamics365
{
    [ComVisible(true)]
    [ProgId("Jallavik.Directory.Dynamics365.Replicate")]
    [Guid("B1B5FE31-2C5F-4891-A049-0C79AB29114E")]
    public class Dynamics365ContactSrv : IContactSrv3
    {
        internal String _AuthToken = String.Empty;


        /// <summary>
        /// Holds the message of the most recent caught exception; it is not cleared on success, so
        /// GetLastError can report an older failure after later calls succeed.
        /// </summary>
        internal String _LastError = String.Empty;
        static internal NLog.Logger m_Log = NLog.LogManager.GetCurrentClassLogger();

        Dynamics365Contacts _Contacts;

        public void SetNLogName(string sBaseName)
        {
            try
            {
                NLogExt.SetLogfileName("${var:DYNAMICS365}", sBaseName);
            }
            catch (Exception exception)
            {
                m_Log.Trace(exception);
                throw exception;
            }
        }

        public E_RESULT_CODES OpenSourceDatabase(string sXmlConfiguration, string sExtra)
        {
            try
            {
                // Settings must be loaded first, because the reader's field initializer builds its
                // HTTP client from them, including the page size, query mode and proxy values.
                ReplicatorSettings.Init(sXmlConfiguration, sExtra);

                m_Log.Debug("Create Dynamics365Contacts. " + ReplicatorSettings.AppUri);
                _Contacts = new Dynamics365Contacts();
                return E_RESULT_CODES.S_OK;
            }
            catch (Exception exception)
            {
                m_Log.Error(exception);
                _LastError = exception.Message;
            }
            return E_RESULT_CODES.E_FAIL;
        }

        public E_RESULT_CODES CloseSourceDatabase()
        {
            try
            {
                m_Log.Debug(MethodBase.GetCurrentMethod().ToString());
                // Closing without a prior open, or closing twice, does nothing because of the
                // null-conditional call and the reset below.
                _Contacts?.Close();
                _Contacts = null;
                return E_RESULT_CODES.S_OK;
            }
            catch (Exception exception)
            {
                m_Log.Error(exception);
                _LastError = exception.Message;
            }
            return E_RESULT_CODES.E_FAIL;
        }

        public E_RESULT_CODES GetContactFirst(out IECOMContact ppContact)
        {
            try
            {
                // Without a successful OpenSourceDatabase, _Contacts is null, so the call throws
                // NullReferenceException and the caller gets E_FAIL with ppContact set to null.
                return _Contacts.GetContactFirst(out ppContact);
            }
            catch (Exception exception)
            {
                m_Log.Error(exception);
                _LastError = exception.Message;
                ppContact = null;
            }
            return E_RESULT_CODES.E_FAIL;
        }
        public E_RESULT_CODES GetContactNext(out IECOMContact ppContact)
        {
            try
            {
                return _Contacts.GetContactNext(out ppContact);
            }
            catch (Exception exception)
            {
                m_Log.Error(exception);
                _LastError = exception.Message;
                ppContact = null;
            }
            return E_RESULT_CODES.E_FAIL;
        }

        public E_RESULT_CODES GetContactAt(Int32 nIndex, out IECOMContact ppContact)
        {
            m_Log.Debug(MethodBase.GetCurrentMethod().ToString());
            throw new NotImplementedException();
        }

        public void GetLastError(out string strError)
        {
            strError = _LastError;
        }

        public void RegisterProgressCallback(object pCallBack) {}

        /// <summary>
        /// Proxy values are read only when the HTTP handler is built inside OpenSourceDatabase, so
        /// calling this after the source is open does not change the running client; any nonzero
        /// bUse enables the proxy.
        /// </summary>
        public void SetProxy(Int32 bUse, String sSrv, String sByP, String sUsr, String sPwd)
        {
            ReplicatorSettings.ProxyUse = bUse != 0;
            ReplicatorSettings.ProxySvr = sSrv;
            ReplicatorSettings.ProxyByP = sByP;
            ReplicatorSettings.ProxyUsr = sUsr;
            ReplicatorSettings.ProxyPwd = sPwd;
        }
    }

}
