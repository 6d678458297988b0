/*
 * Talks to the SOAP service through one binding. Login obtains a session either by an OAuth
 * password grant or by a login with the settings' email and token values, then points the binding
 * at the returned server URL and puts the session id in its header. Queries build a SOQL
 * statement, log in again when the session has expired, and keep the last QueryResult so that
 * pages can be read with GetFirstPage and then GetNextPage. Describe calls write object and field
 * names with their labels as metadata XML through EsForceAttributes. Login or loginBySessionId
 * must run before describeSObject and QueryObjectSchema, which do not log in themselves.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using EsForceReplicator.sforce;
using Newtonsoft.Json;


namespace EsForceReplicator
{

    [ComVisible(false)]
    class EsForceReplicateClient
    {
        /// <summary>
        /// The one SOAP binding used for every call; each login replaces its Url and session
        /// header.
        /// </summary>
        private SforceServiceCompressed _binding;
        /// <summary>
        /// Set by the password login and by loginBySessionId; session expiry is counted from it in
        /// minutes of the sessionlength setting.
        /// </summary>
        private DateTime _LoginTime;
        private LoginResult _lr;
        /// <summary>
        /// The latest query result; queryMore replaces it, so only the current page and its locator
        /// are kept.
        /// </summary>
        private QueryResult _sfResult;
        private string _sessionId;
        private string _serverURL;
        private TokenResponse _token;

        public EsForceReplicateClient()
        {
            _binding = new SforceServiceCompressed(true, true);
        }
        
        /// <summary>
        /// The binding gets only the server and the credentials. The true argument makes it bypass
        /// the proxy for local addresses, and the bypass-list setting is not applied here, unlike
        /// in the HTTP client used for the token request.
        /// </summary>
        private void SetProxy()
        {
            if (EsForceSettings.ProxyUse)
            {
                WebProxy myProxy = new WebProxy(EsForceSettings.ProxySvr, true);
                
                myProxy.Credentials = new NetworkCredential(EsForceSettings.ProxyUsr, EsForceSettings.ProxyPwd);
                _binding.Proxy = myProxy;
            }
        }

        /// <summary>
        /// The getter casts, so a proxy of another type set on the binding throws
        /// InvalidCastException here.
        /// </summary>
        public System.Net.WebProxy proxy
        {
            get
            {
                return (System.Net.WebProxy)_binding.Proxy;
            }
            set
            {
                _binding.Proxy = value;
            }
        }

        /// <summary>
        /// One flag drives both directions, so compression of requests and of responses is switched
        /// on or off together.
        /// </summary>
        public bool useCompression
        {
            get { return _binding.AcceptCompressedResponse; }
            set
            {
                _binding.AcceptCompressedResponse = value;     
                _binding.SendCompressedRequest = value;
            }
        }


        public void Login()
        {
            try
            {
                // The configured host is the login endpoint; it is replaced by the server URL once
                // a session exists.
                _binding.Url = EsForceSettings.host;
                // This sets the allowed protocols for the whole process, not only for this
                // binding.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
                SetProxy();
                // OAuth password grant: the client id, secret, email and password are posted as
                // form data to the token URL, and the call blocks until the response arrives.
                if (EsForceSettings.AuthType == eAuthenticationType.OAuth)
                {
                    string responseJson = string.Empty;
                    using (var client = new EsForceHttpClient()) 
                    {
                        var values = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("grant_type", "password"),
                            new KeyValuePair<string, string>("client_id", EsForceSettings.OAuthClientID),
                            new KeyValuePair<string, string>("client_secret", EsForceSettings.OAuthClientSecret),
                            new KeyValuePair<string, string>("username", EsForceSettings.OAuthEmail),
                            new KeyValuePair<string, string>("password", EsForceSettings.OAuthPassword)
                        };
         
                        var content = new FormUrlEncodedContent(values);
                        using (var request = new HttpRequestMessage(HttpMethod.Post, EsForceSettings.TOKEN_URL))
                        {
                            request.Content = content;
                            var response = client.SendAsync(request).Result;
                            responseJson = response.Content.ReadAsStringAsync().Result;
                        }
                    }

                    Console.WriteLine("Response received.");

                    _token = JsonConvert.DeserializeObject<TokenResponse>(responseJson);

                    // The HTTP status is not read; a body that deserializes to null, or to a
                    // result without an access token, fails here and is wrapped below.
                    if (string.IsNullOrEmpty(_token?.access_token))
                    {
                        throw new Exception("No access token received.");
                    }

                    Console.WriteLine("Token received.");

                    // The access token serves as the SOAP session id, and instance_url with the
                    // API path appended becomes the endpoint for later calls.
                    _sessionId = _token.access_token;
                    _serverURL = _token.instance_url + EsForceSettings.OAuthApiPath;
                    _binding.Url = _serverURL;
                    _binding.SessionHeaderValue = new SessionHeader();
                    _binding.SessionHeaderValue.sessionId = _sessionId;

                }
                else
                {
                    // The login result carries the server URL and the session id used by every
                    // later call, and the login time starts the session clock.
                    _lr = _binding.login(EsForceSettings.PasswEmail,
                                        EsForceSettings.PasswToken);
                    _LoginTime = DateTime.Now;
                    _binding.Url = _lr.serverUrl;
                    _binding.SessionHeaderValue = new SessionHeader();
                    _binding.SessionHeaderValue.sessionId = _lr.sessionId;
                    _sessionId = _lr.sessionId;
                    _serverURL = _lr.serverUrl;
                }
            }catch(Newtonsoft.Json.JsonException e)
            {
                // JSON parse failures are also written to the console. Like every other failure,
                // they are rethrown as ApplicationException with the original as the inner
                // exception, and callers log that inner exception's message.
                Console.WriteLine("JSON Fehler: " + e.Message);
                throw new ApplicationException(e.Message, e);
            }
            catch(Exception e)
            {
                throw new ApplicationException(e.Message,e);
            }
        }

        /// <summary>
        /// Adopts an existing session without a login call; the login time is set to now, so the
        /// session counts as fresh for the full sessionlength.
        /// </summary>
        public void loginBySessionId(string sid, string sURL) {
            try
            {
                _LoginTime = DateTime.Now;
                _binding.Url = sURL;
                _binding.SessionHeaderValue = new SessionHeader();
                _binding.SessionHeaderValue.sessionId = sid;
                _sessionId = sid;
                _serverURL = sURL;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// True while a session id is set and fewer than sessionlength minutes have passed since
        /// login. For example, with a length of 60 it is true 30 minutes after login and false at
        /// 61 minutes.
        /// </summary>
        public bool isConnected()
        {
            try
            {
                if (_sessionId != "")
                {
                    if (_LoginTime.AddMinutes(EsForceSettings.sessionlength) < DateTime.Now) return false;
                    else return true;
                }
                else return false;
            }
            catch (Exception e)
            {
                ENLogger.Trace(NLog.LogLevel.Error, e.Message);
                return false;
            }
        }

        private bool loginRequired()
        {
            // Both sides of | are always evaluated. Unlike isConnected, the expiry test uses <=,
            // so at the exact moment of expiry a new login is required. The computed expiry time
            // and the session value are logged at Info level before returning true.
            if (_sessionId == "" | _LoginTime.AddMinutes(EsForceSettings.sessionlength) <= DateTime.Now)
            {
                ENLogger.Trace(NLog.LogLevel.Info,_LoginTime.AddMinutes(EsForceSettings.sessionlength).ToString());
                ENLogger.Trace(NLog.LogLevel.Info, _sessionId);
                return true;
            }                
            else
            {                
                return false;
            }
        }

        /// <summary>
        /// Failures are rethrown as a plain Exception with the stack trace in the message, not as
        /// ApplicationException, so callers' ApplicationException branches do not catch them.
        /// </summary>
        public DescribeSObjectResult describeSObject(String entity)
        {
            //early bound describe
            try
            {
                return _binding.describeSObject(entity);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message+" : " + e.StackTrace, e);
             }
        }

        public string QueryObjectSchema(string sObject)
        {
            // There is no login check here, so the session must already be valid. The output is an
            // Object element named after sObject, holding one Attribute element with name and
            // label for each field.
            DescribeSObjectResult descresult = describeSObject(sObject);
            EsForceAttributes attrs = new EsForceAttributes("");
            attrs.Start(sObject);
            foreach (Field f in descresult.fields)
                attrs.Add(f.name, f.label);
            attrs.Stop();
            return attrs.ToXml();
        }

        /// <summary>
        /// Attributes Id and Name, object Contact and a limit of 100 give "SELECT Id,Name FROM
        /// Contact LIMIT 100". The trailing comma is trimmed, names are inserted as given, and a
        /// limit of 0 or less adds no LIMIT clause. Returns the total record count reported by the
        /// query.
        /// </summary>
        public long QueryObject(String sObject, List<String> attributes)
        {
            string stmt = "SELECT ";
            foreach (String attr in attributes)
            {
                stmt += attr;
                stmt += ",";
            }
            stmt = stmt.TrimEnd(',');
            stmt += " FROM ";
            stmt += sObject;
            if(EsForceSettings.limit > 0)
            {
                stmt += " LIMIT ";
                stmt += EsForceSettings.limit.ToString();
            }
            return executeSOQL(stmt);
        }


        public long executeSOQL(String strSOQLStmt)
        {
            // Logs in again when the session is missing or expired, so a query after a long pause
            // does not run on a stale session.
            if (loginRequired()) Login();
            _binding.QueryOptionsValue = new QueryOptions();
            // The generated proxy sends batchSize only when batchSizeSpecified is true; the page
            // size then sets how many records are requested per page.
            _binding.QueryOptionsValue.batchSizeSpecified = true;
            _binding.QueryOptionsValue.batchSize = EsForceSettings.pageSize;
            _sfResult = _binding.query(strSOQLStmt);
            return _sfResult.size;
        }

        /// <summary>
        /// Returns a copy so the caller's array is not the result object's own array; a result
        /// without records gives an empty one.
        /// </summary>
        public sObject[] GetFirstPage()
        {
            // Reads the stored result without a service call; once GetNextPage has replaced that
            // result, this returns the later page.
            var data = new sObject[_sfResult.records?.Length ?? 0];
            _sfResult.records?.CopyTo(data, 0);
            return data;
        }

        public sObject[] GetNextPage()
        {
            // Once the server marks the result done, null tells the caller there are no more
            // pages; otherwise queryMore with the locator fetches the next page and replaces the
            // stored result.
            if (!_sfResult.done)
            {
                _sfResult = _binding.queryMore(_sfResult.queryLocator);
                var data = new sObject[_sfResult.records.Length];
                _sfResult.records.CopyTo(data, 0);
                return data;
            }
            return null;
        }

        /// <summary>
        /// The total number of records matched by the query, not the length of the current page.
        /// </summary>
        public int GetSizeResults()
        {
            return _sfResult.size;
        }

        public string QueryAttributes()
        {
            if (loginRequired()) Login();

            // Lists every object the session can see, written as Attribute elements with name and
            // label under a root Object element named Objects.
            DescribeGlobalSObjectResult[] gsr = _binding.describeGlobal().sobjects;
            EsForceAttributes attrs = new EsForceAttributes("");
            attrs.Start("Objects");
            foreach(DescribeGlobalSObjectResult o in gsr)
                attrs.Add(o.name,o.label);
            attrs.Stop();
            return attrs.ToXml();
        }
    }
    /// <summary>
    /// JsonConvert matches these property names to the token response's JSON keys, which is why
    /// they keep the lowercase underscore form.
    /// </summary>
    public class TokenResponse
    {
        public string access_token { get; set; }
        public string instance_url { get; set; }
        public string token_type { get; set; }
    }
}
