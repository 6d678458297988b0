/*
 * Decorates a WebRequest so its traffic can be gzip-compressed in either direction. The
 * constructor puts the encoding headers on the wrapped request, and GetRequestStream wraps the
 * upload stream in a gzip encoder. GetResponse wraps the reply in a GZipWebResponse, including a
 * reply that arrives inside a WebException. Every other member forwards to the wrapped request, so
 * settings made on the wrapper land on the real one.
 */
using ICSharpCode.SharpZipLib.GZip;
using System;
using System.IO;
using System.Net;

namespace EsForceReplicator
{
    /// <summary>
    /// Wraps a request: the body goes gzipped (and says so) when sending compressed, gzip is asked
    /// for when accepting it, and the response comes back as a GZipWebResponse, which unpacks it.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GZipWebRequest : WebRequest
    {
        /// <summary>
        /// The wrapped request, which does all the actual I/O.
        /// </summary>
        private WebRequest m_wrqRequest;
        /// <summary>
        /// Kept because GetRequestStream runs later and has to match the Content-Encoding header
        /// set here.
        /// </summary>
        private bool m_blnSendCompressed;

        public GZipWebRequest(WebRequest request, bool sendCompressed, bool acceptCompressed)
        {
            m_wrqRequest = request;
            m_blnSendCompressed = sendCompressed;
            if (sendCompressed)
                m_wrqRequest.Headers["Content-Encoding"] = "gzip";
            if (acceptCompressed)
                m_wrqRequest.Headers["Accept-Encoding"] = "gzip";
        }

        public override Stream GetRequestStream()
        {
            // The caller has to close the returned stream before calling GetResponse, so that the
            // gzip encoder writes its trailer; closing it also closes the underlying request
            // stream.
            Stream stream = m_wrqRequest.GetRequestStream();
            return m_blnSendCompressed ? new GZipOutputStream(stream) : stream;
        }

        /// <summary>
        /// An error response (a SOAP fault) is handed back wrapped too, inside its WebException.
        /// </summary>
        public override WebResponse GetResponse()
        {
            try
            {
                return new GZipWebResponse(m_wrqRequest.GetResponse());
            }
            catch (WebException e) when (e.Response != null)
            {
                // The replacement keeps the original as its inner exception and keeps its status,
                // so a handler that reads e.Response gets the wrapped fault body. A WebException
                // without a response fails the filter and passes through unchanged.
                throw new WebException(e.Message, e, e.Status, new GZipWebResponse(e.Response));
            }
        }

        //Passthrough implementation
        public override string Method
        {
            get { return m_wrqRequest.Method; }
            set { m_wrqRequest.Method = value; }
        }
        public override Uri RequestUri
        {
            get { return m_wrqRequest.RequestUri; }
        }
        public override WebHeaderCollection Headers
        {
            get { return m_wrqRequest.Headers; }
            // Replacing the whole collection drops the encoding headers set by the constructor,
            // unless the new collection carries them.
            set { m_wrqRequest.Headers = value; }
        }
        public override long ContentLength
        {
            get { return m_wrqRequest.ContentLength; }
            set { m_wrqRequest.ContentLength = value; }
        }
        public override string ContentType
        {
            get { return m_wrqRequest.ContentType; }
            set { m_wrqRequest.ContentType = value; }
        }
        public override ICredentials Credentials
        {
            get { return m_wrqRequest.Credentials; }
            set { m_wrqRequest.Credentials = value; }
        }
        public override bool PreAuthenticate
        {
            get { return m_wrqRequest.PreAuthenticate; }
            set { m_wrqRequest.PreAuthenticate = value; }
        }
        public override IWebProxy Proxy
        {
            get { return m_wrqRequest.Proxy; }
            set { m_wrqRequest.Proxy = value; }
        }
        public override int Timeout
        {
            get { return m_wrqRequest.Timeout; }
            set { m_wrqRequest.Timeout = value; }
        }
        public override string ConnectionGroupName
        {
            get { return m_wrqRequest.ConnectionGroupName; }
            set { m_wrqRequest.ConnectionGroupName = value; }
        }
        public override void Abort()
        {
            // Cancels the wrapped request, which is the one actually in flight.
            m_wrqRequest.Abort();
        }
    }
}
