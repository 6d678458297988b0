using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace NfonReplicator
{
    internal class NfonConnector
    {
        /// <summary>
        /// Returns the first page's path with offset 0 and the configured page size. It targets the
        /// customer's phone books when Type is PHONEBOOK and phone extensions for any other value.
        /// Later pages come from the API's next links instead.
        /// </summary>
        protected string InitialUriPath()
        {
            if (NfonConfig.Type == NfonConfig.ImportType.PHONEBOOK)
            {
                return $"/api/customers/{NfonConfig.KNumber}/phone-books?_offset=0&_pagesize={NfonConfig.PageSize}";
            }
            else
            {
                return $"/api/customers/{NfonConfig.KNumber}/targets/phone-extensions?_offset=0&_pagesize={NfonConfig.PageSize}";
            }
        }

        /// <summary> send Request to api and returns Json Result. </summary>
        public string SendRequest(string url)
        {
            // ServicePointManager is process-wide, so this sets the TLS versions for every later
            // HttpWebRequest in the process, not just this one.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12;
            
            // Uses RFC 1123 format. This one string is both signed and sent as x-nfon-date, so the
            // two always agree.
            string utcDate = DateTime.UtcNow.ToString("R");
            string contentType = "application/json";
            // This fixed value is sent as Content-MD5 and also signed, so the header and the
            // signature carry the same text.
            string md5 = "d41d8cd98f00b204e9800998ecf8427e";

            string signature = Sign(NfonConfig.ApiSecret, "GET", md5, contentType, utcDate, url);
            string sURL = $"{NfonConfig.scheme}://{NfonConfig.host}:{NfonConfig.port}{url}";

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sURL);

            if (NfonConfig.ProxyUse)
            {
                string[] sBYPs = NfonConfig.ProxyByP.Length > 0 ? NfonConfig.ProxyByP.Split(';') : new string[0];
                WebProxy wp = new WebProxy(sURL)
                {
                    Address = new Uri(NfonConfig.ProxySvr),
                    BypassProxyOnLocal = false,
                    UseDefaultCredentials = false,
                    BypassList = sBYPs,
                    Credentials = new NetworkCredential(NfonConfig.ProxyUsr, NfonConfig.ProxyPwd),
                };

                request.Proxy = wp;
            }

            request.Method = "GET";
            request.ContentType = contentType;
            request.Accept = "*/*";

            request.Headers.Add("Authorization", $"NFON-API {NfonConfig.ApiKey}:{signature}");
            request.Headers.Add("x-nfon-date", utcDate);
            request.Headers.Add("Content-MD5", md5);

            // GetResponse throws WebException for error statuses, so only a successful body is
            // returned, read whole into memory.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary> Creates a signature for API Access.</summary>
        /// <param name="secret">secret</param>
        /// <param name="method">method</param>
        /// <param name="contentMD5">contentMD5</param>
        /// <param name="contentType">contentType</param>
        /// <param name="utcDate">utcDate</param>
        /// <param name="url">url</param>
        /// <returns>signature</returns>
        public static string Sign(string secret, string method, string contentMD5, string contentType, string utcDate, string url)
        {
            var values = new List<string> { method };
            // Only GET contributes the hash and content type. For other methods both become empty
            // strings, which Sign drops, so the signed text has three lines instead of five.
            if (method == "GET")
            {
                values.Add(contentMD5);
                values.Add(contentType);
            }
            else
            {
                values.Add("");
                values.Add("");
            }
            values.Add(utcDate);
            values.Add(url);

            return Sign(secret, values);
        }

        /// <summary> Creates a signature for API Access.</summary>
        /// <param name="secret">secret</param>
        /// <param name="values">values</param>
        /// <returns>signature</returns>
        public static string Sign(string secret, List<string> values)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var value in values)
            {
                // Empty values are skipped rather than leaving a blank line. For example, GET,
                // hash H, application/json, date D and path P sign the text
                // GET\nH\napplication/json\nD\nP.
                if (value != string.Empty)
                {
                    sb.Append(value).Append('\n');
                }
            }
            return Base64_HMACSHA1(sb.ToString().TrimEnd('\n'), secret);
        }

        /// <summary>
        /// Computes HMAC-SHA1 keyed with the UTF-8 bytes of the secret over the UTF-8 message. The
        /// 20-byte digest becomes a 28-character Base64 string.
        /// </summary>
        private static string Base64_HMACSHA1(string message, string secret)
        {
            using HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(secret));
            byte[] data = Encoding.UTF8.GetBytes(message);
            return Convert.ToBase64String(hmac.ComputeHash(data));
        }
    }
}
