/*
 * Reads an XML settings document through Init and exposes its values as static properties for the
 * rest of the replicator. Elements are found by name anywhere in the document. Trailing slashes
 * are stripped from the two URLs, and a secret starting with '$' is decrypted. The object setting
 * is classified as an entity name or as FetchXml. Init must run before the properties are read,
 * and it does not set the proxy properties, which have public setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Xml.XPath;
using NLog;
using Jallavik.Shared.Common.Crypto;

namespace Jallavik.Directory.Dynamics365
{
    /// <summary>
    /// This handles access to the replicator settings.
    /// </summary>
    static class ReplicatorSettings
    {
        public static string AppInstance { get; private set; }
        public static string AppUri { get; private set; }
        public static string AppVersion { get; private set; }
        /// <summary>
        /// This can actually be "contacts" or any valid FetchXml.
        /// </summary>
        public static string AppObject { get; private set; }
        public static string Tenant { get; private set; }
        public static string ClientId { get; private set; }
        public static string ClientSecret { get; private set; }
        public static string CertificateName { get; private set; }
        public static string PageSize { get; private set; }
        public static bool PhotoUse { get; private set; }
        public static bool IsFetchXml { get; private set; }

        public static bool ProxyUse
        { 
            get;
            set;
        }
        public static string ProxySvr
        {
            get;
            set;
        }
        public static string ProxyByP
        {
            get;
            set;
        }
        public static string ProxyUsr
        {
            get;
            set;
        }
        public static string ProxyPwd
        {
            get;
            set;
        }

        /// <summary>
        /// Filled from every //Annotations/String element, and new entries are appended to whatever
        /// the list already holds.
        /// </summary>
        public static List<string> Annotations = new List<string>();
        
        /// <summary>
        /// True once at least one annotation string is loaded, so an empty or absent Annotations
        /// element turns annotations off.
        /// </summary>
        public static bool UseAnnotations()
        {
            return Annotations.Count > 0;
        }

        /// <summary>
        /// Key phrase passed to DecryptString for client secrets that start with '$'.
        /// </summary>
        internal static readonly string EREPLICATOR_GUID = Common.EREPLICATOR_PASSWORD_PHRASE;
        
        public static bool Init(string xmlSettings, string xmlFilter)
        {
            // Parse throws on malformed XML, and each XPathSelectElement below returns null for a
            // missing element, so its .Value throws; Init never returns false.
            XDocument xmlDoc = XDocument.Parse(xmlSettings);

            AppInstance = xmlDoc.XPathSelectElement("//Instance").Value.TrimEnd(new Char[] { '/' });
            AppUri = xmlDoc.XPathSelectElement("//ApiUrl").Value.TrimEnd(new Char[] { '/' });
            Tenant = xmlDoc.XPathSelectElement("//Tenant").Value;
            ClientId = xmlDoc.XPathSelectElement("//ClientId").Value;
            var secret = xmlDoc.XPathSelectElement("//ClientSecret").Value;
            // A leading '$' marks an encrypted secret, while an empty or plain secret is kept
            // exactly as given.
            if (secret.Length > 0 && secret[0] == '$')
            {
                ClientSecret = ECryptoManager.DecryptString(secret, EREPLICATOR_GUID);
            }
            else
            {
                ClientSecret = secret;
            }

            CertificateName = xmlDoc.XPathSelectElement("//CertificateName").Value;
            AppVersion = xmlDoc.XPathSelectElement("//ApiVersion").Value;
            AppObject = xmlDoc.XPathSelectElement("//Object").Value;
            // Only the literal "contacts" is mapped to "contact", and any other value, including
            // FetchXml, passes through unchanged.
            if (AppObject == "contacts")
            {
                AppObject = "contact";
            }
            // The first non-whitespace character sets the mode: "<fetch ..." gives IsFetchXml true
            // and "contact" gives false, while an empty value makes ElementAt throw.
            var c = AppObject.Trim().ElementAt(0);
            IsFetchXml = c == '<';
            PageSize = xmlDoc.XPathSelectElement("//PageSize").Value;
            int iPhotoUse;
            // Any nonzero integer enables photos: "1" or "-1" gives true, while "0" or non-numeric
            // text gives false.
            if (int.TryParse(xmlDoc.XPathSelectElement("//PhotoUse").Value, out iPhotoUse))
                PhotoUse = (iPhotoUse != 0);
            else
                PhotoUse = false;

            var annotations = xmlDoc.XPathSelectElements("//Annotations/String").ToList();
            foreach (var a in annotations)
                Annotations.Add(a.Value);
           
            return true;
        }

    }

}
