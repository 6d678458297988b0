/*
 * When the page loads inside a Lync conversation, it builds a URL on the hosting page's own server
 * and navigates the browser window there. The URL is built from three things: the inviter's URI,
 * the hosting page's "lang" query value, and the conversation's audio/video state. GetInfoForUrl
 * supplies the trailing display-name and conversation-type parameters. If the conversation or
 * inviter can't be read, or any later step throws, the info label is shown instead of navigating.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Lync.Model;
using System.Collections.Generic;
using Microsoft.Lync.Model.Conversation;
using System.Windows.Browser;

namespace LyncExtension
{
    public partial class Page : UserControl
    {
        public Page()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(Page_Loaded);
        }

        /// <summary>
        /// Returns a fragment such as "&amp;MyDisplayName=Ann&amp;ConversationType=IC". The type is
        /// IC when audio/video is Connected, and OC when audio/video exists in any state other than
        /// Notified or None. It is IM otherwise, including when there is no audio/video modality.
        /// </summary>
        private string GetInfoForUrl(Microsoft.Lync.Model.Conversation.Conversation conversation)
        {
            string url = "&MyDisplayName=";            
            string contactName = conversation.SelfParticipant.Contact.GetContactInformation(ContactInformationType.DisplayName).ToString();
            url += HttpUtility.UrlEncode(contactName) + "&ConversationType=";

            if (conversation.Modalities.ContainsKey(ModalityTypes.AudioVideo) && (conversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Connected))
            {
                url += "IC";
                return url;
            }
            else if ((conversation.Modalities.ContainsKey(ModalityTypes.AudioVideo)) && (conversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Notified) && (conversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.None))
            {
                url += "OC";
                return url;
            }
            url += "IM";
            return url;
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            string participantUri = string.Empty; string url = string.Empty;
            try
            {
                Microsoft.Lync.Model.Conversation.Conversation conversation = null;
                try
                {
                    // Fails outside a hosted conversation or without an inviter; the label is then
                    // shown and nothing else runs.
                    conversation = LyncClient.GetHostingConversation() as Microsoft.Lync.Model.Conversation.Conversation;
                    participantUri = ((Contact)conversation.Properties[ConversationProperty.Inviter]).Uri;                    
                }
                catch (Exception)
                {
                    lblInfo.Visibility = Visibility.Visible;
                    return;
                }

                url = HtmlPage.Document.DocumentUri.Scheme + "://" + HtmlPage.Document.DocumentUri.DnsSafeHost + ":" + HtmlPage.Document.DocumentUri.Port.ToString() + "/Lync/index.html?";
                //If participantUri not empty we need process this parameter
                if (participantUri != "")
                {                    
                    // Throws for a URI under four characters, which the outer handler turns into
                    // showing the label.
                    string uriScheme = participantUri.Substring(0, 4);

                    if (uriScheme == "sip:")
                    {
                        string[] uriParts = participantUri.Split(new char[] { '@' });
                        // Example: "sip:12345_x@nomail" strips "sip:", keeps the text before the
                        // first '_' and appends "searchNumber=+12345".
                        if (uriParts[uriParts.Length - 1].ToLower() == "nomail")
                        {
                            string num = uriParts[0].Substring(4).Split(new char[]{'_'})[0];
                            url += "searchNumber=+" + num;
                        }
                        else
                        {
                            // Example: "sip:ann@host" appends "orf=ann@host|28|31".
                            participantUri = participantUri.Replace("sip:", "");
                            url += "orf=" + participantUri + "|28|31";
                        }                        
                    }
                    if (uriScheme == "tel:")
                    {
                        // Example: "tel:+4930" appends "searchNumber=+4930".
                        url += "searchNumber=" + participantUri.Substring(4);
                    }

                }

                IDictionary<string, string> qsDictionary = HtmlPage.Document.QueryString;
                // Defaults to "7" when the hosting page has no lang parameter; a supplied value is
                // escaped before use.
                string language = "7";
                if (qsDictionary.ContainsKey("lang"))
                {
                    language = Uri.EscapeDataString(qsDictionary["lang"]);
                }
                //Add other params
                string sitePath = "&s=0&lang=" + language + "&view=3" + GetInfoForUrl(conversation);
                // With an empty inviter URI the result reads "...index.html?&s=0&lang=...".
                url += sitePath;
                lblInfo.Content = url;
                //Redirect to correct UI
                HtmlPage.Window.Navigate(new Uri(url),"_self");
            }
            catch (Exception)
            {
                lblInfo.Visibility = Visibility.Visible;
            }
        }
    }
}
