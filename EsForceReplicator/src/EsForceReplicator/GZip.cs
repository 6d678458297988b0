/*
 * Adds gzip handling and proxy settings to the Salesforce SOAP client. GZipWebResponse wraps a
 * WebResponse and forwards its metadata. When the server marks the body as gzip, it hands out a
 * decompressing stream instead of the raw one. SforceServiceCompressed overrides request creation:
 * each request gets a proxy built from EsForceSettings when ProxyUse is set, and is then wrapped
 * in a GZipWebRequest along with the two compression flags.
 */
using ICSharpCode.SharpZipLib.GZip;
using System;
using System.IO;
using System.Net;
using EsForceReplicator.sforce;

namespace EsForceReplicator
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GZipWebResponse : WebResponse
    {
        private WebResponse m_wrsResponse;
        private Stream m_stmResponse;

        /// <summary>
        /// Every member below reads from or writes to this wrapped response.
        /// </summary>
        public GZipWebResponse(WebResponse response)
        {
            m_wrsResponse = response;
        }

        //Passthrough implementation
        public override long ContentLength
        {
            get { return m_wrsResponse.ContentLength; }
            set { m_wrsResponse.ContentLength = value; }
        }
        public override string ContentType
        {
            get { return m_wrsResponse.ContentType; }
            set { m_wrsResponse.ContentType = value; }
        }

        public override Stream GetResponseStream()
        {
            // The stream is created once and cached, so later calls return the same object and a
            // gzip body is never wrapped twice.
            if (m_stmResponse == null)
            {
                m_stmResponse = m_wrsResponse.GetResponseStream();
                // The comparison ignores case, so "gzip" and "GZIP" both match; a missing header
                // gives null, which does not match.
                if (String.Compare(Headers["Content-Encoding"], "gzip", true) == 0)
                    m_stmResponse = new GZipInputStream(m_stmResponse);
            }
            return m_stmResponse;
        }

        #region Un-needed basic overrides
        public override WebHeaderCollection Headers
        {
            get { return m_wrsResponse.Headers; }
        }

        public override Uri ResponseUri
        {
            get { return m_wrsResponse.ResponseUri; }
        }
        #endregion
    }
    /// <summary>
    /// Provides a client to the Salesforce application for calling Web services methods using Web service standards,
    /// such as SOAP, WSDL, and HTTP.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SforceServiceCompressed : SforceService
    {
        private bool m_blnSendCompressedRequest;
        private bool m_blnAcceptCompressedResponse;

        /// <summary>
        /// Both compression flags stay false with this constructor.
        /// </summary>
        public SforceServiceCompressed() : base() { }

        public SforceServiceCompressed(bool sendCompressedRequest, bool acceptCompressedResponse)
            : base()
        {
            m_blnSendCompressedRequest = sendCompressedRequest;
            m_blnAcceptCompressedResponse = acceptCompressedResponse;
        }

        public bool SendCompressedRequest
        {
            get { return m_blnSendCompressedRequest; }
            set { m_blnSendCompressedRequest = value; }
        }

        public bool AcceptCompressedResponse
        {
            get { return m_blnAcceptCompressedResponse; }
            set { m_blnAcceptCompressedResponse = value; }
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest request = base.GetWebRequest(uri);
            if (EsForceSettings.ProxyUse)
            {
                // ProxyByP is split on ';', so "host1;host2" gives two bypass entries and an empty
                // string gives none.
                string[] bypass = EsForceSettings.ProxyByP.Length > 0 ? EsForceSettings.ProxyByP.Split(';') : new string[0];
                // A new proxy is built for each request from the current settings, so changes to
                // EsForceSettings take effect on the next call.
                this.Proxy = new WebProxy()
                {
                    Address = new Uri(EsForceSettings.ProxySvr),
                    BypassProxyOnLocal = false,
                    UseDefaultCredentials = false,
                    BypassList = bypass,
                    Credentials = new System.Net.NetworkCredential(EsForceSettings.ProxyUsr, EsForceSettings.ProxyPwd)
                };
                request.Proxy = this.Proxy;
            }
            // The flags are read when each request is created, so changing SendCompressedRequest
            // or AcceptCompressedResponse affects only later calls.
            return new GZipWebRequest(request, this.m_blnSendCompressedRequest, this.m_blnAcceptCompressedResponse);
        }
    }
}
