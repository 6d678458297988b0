using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Jallavik.Shared.Common.Crypto;

namespace EGooglePeopleReplicator
{
    /// <summary>
    /// The OAuth token store: one folder per client id below EStatics.GoogleAuthStorePathInternal.
    /// After an interactive sign-in it is packed into an encrypted archive that the settings carry
    /// to the unattended service, which puts it back before signing in.
    /// </summary>
    static class EGoogleAuthstore
    {
        /// <summary>
        /// The broker's FileDataStore names a stored token after its type and the user.
        /// </summary>
        private const string TOKEN_FILE_PATTERN = "Google.Apis.Auth.OAuth2.Responses.TokenResponse-*";

        internal static void LogAuthStoreLocation(string sWhat, string sClientId)
        {
            EGooglePeopleLog.Info("GoogleAuthStore {0}: '{1}'", sWhat, EStatics.GoogleAuthStorePath(sClientId ?? string.Empty));
        }

        /// <summary>
        /// Makes sure the store folder exists; where it does not, but a legacy or per-user store
        /// does, that store is taken over.
        /// </summary>
        internal static void EnsureAuthstoreAvailable()
        {
            string sStore = EStatics.GoogleAuthStorePathInternal;
            if (Directory.Exists(sStore))
                return;

            string sOld = new[] { EStatics.LegacyGoogleAuthStorePathInternal, EStatics.PerUserGoogleAuthStorePathInternal }
                .FirstOrDefault(p => !string.IsNullOrEmpty(p) && Directory.Exists(p));
            Directory.CreateDirectory(sStore);
            if (sOld == null)
                return;

            EGooglePeopleLog.Info("GoogleAuthStore taken over from '{0}'", sOld);
            foreach (string sFile in Directory.GetFiles(sOld, "*", SearchOption.AllDirectories))
            {
                string sTarget = Path.Combine(sStore, sFile.Substring(sOld.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(sTarget));
                File.Copy(sFile, sTarget);
            }
        }

        /// <summary>
        /// Puts the archive's files of that client back into its store folder. Returns false when
        /// there is no archive.
        /// </summary>
        internal static bool AuthstoreFolderFromBase64(bool bOverwrite, string sArchive, string sClientId)
        {
            if (string.IsNullOrEmpty(sArchive))
                return false;

            string sBase64 = sArchive[0] == '$' ? ECryptoManager.DecryptString(sArchive, EStatics.EREPLICATOR_GUID) : sArchive;
            using (var zip = new ZipArchive(new MemoryStream(Convert.FromBase64String(sBase64)), ZipArchiveMode.Read))
            {
                foreach (var entry in zip.Entries.Where(e => e.FullName.StartsWith(sClientId + "/") && e.Name.Length > 0))
                {
                    string sTarget = Path.Combine(EStatics.GoogleAuthStorePathInternal, entry.FullName);
                    if (!bOverwrite && File.Exists(sTarget))
                        continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(sTarget));
                    entry.ExtractToFile(sTarget, true);
                }
            }
            return true;
        }

        /// <summary>
        /// True where a token of that client is stored
        /// </summary>
        internal static bool HasPersistedCredentials(string sClientId)
        {
            string sPath = EStatics.GoogleAuthStorePath(sClientId);
            return Directory.Exists(sPath) && Directory.GetFiles(sPath, TOKEN_FILE_PATTERN).Length > 0;
        }

        /// <summary>
        /// Packs the whole store (every client's folder) and encrypts it with the replicator phrase.
        /// </summary>
        internal static bool AuthstoreFolderToBase64(out string sArchive)
        {
            sArchive = string.Empty;
            string sStore = EStatics.GoogleAuthStorePathInternal;
            if (!Directory.Exists(sStore))
                return false;

            using (var buffer = new MemoryStream())
            {
                using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
                {
                    foreach (string sFile in Directory.GetFiles(sStore, "*", SearchOption.AllDirectories))
                        zip.CreateEntryFromFile(sFile, sFile.Substring(sStore.Length + 1).Replace(Path.DirectorySeparatorChar, '/'));
                }
                sArchive = ECryptoManager.EncryptString(Convert.ToBase64String(buffer.ToArray()), EStatics.EREPLICATOR_GUID);
            }
            return true;
        }
    }
}
