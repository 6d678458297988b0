using System;

using System.Net;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyviTor;
using System.Linq;

namespace Jallavik.Directory.Domino
{
    /// <summary>
    /// COM entry point for the replication host: open, walk contacts by index, close.
    /// </summary>
    [ComVisible(true)]
    [Guid("9EB1E6DA-1D72-497A-A3F1-F5CC918C5818")]
    [ProgId("Jallavik.Directory.Domino.Replicate")]
    public class EDominoContactSrv : IContactSrv3
    {
        public EDominoContactSrv()
        {
        }
        /* Last error is tracked via logger interface */
        public void GetLastError(out string sError)
        {
            sError = EDominoLogger.LastError();
        }
        //
        // Basic integration model with JallavikDirectoryHost
        //
        private EDominoContacts _contacts;
        /// <summary>
        /// -1 marks no open source; OpenSourceDatabase and GetContactFirst reset it to 0.
        /// </summary>
        private int _nIndex = -1;

        public E_RESULT_CODES OpenSourceDatabase(string sConfiguration, string sExtra)
        {
            /* init index count, so we are prepared for GetContactFirst call*/
            _nIndex = 0;
            try
            {
                /* parse configuration from xml string*/
                if (!EDominoSettings.Init(sConfiguration))
                    return E_RESULT_CODES.eFAILED;
                /* authenticate via settings*/
                if (!EDominoDrapi.Authenticate())
                    return E_RESULT_CODES.eFAILED;

                /* create acccessor class for managing blockwise loading of contact data, retrieve first block immediately*/
                _contacts = new EDominoContacts();

                // Success means settings parsed, login passed and the first block request ran; the
                // block may still be empty.
                return E_RESULT_CODES.eOK;
            }
            catch (Exception ex)
            {
                EDominoLogger.Error("OpenSourceDatabase", ex);
            }
            return E_RESULT_CODES.eFAILED;
        }

        public E_RESULT_CODES GetContactAt(int nIndex, out IECOMContact ppContact)
        {
            try
            {
                // Calling this before OpenSourceDatabase leaves the contacts null, which throws
                // and gives eFAILED.
                ppContact = _contacts[nIndex] as IECOMContact;
                // An index past the end or a failed block read gives eFALSE, which the host sees
                // as end of data.
                if (ppContact == null)
                    return E_RESULT_CODES.eFALSE;

                return E_RESULT_CODES.eOK;
            }
            catch (Exception ex)
            {
                EDominoLogger.Error("GetContactAt failed", ex);
                ppContact = null;
            }
            return E_RESULT_CODES.eFAILED;
        }

        public E_RESULT_CODES GetContactFirst(out IECOMContact ppContact)
        {
            this._nIndex = 0;
            return GetContactAt(_nIndex, out ppContact);
        }

        public E_RESULT_CODES GetContactNext(out IECOMContact ppContact)
        {
            // The index moves forward even when the read fails, so each call after the end keeps
            // returning eFALSE.
            _nIndex++;
            return GetContactAt(_nIndex, out ppContact);
        }

        public E_RESULT_CODES CloseSourceDatabase()
        {
            // Logout runs last, after the cached contacts are dropped.
            _nIndex = -1;
            _contacts =null;
            EDominoDrapi.Logout();
            return E_RESULT_CODES.eOK;
        }

        void IContactSrv3.RegisterProgressCallback(object pCallBack)
        {
        }

        public void RegisterProgressCallback(object pCallBack)
        {
        }

        public void SetNLogName(string sBaseName)
        {
            try
            {
                // Replaces the "${var:DOMINO}" part of the file target named "${var:DOMINO}" with
                // the base name; nothing happens if no such target exists.
                EDominoLogger.SetLogfileName("${var:DOMINO}", sBaseName);
            }
            catch (Exception ex)
            {
                EDominoLogger.Error("SetNLogName failed", ex);
                throw ex;
            }
        }
        // set proxy settings
        // bypass parameters are separated by ';' enables to have proxy not used for certain server names/localhost
        public void SetProxy(int bUse, string sSrv, string sByP, string sUsr, string sPwd)
        {
            // With bUse 0 the existing default proxy is left as it is rather than cleared.
            if (bUse == 0)
                return;
            var pCredentials = new NetworkCredential(sUsr, sPwd);

            // separate multiple settings via  ;

            var sByPassArray = sByP.Length > 0 ? sByP.Split(';') : new string[0];
            // This sets the process-wide default proxy used by WebRequest, affecting every later
            // request in the process, not just this connector.
            var pProxy = new WebProxy()
            {
                Address = new Uri(sSrv),
                BypassProxyOnLocal = false,
                UseDefaultCredentials = false,

                // *** These creds are given to the proxy server, not the web server ***
                Credentials = pCredentials,

                // specify your proxy bypass address list entries like
                // "<local>", "*.example", "203.0.113.*"
                // Will all be unchallenged
                BypassList = sByPassArray
            };
            // *** Need to explicitly override the system proxy
            System.Net.WebRequest.DefaultWebProxy = pProxy;
        }
    }
}
