/*
 * Exposes Google People contacts to a COM host. OpenSourceDatabase reads the connection XML,
 * restores the saved OAuth token folder and runs authorization on a worker task, which stores an
 * EGooglePeopleContacts in a static field. GetContactFirst, GetContactNext and GetContactAt then
 * read that object by index until an entry is null, and CloseSourceDatabase cancels the work and
 * drops the contacts. The contacts, the cursor and the progress callback are static, so every
 * instance shares them. The configuration methods check a client-secrets JSON file, list contact
 * property names as XML and store proxy values in EGooglePeopleSettings.
 */
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using CyviTor;
using Google.Apis.Auth.OAuth2;

namespace EGooglePeopleReplicator
{
    [Guid("07BFB06F-A561-41AF-9522-590D89CA51D3")]
    [ProgId("EGooglePeopleReplicator.EGooglePeopleServer")]
    [ComVisible(true)]
    public class EGooglePeopleServer : IContactSrv3, IEGooglePeopleConfig
    {
        /// <summary>
        /// The configuration methods return these values cast to int.
        /// </summary>
        public enum EGoogleReplicatorResult
        {
            eSuccess = 0,
            eFailed = -1,
            eWaitTimeout = -2,
            eFileNotExists = -3,
            eIndexOutOfRange = -3,
        }

        /// <summary>
        /// Stays null until Init completes a successful authorization. Because the field is static,
        /// all instances read the same contacts.
        /// </summary>
        static EGooglePeopleContacts _contacts = null;

        /// <summary>
        /// Cursor for GetContactNext. OpenSourceDatabase, CloseSourceDatabase and GetContactFirst
        /// set it back to 0.
        /// </summary>
        static int _idxContact = 0;

        /// <summary>
        /// Static, so the static SendProgressInfo can report progress from settings code as well.
        /// It stays null until the host registers a callback.
        /// </summary>
        static IProgressCallback ProgressCallback = null;

        /// <summary>
        /// Set by SetConfigurationData only after LoadClientID accepts the file. A failed check
        /// leaves it empty.
        /// </summary>
        private string _ValidatedPathClientId = string.Empty;

        static internal EGoogleConnectorState eConnectorState { get; private set; }

        /// <summary>
        /// Cancels the worker authorization task. CloseSourceDatabase cancels it, and
        /// OpenSourceDatabase replaces it at the start of each run.
        /// </summary>
        private CancellationTokenSource _tokCancel = new CancellationTokenSource();

        /// <summary>
        /// The name is scoped to the session and the process, so another program in the same
        /// session can open the event by name and signal it to abort the wait. For process id 1234
        /// the name is Local\EGooglePeopleReplicatorCancel_1234.
        /// </summary>
        private static string GetCancelEventName()
        {
            return $@"Local\EGooglePeopleReplicatorCancel_{Process.GetCurrentProcess().Id}";
        }

        /// <summary>
        /// Gives a cancelled task up to 5 seconds to stop. The exceptions the task is expected to
        /// end with are swallowed, and if the task is still running after the timeout the method
        /// returns anyway.
        /// </summary>
        private static void WaitForCancelledTask(Task task)
        {
            try
            {
                task.Wait(TimeSpan.FromSeconds(5));
            }
            catch (AggregateException)
            {
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void SetNLogName(string sBaseName)
        {
            try
            {
                // The first argument is an NLog layout variable that NLogExt binds to the base
                // name given by the caller.
                NLogExt.SetLogfileName("${var:GOOGLEPEOPLE}", sBaseName);
            }
            catch (Exception ex)
            {
                EGooglePeopleLog.Trace(ex);
                throw ex;
            }
        }

        public E_RESULT_CODES OpenSourceDatabase(string sClientId, string sXmlUserPass)
        {
            try
            {
                // A cancelled CancellationTokenSource cannot be reset, and CloseSourceDatabase may
                // have cancelled this one, so each open starts with a fresh source.
                _tokCancel.Dispose();
                _tokCancel = new CancellationTokenSource();

                _contacts = null;
                _idxContact = 0;
                EGooglePeopleLog.LastError = string.Empty;
                SendProgressInfo(0, 0, nameof(OpenSourceDatabase));

                // Returns false when the XML has no user name or secret. A malformed XML string
                // throws instead and ends up in the catch below.
                if (!EGooglePeopleSettings.InitSettings(sClientId, sXmlUserPass))
                {
                    EGooglePeopleLog.LastError = "Failed to read xml settings!";
                    return E_RESULT_CODES.eFAILED;
                }
                SendProgressInfo(1, 10, nameof(OpenSourceDatabase));

                EGoogleAuthstore.LogAuthStoreLocation("OpenSourceDatabase start", EGooglePeopleSettings.client_id);
                // These steps unpack the token folder from the base64 archive in the settings, so
                // a token saved from an earlier interactive login can be reused.
                EGoogleAuthstore.EnsureAuthstoreAvailable();
                EGoogleAuthstore.AuthstoreFolderFromBase64(true, EGooglePeopleSettings.authstore_archive, EGooglePeopleSettings.client_id);
                EGoogleAuthstore.LogAuthStoreLocation(
                    EGoogleAuthstore.HasPersistedCredentials(EGooglePeopleSettings.client_id)
                        ? "read credentials (found on disk)"
                        : "read credentials (none on disk yet)",
                    EGooglePeopleSettings.client_id);

                // A non-interactive process cannot show the browser consent page, so without a
                // stored token it fails here at once rather than waiting out the full timeout.
                if (!Environment.UserInteractive
                    && !EGoogleAuthstore.HasPersistedCredentials(EGooglePeopleSettings.client_id))
                {
                    EGooglePeopleLog.LastError =
                        "Google People credentials are not available for unattended execution. " +
                        "Complete the Google People wizard in MetaDirectory admin while signed in interactively.";
                    return E_RESULT_CODES.eFAILED;
                }

                // Removes a UserDeclined marker left by an earlier refusal, so this run asks for
                // authorization again.
                ClearAuthStore(EGooglePeopleSettings.client_id);
                SendProgressInfo(2, 10, nameof(OpenSourceDatabase));

                using (var cancelEvent = new EventWaitHandle(false, EventResetMode.ManualReset, GetCancelEventName()))
                {
                    // The named manual-reset event stays signalled while any handle to it is open,
                    // so Reset clears a stale signal from an earlier run before polling starts.
                    cancelEvent.Reset();
                    // Init runs on the thread pool so that this thread can poll for a cancel
                    // signal and the deadline while the user may still be in the browser.
                    Task authTask = Task.Run(() => Init(
                        EGooglePeopleSettings.client_id,
                        EGooglePeopleSettings.client_secret,
                        EGooglePeopleSettings.client_user,
                        _tokCancel.Token));
                    DateTime whenTimeout = DateTime.UtcNow.AddSeconds(EStatics.iTimeoutSecondsOpenSourceDatabase);

                    // Each 200 ms slice checks the cancel event without blocking and then the
                    // deadline. With a 300 second limit that is at most about 1500 polls.
                    while (!authTask.Wait(TimeSpan.FromMilliseconds(200)))
                    {
                        if (cancelEvent.WaitOne(0))
                        {
                            EGooglePeopleLog.LastError = "Google People authorization terminated by user.";
                            _tokCancel.Cancel();
                            WaitForCancelledTask(authTask);
                            return E_RESULT_CODES.eFAILED;
                        }

                        if (DateTime.UtcNow >= whenTimeout)
                        {
                            EGooglePeopleLog.LastError =
                                $"Timeout. Die Anmeldung muss innerhalb von {EStatics.iTimeoutSecondsOpenSourceDatabase} erfolgen.";
                            _tokCancel.Cancel();
                            WaitForCancelledTask(authTask);
                            return E_RESULT_CODES.eWAITTIMEOUT;
                        }
                    }

                    // GetResult rethrows an exception from Init without wrapping it in an
                    // AggregateException, so an OperationCanceledException reaches its own catch
                    // below.
                    authTask.GetAwaiter().GetResult();
                }

                // When Init returns without creating contacts, the open still counts as failed
                // even though no exception was thrown.
                return _contacts != null ? E_RESULT_CODES.eOK : E_RESULT_CODES.eFAILED;
            }
            catch (OperationCanceledException)
            {
                // Keeps a message already set by another path and supplies a generic one only when
                // LastError is empty.
                if (string.IsNullOrEmpty(EGooglePeopleLog.LastError))
                {
                    EGooglePeopleLog.LastError = "Google People authorization cancelled.";
                }
            }
            catch (Exception ex)
            {
                // Trace rethrows, so the exception leaves this method here. The eFAILED return
                // below is reached only after the cancellation catch.
                EGooglePeopleLog.Trace(ex);
            }

            return E_RESULT_CODES.eFAILED;
        }

        public E_RESULT_CODES CloseSourceDatabase()
        {
            // Cancelling stops an authorization that may still be running on the worker task.
            if (!_tokCancel.IsCancellationRequested)
            {
                _tokCancel.Cancel();
            }

            _contacts = null;
            _idxContact = 0;
            return E_RESULT_CODES.eOK;
        }

        public E_RESULT_CODES GetContactFirst(out IECOMContact ppContact)
        {
            SendProgressInfo(3, 10, nameof(GetContactFirst));
            // Resets the cursor so that GetContactNext continues from index 1.
            _idxContact = 0;
            return GetContactAt(0, out ppContact);
        }

        public E_RESULT_CODES GetContactNext(out IECOMContact ppContact)
        {
            // Pre-increment: after GetContactFirst has read index 0, the first call here reads
            // index 1.
            return GetContactAt(++_idxContact, out ppContact);
        }

        public E_RESULT_CODES GetContactAt(int nIndex, out IECOMContact ppContact)
        {
            // A successful OpenSourceDatabase must have set _contacts first. A null entry from the
            // indexer returns eFALSE, which the caller treats as the end of iteration.
            ppContact = _contacts[nIndex];
            if (ppContact != null) return E_RESULT_CODES.eOK;
            SendProgressInfo(4, 10, nameof(GetContactAt));
            return E_RESULT_CODES.eFALSE;
        }

        public int ResetAuthStore()
        {
            return 0;
        }
        public void GetLastError(out string strError)
        {
            // The host always receives a string, never null.
            if (EGooglePeopleLog.LastError == null)
            {
                strError = string.Empty;
            }
            else
            {
                strError = EGooglePeopleLog.LastError;
            }
        }

        public void RegisterProgressCallback(object pCallBack)
        {
            // The cast throws InvalidCastException when the object does not implement
            // IProgressCallback.
            ProgressCallback = (IProgressCallback)pCallBack;
        }

        /// <summary>
        /// Send progress information to MD server.
        /// </summary>
        /// <param name="lStep">Actual step.</param>
        /// <param name="lMax">Amount of max steps.</param>
        /// <param name="bszInfo">Informationtext need by MD server.For example UI output in the MD Server.</param>
        public static void SendProgressInfo(int lStep, int lMax, string bszInfo)
        {
            // The open sequence reports steps 0, 1 and 2 of 10; GetContactFirst reports 3, and
            // reaching the end of the list reports 4.
            if (ProgressCallback != null) ProgressCallback.ProgressInfo(lStep, lMax, bszInfo);

            Trace.Write(bszInfo);
        }

        /// <summary>
        /// Clear auth store
        /// </summary>
        /// <param name="client_id">client_id</param>
        private static void ClearAuthStore(string client_id)
        {
            //clear authstore
            try
            {
                string userDeclinedFilePath = Path.Combine(EStatics.GoogleAuthStorePath(client_id),
                    EStatics.UserDeclinedFilename);

                EGoogleAuthstore.LogAuthStoreLocation("clear UserDeclined flag if present", client_id);

                //check user declined file - if existing remove it
                if (File.Exists(userDeclinedFilePath)) File.Delete(userDeclinedFilePath);
                
            }
            catch (IOException ex)
            {
                EGooglePeopleLog.Info("GoogleAuthStore clear UserDeclined on '{0}' failed: {1}",
                    EStatics.GoogleAuthStorePath(client_id), ex.Message);
            }

        }

        /// <summary>
        /// Runs on the worker task started by OpenSourceDatabase. AuthorizeAsync reads a stored
        /// token from the per-client folder, or opens the consent flow and writes the new token
        /// there; the true argument makes FileDataStore treat sPathToken as a full path.
        /// </summary>
        internal void Init(string client_id, string client_secret, string client_user, CancellationToken cancelToken)
        {
            List<string> scopes = new List<string>(2)
            {
                "https://www.googleapis.com/auth/contacts.readonly"
            };

            UserCredential credential = null;
            string sPathToken = EStatics.GoogleAuthStorePath(client_id);

            EGoogleAuthstore.LogAuthStoreLocation("OAuth FileDataStore read/write", client_id);

            try
            {
                credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                    new ClientSecrets
                    {
                        ClientId = client_id,
                        ClientSecret = client_secret
                    },
                    scopes,
                    client_user,
                    cancelToken,
                    new Google.Apis.Util.Store.FileDataStore(sPathToken, true)).GetAwaiter().GetResult();
            }
            catch (Google.Apis.Auth.OAuth2.Responses.TokenResponseException ex)
            {
                // Writes the marker that ClearAuthStore deletes at the next open. Trace then
                // rethrows, so the refusal surfaces through authTask in OpenSourceDatabase.
                string pathUserDeclined = EStatics.GoogleAuthStorePath(client_id);
                Directory.CreateDirectory(pathUserDeclined);
                File.WriteAllText(Path.Combine(pathUserDeclined, EStatics.UserDeclinedFilename), "User refused to authorize GoogleConnector, delete this file to prompt for authorization again.");
                EGooglePeopleLog.Trace(ex);
            }

            // Cancellation is checked after authorization, so a run that was cancelled or timed
            // out never publishes _contacts.
            cancelToken.ThrowIfCancellationRequested();

            if (credential == null)
            {
                // We already traced the error
                return;
            }

            // Publishes the contacts into the static field that GetContactAt reads.
            _contacts = new EGooglePeopleContacts(credential);
        }

        /// <summary>
        /// Loads the client configuration from specified JSON
        /// </summary>
        /// <param name="sPathClientId">Path to client Id</param>
        /// <returns>return client id and client Secret</returns>
        private Tuple<string, string> LoadClientID(string sPathClientId)
        {
            EGooglePeopleLog.NLogger.Trace("Path to clientID: '{0}'", sPathClientId);
            if (!System.IO.File.Exists(sPathClientId))
                throw new Exception("File not found: " + sPathClientId);

            // load file content as string
            string sPwd = System.IO.File.ReadAllText(sPathClientId);
            if (string.IsNullOrEmpty(sPwd))
                throw new Exception("File empty: " + sPathClientId);

            // read the client secrets
            GoogleClientSecrets gcs = null;
            try
            {
                //create a memorystream from file string
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(sPwd)))
                {
                    // get the client/secret infos
                    gcs = GoogleClientSecrets.FromStream(stream);
                    // if false throw exception
                    if (string.IsNullOrEmpty(gcs.Secrets.ClientId)) throw new Exception("client_id is null");
                    if (string.IsNullOrEmpty(gcs.Secrets.ClientSecret)) throw new Exception("client_secret is null");
                }
            }
            catch (Exception ex2)
            {
                EGooglePeopleLog.Trace("Can´t decrypt the password.", ex2);
            }

            // now return client id and client secret
            return new Tuple<string, string>(gcs.Secrets.ClientId, gcs.Secrets.ClientSecret);
        }

        /// <summary>
        /// ReadConfigurationData(Validates the password file specified by sPathClientId)
        /// </summary>
        /// <param name="sPathClientId">Path to client Id</param>
        /// <param name="sClientId">CLient id</param>
        /// <param name="sClientPass">Client password</param>
        /// <returns></returns>
        public int ReadConfigurationData(string sPathClientId, out string sClientId, out string sClientPass)
        {
            sClientId = string.Empty;
            sClientPass = string.Empty;
            //check Client secrets
            if (sPathClientId != string.Empty)
            {
                //load id and password
                try
                {
                    Tuple<string, string> info = LoadClientID(sPathClientId);
                    sClientId = info.Item1;
                    sClientPass = info.Item2;
                    return (int)EGoogleReplicatorResult.eSuccess;
                }
                catch (Exception ex)
                {
                    EGooglePeopleLog.Trace(ex);
                }
            }

            return (int)EGoogleReplicatorResult.eFailed;
        }


        /// <summary>
        /// Sets the password file after checking it 
        /// </summary>
        /// <param name="sPathClientId">Path to Client Id</param>
        /// <returns>true if valid false otherwise</returns>
        public int SetConfigurationData(string sPathClientId)
        {
            // first invalidate member var.
            _ValidatedPathClientId = string.Empty;

            // Check if the file exits and can opened
            try
            {
                LoadClientID(sPathClientId);
                _ValidatedPathClientId = sPathClientId;
                return (int)EGoogleReplicatorResult.eSuccess;
            }
            catch (Exception ex)
            {
                EGooglePeopleLog.Trace(ex);
            }

            return (int)EGoogleReplicatorResult.eFailed;
        }

        /// <summary>
        /// Builds one Attribute element with a Key child for each public property of
        /// EGooglePeopleContact, in reflection order, for example
        /// &lt;Attributes&gt;&lt;Attribute&gt;&lt;Key&gt;…&lt;/Key&gt;…&lt;/Attribute&gt;&lt;/Attributes&gt;.
        /// Because the writer targets a StringBuilder, the declaration reports utf-16.
        /// </summary>
        public int GetConfigurationData(out string sXmlAttributes)
        {
            StringBuilder xml = new StringBuilder();

            using (XmlWriter xmlWriter = XmlWriter.Create(xml))
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("Attributes");
                xmlWriter.WriteStartElement("Attribute");

                //write all fields of the contact
                PropertyInfo[] properties = typeof(EGooglePeopleContact).GetProperties();
                foreach (PropertyInfo pi in properties)
                {
                    xmlWriter.WriteElementString("Key", pi.Name);
                }

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }

            sXmlAttributes = xml.ToString();

            return (int)EGoogleReplicatorResult.eSuccess;
        }

        /// <summary>
        /// Get the base64 encrypted string for the authentication stores which is generated after interactively logging in
        /// </summary>
        /// <param name="sAuthstoreBas64">Store result here</param>
        /// <returns>(bool) true of success, false in case of failure</returns>
        public bool GetAuthStoreBase64(out string sAuthstoreBas64)
        {
            // Delegates to EGoogleAuthstore, which packs the token folder written by an
            // interactive login into a base64 string.
            return EGoogleAuthstore.AuthstoreFolderToBase64(out sAuthstoreBas64);
        }

        /// <summary>
        /// Set the optional proxy configuration (1) or set to default (0)
        /// </summary>
        /// <param name="bUse">Use (1) or not (0) the proxy configuration</param>
        /// <param name="sSrv">Proxy server</param>
        /// <param name="sByP">List of by pass proxy servers</param>
        /// <param name="sUsr">Proxy server user</param>
        /// <param name="sPwd">Proxy server password</param>
        public void SetProxy(
        int bUse
        , string sSrv
        , string sByP
        , string sUsr
        , string sPwd)
        {
            // Any nonzero bUse turns the proxy on, not only 1. The values take effect wherever
            // EGooglePeopleSettings is read.
            EGooglePeopleSettings.ProxyUse = (bUse != 0);
            EGooglePeopleSettings.ProxySvr = sSrv;
            EGooglePeopleSettings.ProxyByP = sByP;
            EGooglePeopleSettings.ProxyUsr = sUsr;
            EGooglePeopleSettings.ProxyPwd = sPwd;
        }
    }
}
