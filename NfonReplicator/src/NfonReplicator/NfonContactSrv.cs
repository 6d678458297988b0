/*
 * COM-visible contact source that a host drives to pull NFON phone book entries or extensions.
 * SetProxy may set proxy values first. OpenSourceDatabase then stores the configuration in the
 * shared NfonConfig and tests the connection. GetContactFirst starts paging and GetContactNext
 * continues it, and CloseSourceDatabase drops the enumerator and shuts NLog down. Each public
 * method implements the matching member of all three interfaces.
 */
using CyviTor;
using System;
using System.Runtime.InteropServices;

namespace NfonReplicator
{
    [Guid("F4CFBBE9-17C7-44DB-93F6-12372CD30179")]
    [ProgId("NfonReplicator.NfonContactSrv")]
    [ComVisible(true)]
    public class NfonContactSrv : IContactSrv3, IContactSrv2, IContactSrv
    {
        /// <summary>
        /// Created by OpenSourceDatabase and cleared by CloseSourceDatabase. The contact methods
        /// dereference it, so they need a successful open first.
        /// </summary>
        private NfonContacts _contacts;
        #region IXMEREX_ContactSrvLib methods
        /// <summary>
        /// parses the configuration and checks the connection to the web service
        /// </summary>
        public E_RESULT_CODES OpenSourceDatabase(string sConfiguration, string sExtra)
        {
            try
            {
                NfonConfig.ParseConfig(sConfiguration);
                NfonReplicatorLog.Debug("Connect to host: " + NfonConfig.host);
                
                _contacts = new NfonContacts();
                // A single GET on the customer resource serves as the connection test. It reads
                // the proxy values already in NfonConfig, so SetProxy must come before this call.
                var result = _contacts.SendRequest("/api/customers/" + NfonConfig.KNumber);
                if (result != null)
                    return E_RESULT_CODES.eOK;
            }
            catch (Exception ex)
            {
                NfonReplicatorLog.Trace(ex);
            }

            return E_RESULT_CODES.eFALSE;

        }

        /// <summary>
        /// Returns the first contact
        /// </summary>
        public E_RESULT_CODES GetContactFirst(out IECOMContact ppContact)
        {
            try
            {
                ppContact = _contacts.GetFirst();
                
                // eFALSE means no contact, because the first page had no items or could not be
                // parsed.
                if (ppContact == null)
                    return E_RESULT_CODES.eFALSE;

                return E_RESULT_CODES.eOK;
            }
            catch (Exception ex)
            {
                ppContact = null;
                NfonReplicatorLog.Trace(ex);
            }

            return E_RESULT_CODES.eFAILED;
        }

        public E_RESULT_CODES GetContactNext(out IECOMContact ppContact)
        {
            try
            {
                // Relies on GetContactFirst having loaded a page, since GetNext reads the page it
                // left behind.
                ppContact = _contacts.GetNext();
                
                if (ppContact == null)
                    return E_RESULT_CODES.eFALSE;

                return E_RESULT_CODES.eOK;
            }
            catch (Exception ex)
            {
                ppContact = null;
                NfonReplicatorLog.Trace(ex);
            }

            return E_RESULT_CODES.eFAILED;

        }

        public void SetNLogName(string sBaseName)
        {
            try
            {
                // The same text is the target name looked up and also the part of that target's
                // file name replaced by sBaseName. If no target has that name, nothing changes.
                NLogExt.SetLogfileName("${var:NFON}", sBaseName);
            }
            catch (Exception ex)
            {
                NfonReplicatorLog.Trace(ex);
                throw ex;
            }
        }

        /// <summary>
        /// releases the contact list and shuts down logging
        /// </summary>
        public E_RESULT_CODES CloseSourceDatabase()
        {
            _contacts = null;
            // Flushes and closes all NLog targets in the process, not only this object's logger.
            NLog.LogManager.Shutdown();
            return E_RESULT_CODES.eOK;
        }

        public void GetLastError(out string strError)
        {
            strError = NfonReplicatorLog.LastError;
        }
        /// <summary>
        /// no progress callback is used
        /// </summary>
        public void RegisterProgressCallback(object pCallBack)
        {
        }

        #endregion

        public E_RESULT_CODES GetContactAt(int nIndex, out IECOMContact ppContact)
        {
            throw new NotImplementedException();
        }

        public void SetProxy(int bUse, string sSrv, string sByP, string sUsr, string sPwd)
        {
            // Any nonzero value enables the proxy.
            NfonConfig.ProxyUse = bUse != 0;
            NfonConfig.ProxySvr = sSrv;
            NfonConfig.ProxyByP = sByP;
            NfonConfig.ProxyUsr = sUsr;
            NfonConfig.ProxyPwd = sPwd;
        }
    }
}
