/*
 * Connects to Exchange Web Services with the values in EWSSettings and writes the visible folder
 * hierarchy into an XmlDocument as nested folder elements. It covers the user's own mailbox,
 * linked or alternate mailboxes and the public folders. ConnectToService must succeed first:
 * besides returning the service, it stores the user's resolved address and the hidden-folder
 * switch in static fields that IsHiddenFolder, FindMainFolders and GetSharedFolders read later.
 * GetContactFolders builds a whole tree under a synthetic root, while FindSubFolders and
 * FindSubFoldersIDs expand one folder by id on demand. AddFolder turns each Folder into an
 * element, and errors are mostly written to the console or trace and swallowed.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Exchange.WebServices.Autodiscover;

using Jallavik.Shared.Common.Diagnostics;

namespace EWSReplicator
{
    /// <summary>
    /// Connects to Exchange Web Services and reads the folder hierarchy
    /// of the own, shared and public mailboxes into an XML document.
    /// </summary>
    public static class Service
    {
        /// <summary>
        /// Set when ConnectToService returns null, including any extra autodiscover text from the
        /// trace listener.
        /// </summary>
        public static string _LastError = string.Empty;
        /// <summary>
        /// Address of the signed-in user as resolved in ConnectToService; used as the owner of the
        /// own mailbox nodes and to keep that mailbox out of the shared list.
        /// </summary>
        private static string _sUserEmail;
        private static string _sUserDisplayName;
        /// <summary>
        /// Copy of EWSSettings.ShowHiddenFolders taken at connect time; IsHiddenFolder reads only
        /// this copy.
        /// </summary>
        private static bool _bShowHiddenFolders;

        /// <summary>
        /// static constructor
        /// </summary>
        static Service()
        {
            CertificateCallback.Initialize();

            _LastError = string.Empty;
        }

        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            bool result = false;
            Uri redirectionUri = new Uri(redirectionUrl);
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Returns a bound, checked service or null, with _LastError holding the reason. The
        /// certificate callback and protocol set here go through ServicePointManager and so apply
        /// to every other HTTP connection in the process.
        /// </summary>
        public static ExchangeService ConnectToService(TraceListener listener)
        {
            ExchangeService service = null;
            ExVersion ver = new ExVersion();
            ServicePointManager.ServerCertificateValidationCallback = new
                          System.Net.Security.RemoteCertificateValidationCallback(CertificateCallback.CertificateValidationCallBack);
            // Takes the protocol chosen by GetUserData, which is Tls12 unless configured
            // otherwise.
            ServicePointManager.SecurityProtocol = EWSSettings.SecProtoType;

            try
            {
                service = new ExchangeService(ExchangeVersion.Exchange2013_SP1);
                {
                    service.ReturnClientRequestId = true;
                    service.ClientRequestId = Guid.NewGuid().ToString();
                    service.SendClientLatencies = true;
                    service.EnableScpLookup = true;
                    service.PreAuthenticate = false;
                    if (EWSSettings.ProxyUse)
                    {
                        // Bypass entries are separated by ';', so "a.local;b.local" gives two
                        // entries, and an empty string gives an empty list.
                        string[] bypass = EWSSettings.ProxyByP.Length > 0 ? EWSSettings.ProxyByP.Split(new char[] { ';' }) : new string[] { };
                        service.WebProxy = new WebProxy()
                            {
                                Address = new Uri(EWSSettings.ProxySvr),
                                BypassProxyOnLocal = false,
                                UseDefaultCredentials = false,
                                BypassList = bypass,
                                Credentials = new NetworkCredential(EWSSettings.ProxyUsr, EWSSettings.ProxyPwd)
                            };
                    }
                    if (listener != null)
                    {
                        service.TraceListener = listener;
                        service.TraceFlags = Microsoft.Exchange.WebServices.Data.TraceFlags.EwsRequest
                                           | Microsoft.Exchange.WebServices.Data.TraceFlags.EwsResponse
                                           | Microsoft.Exchange.WebServices.Data.TraceFlags.AutodiscoverConfiguration;
                        service.TraceEnabled = true;
                    }
                    // The email address doubles as the user name for authentication.
                    service.Credentials = new NetworkCredential(EWSSettings.EmailAddress, EWSSettings.Password);
                    if (EWSSettings.AutodiscoverUrl == null)
                    {
                        try
                        {
                        // Only reached when no URL was configured; the redirection callback limits
                        // which redirects autodiscover accepts.
                        service.AutodiscoverUrl(EWSSettings.EmailAddress, RedirectionUrlValidationCallback);
                        }
                        catch (AutodiscoverLocalException atx)
                        {
                            _LastError = atx.Message;
                            // Without a listener no extra text is appended.
                            string custom = listener != null ? listener.GetLastAutodiscoverError() : "";
                            if (custom.Length > 0)
                            {
                                _LastError += "\r\n\r\n";
                                _LastError += custom;
                            }
                            return null;
                        }
                        // Caches the discovered endpoint so later connections in the same process
                        // reuse it and skip autodiscovery.
                        EWSSettings.AutodiscoverUrl = service.Url;
                    }
                    else
                    {
                        // A configured URI is used directly as the EWS endpoint, not as an address
                        // to autodiscover from.
                        service.Url = EWSSettings.AutodiscoverUrl;
                    }
                    service.PreferredCulture = new System.Globalization.CultureInfo("de-DE");
                    // This first real request proves the URL and credentials; any failure here
                    // lands in the catch below and the method returns null.
                    Folder.Bind(service, WellKnownFolderName.MsgFolderRoot); //Throws ServerBusyException on failure
                    // If the directory lookup finds nothing, _sUserEmail stays equal to the
                    // configured address.
                    ResolveName(service, EWSSettings.EmailAddress, out _sUserEmail, out _sUserDisplayName);
                    _bShowHiddenFolders = EWSSettings.ShowHiddenFolders;
                    return service; 
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as a bind or name resolution error, is reported through
                // _LastError and a null result.
                Console.WriteLine(ex.Message);
                _LastError = ex.Message;
                service = null;
            }
            return service;
        }


        /// <summary>
        /// Created the root node fpr the folder hierarchy
        /// </summary>
        /// <param name="service"></param>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static XmlNode InsertRootNode(ExchangeService service, XmlDocument doc)
        {
            XmlNode xmlRoot = doc.CreateElement("folder");
            xmlRoot.Attributes.Append(doc.CreateAttribute("id")).Value = "root";
            xmlRoot.Attributes.Append(doc.CreateAttribute("class")).Value = "root";
            xmlRoot.Attributes.Append(doc.CreateAttribute("name")).Value = "All Message Stores";
            xmlRoot.Attributes.Append(doc.CreateAttribute("version")).Value = service.RequestedServerVersion.ToString();
            return doc.AppendChild(xmlRoot);
        }
        /// <summary>
        /// Each of the three sections runs in its own try, so a failure in one, for example a
        /// mailbox without public folders, keeps the nodes already added by the others. Requires
        /// ConnectToService to have run, for the owner name and the hidden-folder switch.
        /// </summary>
        public static void GetContactFolders(ExchangeService service, XmlDocument doc, bool bAlternateMailboxes)
        {
            ///////////////////////////////////////////////////////////////////////////
            // We'ff look only for the first 255 folders
            // Return only these properties:
            // 1. Display name of a folder
            // 2. Hidden prop of a folder
            // 3. FolderClass
            // 4. Number of children
            // 5. ID of parent folder
            ///////////////////////////////////////////////////////////////////////////
            FolderView folderView = new FolderView(255);
            // IdOnly keeps the response small; the listed properties are those AddFolder and
            // IsHiddenFolder read.
            folderView.PropertySet = new PropertySet(BasePropertySet.IdOnly,
                                                        FolderSchema.DisplayName,
                                                        EExtendedProperties.PidAttrHidden,
                                                        FolderSchema.FolderClass,
                                                        FolderSchema.ChildFolderCount,
                                                        FolderSchema.ParentFolderId);
            // Shallow returns only direct children; deeper levels are loaded later through
            // FindSubFolders.
            folderView.Traversal = FolderTraversal.Shallow;

            //
            // Start with Root
            //
            XmlNode xmlFolderRoot = InsertRootNode(service, doc);
            try
            {
                FindMainFolders(service, WellKnownFolderName.MsgFolderRoot, folderView, xmlFolderRoot);
            }
            catch (Exception eex)
            {
                Console.WriteLine(eex.Message);
            }
            try
            {
                GetSharedFolders(service, xmlFolderRoot, bAlternateMailboxes);
            }
            catch (Exception eex)
            {
                Console.WriteLine(eex.Message);
            }
            try
            {
                //
                // Public folders
                //
                FindMainFolders(service, WellKnownFolderName.PublicFoldersRoot, folderView, xmlFolderRoot);
            }
            catch (Exception eex)
            {
                Console.WriteLine(eex.Message);
            }
        }
        /// <summary>
        /// When hidden folders are to be shown nothing counts as hidden; otherwise a folder without
        /// the hidden property is treated as visible.
        /// </summary>
        private static bool IsHiddenFolder(Folder folder)
        {
            if (_bShowHiddenFolders)
                return false;
            object hidden = null;
            if (folder.TryGetProperty(EExtendedProperties.PidAttrHidden, out hidden))
            {
                return ((bool)hidden);
            }
            return false;
        }
        /// <summary>
        /// Adds the well-known folder under the given node with the user as owner, then its visible
        /// direct children from the first page of results. The returned count covers only visible
        /// folders: with 12 children of which 2 are hidden it returns and writes 10.
        /// </summary>
        private static int FindMainFolders(ExchangeService service, WellKnownFolderName wkfn, FolderView view, XmlNode xmlFolderRoot)
        {
            int iChildren = 0;
            Folder parentFolder = Folder.Bind(service, wkfn);
            if (parentFolder == null)
                return 0;
            //
            // Add the well known folder itself
            //
            XmlNode xmlFolder = AddFolder(xmlFolderRoot, parentFolder, _sUserEmail);
            ///////////////////////////////////////////////////////
            // Find child folders - We return only visible ones
            ///////////////////////////////////////////////////////
            foreach (var folder in service.FindFolders(wkfn, null, view))
            {
                if (IsHiddenFolder(folder))
                    continue;
                // Add the folder as well
                AddFolder(xmlFolder, folder);
                iChildren++;
            }
            // Append with a name already present replaces the children value AddFolder took from
            // ChildFolderCount, so the attribute counts only visible folders.
            xmlFolder.Attributes.Append(xmlFolder.OwnerDocument.CreateAttribute("children")).Value = iChildren.ToString();
            return iChildren;
        }
        /// <summary>
        /// Resolve a given name either SMTP or "displayname"
        /// </summary>
        internal static bool ResolveName(ExchangeService service, string sIn, out string sMailbox, out string sDisplayname)
        {
            sMailbox = sIn;
            sDisplayname = "";
            //////////////////////////////////////////////////////////
            // Search in directory
            //////////////////////////////////////////////////////////
            NameResolutionCollection coll = service.ResolveName(sIn, ResolveNameSearchLocation.DirectoryOnly, true);
            if (coll.Count > 0 && coll[0].Mailbox.Address.Length > 0)
            {
                sMailbox = coll[0].Mailbox.Address;
                if (coll[0].Contact != null)
                {
                    sDisplayname = coll[0].Contact.DisplayName;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Turns a mailbox link item into an SMTP address by reading the store entry id bytes,
        /// taking the mailbox DN from them and resolving that DN through the directory. A missing
        /// property, an empty DN or any parse or cast failure gives false.
        /// </summary>
        private static bool GetMailboxAddress(ExchangeService service, Item itItem, out string sMailboxAddress, out string sDisplayName)
        {
            sMailboxAddress = "";
            sDisplayName = "";
            object byEntryId = null;
            if (itItem.TryGetProperty(EExtendedProperties.PidTagWlinkStoreEntryId, out byEntryId))
            {
                try
                {
                    StoreObjectEntryID peid = new StoreObjectEntryID((byte[])byEntryId);
                    string sMailboxDN = peid.GetMailboxDN();
                    if (sMailboxDN.Length > 0)
                    {
                        if (ResolveName(service, sMailboxDN, out sMailboxAddress, out sDisplayName))
                        {
                            return true;
                        }
                    }

                }
                catch (Exception epx)
                {
                    Trace.WriteLine(epx.Message);
                }
            }
            return false;
        }
        /// <summary>
        /// Collects mailboxes other than the user's and adds one subtree per mailbox through
        /// GetMailboxFolder. Exceptions from the folder search or from autodiscover are not caught
        /// here and reach the caller.
        /// </summary>
        public static void GetSharedFolders(ExchangeService service, XmlNode xmlRoot, bool bUseAlternateMailboxes)
        {
            //
            // First search in common views
            //
            SearchFilter sf = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, "Common Views");

            // Searches only direct children of Root, and the method goes on only with exactly one
            // match; zero or several folders with that name add nothing.
            FindFoldersResults results = service.FindFolders(WellKnownFolderName.Root, sf, new FolderView(255));


            if (results.Folders.Count == 1)
            {
                // At most 10000 link items are read in one call.
                ItemView view = new ItemView(10000);
                view.PropertySet = new PropertySet(BasePropertySet.FirstClassProperties,
                                                        ItemSchema.DisplayName,
                                                        FolderSchema.FolderClass);
                view.PropertySet.Add(EExtendedProperties.PidTagWlinkStoreEntryId);
                // Associated traversal returns the folder-associated items, where mailbox link
                // entries are kept; the Exists filter keeps only those carrying a store entry id.
                view.Traversal = ItemTraversal.Associated;
                SearchFilter sFilter = new SearchFilter.Exists(EExtendedProperties.PidTagWlinkStoreEntryId);
                FindItemsResults<Item> items = results.Folders[0].FindItems(sFilter, view);

                Hashtable htbMboxes = new Hashtable();
                // Seeding with the user's own address keeps the own mailbox from being added a
                // second time. _sUserEmail must be set, because Hashtable rejects a null key.
                htbMboxes.Add(_sUserEmail, 1);

                if (bUseAlternateMailboxes)
                {
                    ////////////////////////////////////////////
                    // We use EWS-Autodiscover to find secondary mailboxes
                    ////////////////////////////////////////////
                    // Signs in as the service does and follows the same redirections
                    AutodiscoverService adService = new AutodiscoverService() { Credentials = service.Credentials, RedirectionUrlValidationCallback = RedirectionUrlValidationCallback };
                    if (adService != null)
                    {
                        GetUserSettingsResponse response = adService.GetUserSettings(_sUserEmail, UserSettingName.AlternateMailboxes);
                        if (response != null)
                        {
                            UserSettings lUserSettings = response.Settings;
                            // TryGetValue fails when the server sent no such setting; amc then
                            // stays null and the method falls through to the link items.
                            AlternateMailboxCollection amc = lUserSettings.TryGetValue(UserSettingName.AlternateMailboxes, out object oMailboxes) ? (AlternateMailboxCollection)oMailboxes : null;
                            if (amc != null)
                            {
                                foreach (var alternatemailbox in amc.Entries)
                                {
                                    // Alternate mailboxes are looked up by display name in the
                                    // directory; one that does not resolve is skipped.
                                    if (ResolveName(service, alternatemailbox.DisplayName, out string sMailboxAddress, out string sMailboxName) == true)
                                    {
                                        try
                                        {
                                            GetMailboxFolder(service, xmlRoot, sMailboxAddress, sMailboxName);
                                        }
                                        catch (Exception eex)
                                        {
                                            Console.WriteLine(eex.Message);
                                        }
                                    }
                                }
                                // Once an alternate mailbox collection is found, the link items
                                // are not processed at all, and entries here are not checked
                                // against htbMboxes.
                                return;
                            }
                        }
                    }
                }
                foreach (var item in items)
                {
                    //
                    // Resolve the item
                    // If we return false then it is not a mailbox-link
                    //
                    if (GetMailboxAddress(service, item, out string sMailboxAddress, out string sMailboxName) == true)
                    {
                        // Repeated links to the same mailbox, and links to the user's own mailbox,
                        // are skipped.
                        if (htbMboxes.ContainsKey(sMailboxAddress))
                        {
                            continue;
                        }
                        else
                        {
                            htbMboxes.Add(sMailboxAddress, 1);
                        }
                        ///////////////////////////////////////
                        // Add XML structure
                        ///////////////////////////////////////
                        try
                        {
                            // A failure for one mailbox is printed and the loop continues with the
                            // next.
                            GetMailboxFolder(service, xmlRoot, sMailboxAddress, sMailboxName);
                        }
                        catch (Exception eex)
                        {
                            Console.WriteLine(eex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bind to other folders then our own
        /// </summary>
        /// <param name="service"></param>
        /// <param name="xmlRoot"></param>
        /// <param name="sMailboxAddress"></param>
        /// <param name="sDisplayName"></param>
        /// <returns></returns>
        public static bool GetMailboxFolder(ExchangeService service, XmlNode xmlRoot, string sMailboxAddress, string sDisplayName)
        {
            FolderId fid = new FolderId(WellKnownFolderName.Contacts, sMailboxAddress);
            if (fid != null)
            {
                PropertySet basePropertySetBind = new PropertySet(BasePropertySet.IdOnly, FolderSchema.FolderClass, FolderSchema.DisplayName, FolderSchema.ChildFolderCount, FolderSchema.ParentFolderId);
                Folder folder = Folder.Bind(service, fid, basePropertySetBind);
                FolderId fidParent = null;

                XmlNode xmlParent = null;
                try
                {
                    // Binding the parent can fail while the Contacts folder itself was bound; the
                    // catch below handles that case.
                    Folder folderParent = Folder.Bind(service, folder.ParentFolderId, basePropertySetBind);
                    xmlParent = AddFolder(xmlRoot, folderParent, sDisplayName.Length > 0 ? sDisplayName : sMailboxAddress);
                    fidParent = folder.ParentFolderId;
                }
                catch (Exception)
                {
                    ////////////////////////////////
                    // Add only the contacts folder
                    ////////////////////////////////
                    fidParent = folder.Id;
                    // The owner here is always the address, not the display name.
                    xmlParent = AddFolder(xmlRoot, folder, sMailboxAddress);
                }
                FolderView view = new FolderView(255);
                view.PropertySet = new PropertySet(BasePropertySet.IdOnly,
                                                        FolderSchema.DisplayName,
                                                        EExtendedProperties.PidAttrHidden,
                                                        FolderSchema.FolderClass,
                                                        FolderSchema.ChildFolderCount,
                                                        FolderSchema.ParentFolderId);
                view.Traversal = FolderTraversal.Shallow;


                FindFoldersResults fr = service.FindFolders(fidParent, null, view);
                foreach (var fc in fr)
                {
                    if (IsHiddenFolder(fc) == true)
                        continue;
                    //
                    // Add all subfolders
                    //
                    AddFolder(xmlParent, fc);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Find and return all sub folders
        /// </summary>
        /// <param name="service"></param>
        /// <param name="sParentFolderId"></param>
        /// <returns></returns>
        internal static List<string> FindSubFoldersIDs(ExchangeService service, string sParentFolderId)
        {
            List<string> lRet = new List<string>();

            if (sParentFolderId.Length == 0)
                return lRet;

            FolderView view = new FolderView(255);
            view.PropertySet = new PropertySet(BasePropertySet.IdOnly,
                                                        EExtendedProperties.PidAttrHidden,
                                                        FolderSchema.ChildFolderCount,
                                                        FolderSchema.DisplayName);
            view.Traversal = FolderTraversal.Shallow;

            FolderId fidParent = new FolderId(sParentFolderId);
            // The overload without a filter returns only the first page, up to the view's 255
            // entries.
            foreach (var f in service.FindFolders(fidParent, view))
            {
                if (IsHiddenFolder(f))
                    continue;
                Trace.WriteLine("FindSubFoldersIDs->" + f.DisplayName + "ID:" + f.Id.ToString());
                lRet.Add(f.Id.ToString());
            }
            return lRet;
        }
        /// <summary>
        /// Build the folder-path to the folder
        /// </summary>
        /// <param name="service"></param>
        /// <param name="folderId"></param>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        private static bool GetFolderPath(ExchangeService service, FolderId folderId, XmlDocument xmlDoc)
        {
            if (folderId == null)
                return false;
            // root is the id InsertRootNode gives the synthetic node, which has no folder on the
            // server.
            if (folderId.ToString() == "root")
                return false;
            // Only the property set of this view is used, for the binds below.
            FolderView view = new FolderView(1);
            view.PropertySet = new PropertySet(BasePropertySet.IdOnly,
                                                    FolderSchema.FolderClass,
                                                    FolderSchema.DisplayName,
                                                    FolderSchema.ChildFolderCount,
                                                    FolderSchema.ParentFolderId);
            view.Traversal = FolderTraversal.Shallow;

            List<Folder> parentFolders = new List<Folder>();

            Folder folder = Folder.Bind(service, folderId, view.PropertySet);
            parentFolders.Add(folder);
            // The self-parent check ends the walk at the top of the store; a failed bind throws
            // out of this method instead.
            while (folder != null)
            {
                if (folder.Id != null && folder.ParentFolderId != null)
                {
                    if (folder.Id.ToString() == folder.ParentFolderId.ToString())
                    {
                        break;
                    }
                    folder = Folder.Bind(service, folder.ParentFolderId, view.PropertySet);
                    parentFolders.Add(folder);
                }
                else
                    break;
            }
            if (parentFolders.Count < 3)
                return false;
            /////////////////////////////////////////////////////
            // Build parent structure
            /////////////////////////////////////////////////////
            XmlNode parent = xmlDoc;
            // The list runs leaf first, so j walks it backwards. Step 0 puts the synthetic root in
            // place of the topmost folder, and each later step nests the next folder under the
            // previous one. With [leaf, P, top] the result is root, then P, then leaf inside P.
            for (int i = 0; i < parentFolders.Count; i++)
            {
                int j = parentFolders.Count - (i + 1);
                XmlNode folderNode = null;
                if (i == 0)
                {
                    folderNode = InsertRootNode(service, xmlDoc);
                }
                else
                {
                    folderNode = AddFolder(parent, parentFolders[j]);
                }
                parent = folderNode;
            }
            return true;
        }

        /// <summary>
        /// Returns 0 when the path cannot be built and -1 when the folder's node is not found after
        /// building it. Otherwise it returns the number of visible children added. Like
        /// InsertRootNode, it needs a document without a document element.
        /// </summary>
        public static int FindSubFolders(ExchangeService service, string sParentId, XmlDocument doc)
        {
            /////////////////////////////////////////
            // Build path
            /////////////////////////////////////////
            if (GetFolderPath(service, sParentId, doc) == false)
                return 0;

            // Finds the node GetFolderPath just added for the target folder, matched by its id
            // attribute.
            string xpath = string.Format("//folder[@id='{0}']", sParentId);
            XmlNode parentNode = doc.SelectSingleNode(xpath);
            if (parentNode == null)
                return -1;

            ///////////////////////////////////////////
            // Return only the first 255 folders
            /////////////////////////////////////////// 
            FolderView view = new FolderView(255);
            view.PropertySet = new PropertySet(BasePropertySet.IdOnly,
                                                    FolderSchema.DisplayName,
                                                    EExtendedProperties.PidAttrHidden,
                                                    FolderSchema.FolderClass,
                                                    FolderSchema.ChildFolderCount);
            view.Traversal = FolderTraversal.Shallow;

            FolderId fidParent = new FolderId(sParentId);
            FindFoldersResults results = service.FindFolders(fidParent, view);
            int iChildren = 0;
            foreach (Folder folder in results)
            {
                if (IsHiddenFolder(folder) == true)
                    continue;
                iChildren++;
                AddFolder(parentNode, folder);
            }
            // Overwrites the server child count that AddFolder stored with the visible count.
            parentNode.Attributes.Append(doc.CreateAttribute("children")).Value = iChildren.ToString();
            return iChildren;
        }
        //
        // Find and add subfolders to the xml
        //
        private static int FindSubFolders(ExchangeService service, FolderView view, Folder parentFolder, XmlNode nodeParent)
        {
            int iChildren = 0;
            ///////////////////////////////////////
            // Find child folders
            ///////////////////////////////////////           
            foreach (var folder in service.FindFolders(parentFolder.Id, view))
            {
                if (IsHiddenFolder(folder) == true)
                    continue;
                AddFolder(nodeParent, folder);
                iChildren++;
            }
            return iChildren;
        }

        /// <summary>
        /// Add more arributes as needed
        /// </summary>
        /// <param name="xmlParent"></param>
        /// <param name="folder"></param>
        /// <param name="mboxName"></param>
        /// <returns></returns>
        private static XmlNode AddFolder(XmlNode xmlParent, Folder folder, string mboxName = "")
        {
            try
            {
                XmlDocument doc = null;
                // A document has no OwnerDocument of its own, so it is used directly.
                if (xmlParent.NodeType == XmlNodeType.Document)
                {
                    doc = (XmlDocument)xmlParent;
                }
                else
                {
                    doc = xmlParent.OwnerDocument;
                }
                XmlNode xmlFolder = doc.CreateElement("folder");

                XmlAttribute xmlID = doc.CreateAttribute("id");
                XmlAttribute xmlName = doc.CreateAttribute("name");
                XmlAttribute xmlClass = doc.CreateAttribute("class");
                XmlAttribute xmlChildren = doc.CreateAttribute("children");

                xmlName.Value = folder.DisplayName;
                xmlID.Value = folder.Id.ToString();
                xmlChildren.Value = folder.ChildFolderCount.ToString();
                if (mboxName.Length > 0)
                {
                    XmlAttribute xmlMbxName = doc.CreateAttribute("owner");
                    xmlMbxName.Value = mboxName;
                    xmlFolder.Attributes.Append(xmlMbxName);
                }
                // A folder without a class is labelled main, except the one named IPM_SUBTREE,
                // which takes that name as its class.
                if (folder.FolderClass == null)
                {
                    if (xmlName.Value != "IPM_SUBTREE")
                        xmlClass.Value = "main";
                    else
                        xmlClass.Value = "IPM_SUBTREE";
                }
                else
                {
                    xmlClass.Value = folder.FolderClass;
                }
                xmlFolder.Attributes.Append(xmlID);
                xmlFolder.Attributes.Append(xmlName);
                xmlFolder.Attributes.Append(xmlClass);
                xmlFolder.Attributes.Append(xmlChildren);
                return xmlParent.AppendChild(xmlFolder);
            }
            //////////////////////////////////////////////////////////////
            // Errors for
            // 1.) No folder class
            // 2.) Problems with some folders ...
            //////////////////////////////////////////////////////////////
            catch (Exception eex)
            {
                Trace.WriteLine(eex.Message);
            }
            return null;
        }
    }
}
