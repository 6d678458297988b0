/*
 * Exposes the replication client to COM callers. Settings and proxy values go into the shared
 * settings, login and describe calls pass through to the client, and a query opened by
 * OpenSourceDatabase is then read one contact at a time with GetContactFirst and GetContactNext.
 * Methods returning int log failures and then throw. Methods returning result codes log failures
 * and return eFAILED instead. OpenSourceDatabase must come before the contact methods, since they
 * work on the contact list it creates.
 */
using System;
using System.Runtime.InteropServices;
using NLog;
using CyviTor;

namespace EsForceReplicator
{
    [ComVisible(true), ProgId("EsForceReplicator.EsForceReplicator"), Guid("A30DC53C-938A-435A-9652-F486D411FCBD")]
    public class EsForceReplicator : IEsForceReplicator
    {
        /// <summary>
        /// One client per instance, whose session lasts across calls; each OpenSourceDatabase
        /// replaces the contact list.
        /// </summary>
        EsForceReplicateClient _sForceClient;
        EsForceContacts _sContacts = null;

        public EsForceReplicator()
        {
            _sContacts = null;
            _sForceClient = new EsForceReplicateClient();
        }
                
        /// <summary>
        /// Returns 0 on success; otherwise it logs and rethrows. Login failures arrive as
        /// ApplicationException and are logged by their inner message at Info level.
        /// </summary>
        public int DoLogin(string sXmlSettings)
        {
            try
            {
                EsForceSettings.Init(sXmlSettings);
                _sForceClient.Login();
                return 0;
            }catch(ApplicationException e)
            {
                ENLogger.Trace(LogLevel.Info,e.InnerException.Message);
                throw;
            }
            catch (Exception e)
            {
                ENLogger.Trace(LogLevel.Error, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Relies on a prior login, because describeSObject does not log in; failures are logged
        /// and rethrown, and the out value stays null.
        /// </summary>
        public int GetObjectAttributes(string sObject, out string sXmlMetaData )
        {
            sXmlMetaData = null;
            try
            {
                sXmlMetaData = _sForceClient.QueryObjectSchema(sObject);
                return 0;
            }
            catch (ApplicationException e)
            {
                ENLogger.Trace(LogLevel.Info, e.InnerException.Message);
                throw;
            }
            catch (Exception e)
            {
                ENLogger.Trace(LogLevel.Error, e.Message);
                throw;
            }

        }
        /// <summary>
        /// QueryAttributes logs in when needed, so this works without DoLogin as long as an earlier
        /// call has initialised the settings.
        /// </summary>
        public int GetObjects(out string sXmlObjects)
        {
            sXmlObjects = null;
            try
            {
                sXmlObjects = _sForceClient.QueryAttributes();
                return 0;
            }
            catch (ApplicationException e)
            {
                ENLogger.Trace(LogLevel.Info, e.InnerException.Message);
                throw e;
            }
            catch (Exception e)
            {
                ENLogger.Trace(LogLevel.Error, e.Message);
                throw e;
            }
        }
        /// <summary>
        /// The same text "${var:SFORCE}" is both the name of the target looked up and the part of
        /// its file name that sBaseName replaces.
        /// </summary>
        public void SetNLogName(String sBaseName)
        {
            try
            {
                NLogExt.SetLogfileName("${var:SFORCE}", sBaseName);
            }
            catch (Exception e)
            {
                ENLogger.Trace(e);
                throw e;
            }
        }

        /// <summary>
        /// The settings are reinitialised and a fresh login made on every call; errors are logged
        /// and reported as eFAILED rather than thrown.
        /// </summary>
        public E_RESULT_CODES OpenSourceDatabase(string sXmlSettings, string sXmlAttributes)
        {
            try
            {
                EsForceSettings.Init(sXmlSettings);
                EsForceAttributes attr = new EsForceAttributes(sXmlAttributes);
                // Only attribute names are counted; an Object element without Attribute elements
                // gives eFALSE before any login.
                if(attr.Count == 0)
                {
                  ENLogger.Trace(LogLevel.Error,"No attributes specified for object.");
                  return E_RESULT_CODES.eFALSE;
                }
                
                ENLogger.Trace(LogLevel.Debug, $"Log in as '{EsForceSettings.PasswEmail}' to {EsForceSettings.host}");
                _sForceClient.Login();
                // The constructor runs the query, so query failures also end up in the catches
                // below.
                _sContacts = new EsForceContacts(_sForceClient,attr);

                return E_RESULT_CODES.eOK;
            }
            catch (ApplicationException e)
            {
                ENLogger.Trace(LogLevel.Info, e.InnerException.Message);
            }
            catch (Exception e)
            {
                ENLogger.Trace(LogLevel.Error, e.Message);
            }
            return E_RESULT_CODES.eFAILED;
        }

        /// <summary>
        /// Only the contact list is dropped and the client keeps its session; contact calls made
        /// afterwards report eFAILED.
        /// </summary>
        public E_RESULT_CODES CloseSourceDatabase()
        {
            try
            {                
                _sContacts = null;
                return E_RESULT_CODES.eOK;

            }
            catch (Exception e)
            {
                ENLogger.Trace(LogLevel.Error, e.Message);
            }
            return E_RESULT_CODES.eFAILED;
        }

        /// <summary>
        /// Indexes the current page only, not the whole result; an index outside that page throws
        /// from the array access, and nothing here catches it.
        /// </summary>
        public E_RESULT_CODES GetContactAt(int nIndex, out IECOMContact ppContact)
        {
            if (_sContacts != null)
            {
                ppContact = _sContacts[nIndex];
                return E_RESULT_CODES.eOK;
            }
            else
            {
                ppContact = null;
                return E_RESULT_CODES.eFAILED;
            }
        }

        public E_RESULT_CODES GetContactFirst(out IECOMContact ppContact)
        {
            try
            {
                // Before OpenSourceDatabase the list is null, and the resulting
                // NullReferenceException is caught below and reported as eFAILED. eFALSE means the
                // first page was empty.
                ppContact = _sContacts.MoveFirst();
                if (ppContact != null)
                {
                    return E_RESULT_CODES.eOK;
                }
                else
                    return E_RESULT_CODES.eFALSE;
            }
            catch (ApplicationException e)
            {
                ENLogger.Trace(LogLevel.Info, e.InnerException.Message);
            }
            catch (Exception e)
            {
                ENLogger.Trace(LogLevel.Error, e.Message);

            }
            ppContact = null;
            return E_RESULT_CODES.eFAILED;
        }

        public E_RESULT_CODES GetContactNext(out IECOMContact ppContact)
        {
            ppContact = null;
            try
            {
                // eFALSE marks the end of the results; a failed next-page fetch is logged and
                // gives eFAILED with a null contact.
                ppContact = _sContacts.MoveNext();
                if (ppContact != null)
                {
                    return E_RESULT_CODES.eOK;
                }
                else
                    return E_RESULT_CODES.eFALSE;
            }
            catch (ApplicationException e)
            {
                ENLogger.Trace(LogLevel.Info, e.InnerException.Message);

            }
            catch (Exception e)
            {
                ENLogger.Trace(LogLevel.Error, e.Message);

            }
            return E_RESULT_CODES.eFAILED;

        }

        public void GetLastError(out string strError)
        {
            // Returns the text of the latest ENLogger.Trace message of any level, so after a
            // successful call it can be a Debug or Info line rather than an error.
            strError = ENLogger.GetLastError();
        }
        public void RegisterProgressCallback(object pCallBack)
        {
        }

        /// <summary>
        /// Only stores the values in the shared settings, which Login reads when it next sets up
        /// its proxy; any nonzero bUse turns the proxy on.
        /// </summary>
        public void SetProxy(int bUse, string sSrv, string sByP, string sUsr, string sPwd)
        {
            EsForceSettings.ProxyUse = bUse != 0;
            EsForceSettings.ProxySvr = sSrv;
            EsForceSettings.ProxyByP = sByP;
            EsForceSettings.ProxyUsr = sUsr;
            EsForceSettings.ProxyPwd = sPwd;
        }
    }
}
