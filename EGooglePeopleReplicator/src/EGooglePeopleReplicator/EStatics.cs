/*
 * Holds constants and path helpers for the OAuth token store. The main store is a folder per
 * client id under the machine-wide common application data folder; one other property resolves
 * beside the running assembly and another under the user's local application data.
 */
using System;
using System.IO;
using System.Reflection;
using Jallavik.Directory;

namespace EGooglePeopleReplicator
{
    static class EStatics
    {
        internal const string DB_ID = "DB39";
        internal const string DATABASENAME = "Google";
        internal const string ENTRYIDSTORE = "GooglePeople";
        internal const string GOOGLEAUTHSTORE = "GoogleAuthStore";

        internal const string m_Application = "MetaDirectory";
        internal static readonly string EREPLICATOR_GUID = Common.EREPLICATOR_PASSWORD_PHRASE;
        /// <summary>
        /// Deadline for the authorization poll loop in OpenSourceDatabase.
        /// </summary>
        internal const int iTimeoutSecondsOpenSourceDatabase = 300; // 5 minutes
        /// <summary>
        /// For client id "abc" this gives &lt;CommonApplicationData&gt;\…\GoogleAuthStore\abc, so
        /// each client id keeps separate tokens and its own UserDeclined marker.
        /// </summary>
        internal static string GoogleAuthStorePath(string sClientId)
        {
            // always use a folder per client_id
            return Path.Combine(GoogleAuthStorePathInternal, sClientId);                
        }

        internal static string UserDeclinedFilename = "UserDeclined.txt";

        /// <summary>
        /// Resolves to a GoogleAuthStore folder beside the executing assembly. It returns an empty
        /// string when the directory cannot be determined or an exception occurs.
        /// </summary>
        internal static string LegacyGoogleAuthStorePathInternal
        { get
            {
                try
                {
                    // # same as before file path + folder
                    var path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    if (!string.IsNullOrEmpty(path))
                        return Path.Combine(path, GOOGLEAUTHSTORE);
                }
                catch (Exception ex)
                {
                    EGooglePeopleLog.Info("Legacy authstore path unavailable: {0}", ex.Message);
                }
                return string.Empty;
            }
        }

        internal static string PerUserGoogleAuthStorePathInternal
        { get
            {                                    
                // A per-user location: each Windows account resolves to a different folder.
                string sAppDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(sAppDataPath, @"jallavik", m_Application, GOOGLEAUTHSTORE);
            }
        }
            

        internal static string GoogleAuthStorePathInternal
        { get
            {
                // The common application data folder is the same for every account on the machine,
                // so a token stored during an interactive session can be found by an unattended
                // run.
                string sAppDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                return Path.Combine(sAppDataPath, @"jallavik", m_Application, GOOGLEAUTHSTORE);
            }
        }        
    }
}
