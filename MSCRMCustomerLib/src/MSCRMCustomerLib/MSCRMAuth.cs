/*
 * Builds an authenticated CRM organization service proxy from connection settings supplied as XML.
 * The XML constructor fills the private connection fields. ExecuteRun then uses those fields to
 * ask the discovery service for the user's organizations, picks one by unique name, and records
 * its version and endpoint. It then opens a proxy on that endpoint, with credentials shaped by the
 * endpoint's authentication type; GetCredentials and GetProxy serve both the discovery step and
 * the organization step. Run wraps ExecuteRun and turns any caught failure into one Exception
 * whose message joins an error summary with fault details.
 */
using Microsoft.Crm.Services.Utility;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Discovery;
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using System.Xml;

using Jallavik.Shared.Common.Crypto;

namespace MSCRMCustomerLib
{
    /// <summary>
    ///  Microsoft CRM client to web service authController
    /// </summary>
    internal class MSCRMAuth
    {
        /// <summary>
        /// Key handed to ECryptoManager.DecryptString when a stored password carries the '$'
        /// marker; its value is defined in another assembly.
        /// </summary>
        internal static readonly string EREPLICATOR_GUID = Jallavik.Directory.Common.EREPLICATOR_PASSWORD_PHRASE;

        // Member variables
        private string _discoveryServiceAddress = string.Empty;
        /// <summary>
        /// Connection settings are filled only by the XML constructor. After the default
        /// constructor they stay empty, and ExecuteRun then throws at new Uri("") with a
        /// UriFormatException.
        /// </summary>
        private string _organizationUniqueName = string.Empty;
        private string _userName = string.Empty;
        private string _password = string.Empty;
        private string _domain = string.Empty;
        /// <summary>
        /// Set by ExecuteRun from the matched organization's details and read by GetOrgVersion.
        /// </summary>
        private string _organizationVersion = string.Empty;

        /// <summary>
        /// Default constructor
        /// </summary>
        public MSCRMAuth()
        {
            // ServicePointManager.SecurityProtocol is process-wide, so constructing this class
            // changes the allowed TLS versions for every later connection in the application
            // domain. The XML constructor assigns a different set, and whichever constructor runs
            // last decides.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
        }

        public System.Version GetOrgVersion()
        {
            // Version.Parse throws on an empty string, so call this only after ExecuteRun has
            // found the organization; for example, "9.1.0.1234" parses to major 9, minor 1, build
            // 0, revision 1234.
            return System.Version.Parse(_organizationVersion);
        }

        /// <summary>
        /// Construct this class from an Xml and store class variables
        /// </summary>
        public MSCRMAuth(string strAuthXml)
        {
            // Malformed XML raises an XmlException, and a failed decryption also lands in the
            // catch below; both leave the instance partly filled and never reach the caller.
            try
            {
                // Create xmldocument from sting.
                XmlDocument xd = new XmlDocument();
                // A null resolver stops the parser from fetching external DTDs or entities
                // referenced by the input.
                xd.XmlResolver = null;
                xd.LoadXml(strAuthXml);

                // Assign class variables.
                _discoveryServiceAddress = (xd.DocumentElement.SelectSingleNode("discoveryserviceaddress") != null) ? xd.DocumentElement.SelectSingleNode("discoveryserviceaddress").InnerText : "";
                // Each setting is read from a direct child of the root element with exactly this
                // lower-case name, and the root's own name is not checked. A missing element gives
                // "", so <x><username>svc</username></x> yields user "svc" and empty values for
                // everything else.
                _organizationUniqueName = (xd.DocumentElement.SelectSingleNode("organizationuniquename") != null) ? xd.DocumentElement.SelectSingleNode("organizationuniquename").InnerText : "";
                _userName = (xd.DocumentElement.SelectSingleNode("username") != null) ? xd.DocumentElement.SelectSingleNode("username").InnerText : "";
                _domain = (xd.DocumentElement.SelectSingleNode("domain") != null) ? xd.DocumentElement.SelectSingleNode("domain").InnerText : "";

                string password = (xd.DocumentElement.SelectSingleNode("password") != null) ? xd.DocumentElement.SelectSingleNode("password").InnerText : "";
                // A leading '$' marks an encrypted value, and the whole string, marker included,
                // is passed to DecryptString. Any other value is used as written, so "abc" stays
                // "abc".
                if (!string.IsNullOrEmpty(password) && password[0] == '$')
                    _password = ECryptoManager.DecryptString(password, EREPLICATOR_GUID);
                else
                    _password = password;

                // Set SecurityProtocol again when using CRM credentials
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            }
            catch (Exception e)
            {
                // Callers get a plain Exception with the original message; the original is its inner exception.
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Test CRM client to web service authController
        /// </summary>
        /// <returns>OrganizationServiceProxy if successful, otherwise null</returns>
        public OrganizationServiceProxy ExecuteRun()
        {
            // Obtain discovery/organization service management objects but NOT a proxy.
            IServiceManagement<IDiscoveryService> serviceManagement = ServiceConfigurationFactory.CreateManagement<IDiscoveryService>(new Uri(_discoveryServiceAddress));

            // The authentication type is read once from the discovery endpoint and reused at the
            // organization step, so both endpoints are treated as using the same type.
            AuthenticationProviderType endpointType = serviceManagement.AuthenticationType;

            // Set credentials using a token for Discovery.
            AuthenticationCredentials authCredentials = GetCredentials(serviceManagement, endpointType);

            // Get the Uri for the Organization Service.
            String organizationUri = String.Empty;
            // Cleared before discovery so that a failed lookup cannot leave the version from an
            // earlier call for GetOrgVersion.
            _organizationVersion = String.Empty;
            // The discovery proxy is needed only for the lookup and is disposed when the block
            // ends; the organization proxy is opened separately afterwards.
            using (DiscoveryServiceProxy discoveryProxy = GetProxy<IDiscoveryService, DiscoveryServiceProxy>(serviceManagement, authCredentials))
            {
                // If no discovery proxy is obtained, organizationUri stays empty and the method
                // returns null instead of throwing.
                if (discoveryProxy != null)
                {

                    // Obtain information about the organization that the Discovery service will return.
                    OrganizationDetailCollection orgs = DiscoverOrganizations(discoveryProxy);
                    // An unmatched name yields null here and becomes an exception below, so a
                    // wrong organization name never produces a null return.
                    OrganizationDetail orgDetail = FindOrganization(_organizationUniqueName, orgs.ToArray());
                    if (orgDetail != null)
                    {
                        _organizationVersion = orgDetail.OrganizationVersion;
                        // The organization service URL for the matched organization; everything
                        // that follows connects to this address rather than to the discovery
                        // address.
                        organizationUri = orgDetail.Endpoints[EndpointType.OrganizationService];
                    }
                    else
                        throw new Exception(String.Format("Could not find organisation '{0}'", _organizationUniqueName));
                }
            }

            // Obtain organization service management and credentials objects.
            if (!String.IsNullOrWhiteSpace(organizationUri))
            {
                IServiceManagement<IOrganizationService> organizationServiceManagement = ServiceConfigurationFactory.CreateManagement<IOrganizationService>(new Uri(organizationUri));
                // Credentials are rebuilt against the organization endpoint's management object,
                // because GetProxy authenticates against that specific service.
                AuthenticationCredentials organizationCredentials = GetCredentials(organizationServiceManagement, endpointType);

                // Get the organization service proxy; the caller owns it and disposes it.
                OrganizationServiceProxy organizationProxy = GetProxy<IOrganizationService, OrganizationServiceProxy>(organizationServiceManagement, organizationCredentials);
                // Lets the proxy materialise early-bound entity types instead of only the generic
                // Entity.
                organizationProxy.EnableProxyTypes();
                return organizationProxy;
            }
            else
                return null;
        }

        /// <summary>Obtain the AuthenticationCredentials based on AuthenticationProviderType.</summary>
        /// <param name="service">An IServiceManagement interface.</param>
        /// <param name="endpointType">The AuthenticationProviderType of the organization Uri.</param>
        /// <returns>The user's logon credentials.</returns>
        private AuthenticationCredentials GetCredentials<TService>(IServiceManagement<TService> service, AuthenticationProviderType endpointType)
        {
            AuthenticationCredentials authCredentials = new AuthenticationCredentials();

            // The branch is chosen by the type passed in. For example, Federation falls to the
            // default branch and gets the user name and password with no device credentials.
            switch (endpointType)
            {
                case AuthenticationProviderType.ActiveDirectory:
                    {
                        // Active Directory uses Windows credentials made from the user name,
                        // password and domain; no token exchange happens later for this type.
                        authCredentials.ClientCredentials.Windows.ClientCredential = new NetworkCredential(_userName, _password, _domain);
                    }
                    break;
                case AuthenticationProviderType.LiveId:
                    {
                        authCredentials.ClientCredentials.UserName.UserName = _userName;
                        authCredentials.ClientCredentials.UserName.Password = _password;
                        authCredentials.SupportingCredentials = new AuthenticationCredentials();
                        // LiveId needs a device credential as well as the user's, and it is
                        // attached as supporting credentials from DeviceIdManager.
                        authCredentials.SupportingCredentials.ClientCredentials = DeviceIdManager.LoadOrRegisterDevice();
                    }
                    break;
                // Covers Federation, OnlineFederation and any other value not named above.
                default: // For Federated and OnlineFederated environments.
                    {
                        authCredentials.ClientCredentials.UserName.UserName = _userName;
                        authCredentials.ClientCredentials.UserName.Password = _password;

                        if (endpointType == AuthenticationProviderType.OnlineFederation)
                        {
                            // For OnlineFederation, the service is asked which identity provider
                            // handles this user name. Only a LiveId provider adds device
                            // credentials; otherwise the user name and password alone are sent.
                            IdentityProvider provider = service.GetIdentityProvider(authCredentials.ClientCredentials.UserName.UserName);
                            if (provider != null && provider.IdentityProviderType == IdentityProviderType.LiveId)
                            {
                                authCredentials.SupportingCredentials = new AuthenticationCredentials();
                                authCredentials.SupportingCredentials.ClientCredentials = DeviceIdManager.LoadOrRegisterDevice();
                            }
                        }
                    }
                    break;
            }

            return authCredentials;
        }

        /// <summary>Discovers the organizations that the calling user belongs to.</summary>
        /// <param name="service">A Discovery service proxy instance.</param>
        /// <returns>Array containing detailed information on each organization that  the user belongs to.</returns>
        public OrganizationDetailCollection DiscoverOrganizations(IDiscoveryService service)
        {
            // Fails early on a null proxy, before a request is built.
            if (service == null) throw new ArgumentNullException("service");
            RetrieveOrganizationsRequest orgRequest = new RetrieveOrganizationsRequest()
            {
                AccessType = EndpointAccessType.Default,
                Release = OrganizationRelease.Current,
            };
            // Asks for current-release organizations through the default access type; the cast
            // relies on Execute returning the matching response type for this request.
            RetrieveOrganizationsResponse orgResponse = (RetrieveOrganizationsResponse)service.Execute(orgRequest);
            return orgResponse.Details;
        }

        /// <summary>Finds a specific organization detail in the array of organization details returned from the Discovery service.</summary>
        /// <param name="orgUniqueName">The unqiue name of the organization to find.</param>
        /// <param name="orgDetails">Array of organization detail object returned from the discovery service.</param>
        /// <returns>Organization details or null if the organization was not found.</returns>
        /// <see cref="DiscoverOrganizations"/>
        public OrganizationDetail FindOrganization(string orgUniqueName, OrganizationDetail[] orgDetails)
        {
            if (String.IsNullOrWhiteSpace(orgUniqueName)) { throw new ArgumentNullException("Organisation name"); }
            if (orgDetails == null) { throw new ArgumentNullException("Organisation details"); }
            OrganizationDetail orgDetail = null;

            foreach (OrganizationDetail detail in orgDetails)
            {
                // The comparison ignores case under the invariant culture and the first match
                // wins, so "sales" matches a detail named "SALES".
                if (String.Compare(detail.UniqueName, orgUniqueName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    orgDetail = detail;
                    break;
                }
            }
            // Null when no detail matches, including when the array is empty.
            return orgDetail;
        }

        /// <summary>Generic method to obtain discovery/organization service proxy instance.</summary>
        /// <remarks>
        /// Supports Discovery and Organization Service interfaces.
        ///  ClientCredentials are used for certificate-based authentication to the server, i.e. the device credential function.
        /// </remarks>
        private TProxy GetProxy<TService, TProxy>(IServiceManagement<TService> serviceManagement, AuthenticationCredentials authCredentials)
            where TService : class
            where TProxy : ServiceProxy<TService>
        {
            Type classType = typeof(TProxy);

            // The branch follows the management object's own authentication type, not the
            // endpointType used by GetCredentials.
            if (serviceManagement.AuthenticationType != AuthenticationProviderType.ActiveDirectory)
            {
                // Every type except Active Directory swaps the credentials for a security token
                // first. TProxy is then built by reflection, so it must expose a public
                // constructor taking exactly (IServiceManagement<TService>,
                // SecurityTokenResponse), or (IServiceManagement<TService>, ClientCredentials) for
                // the Active Directory path.
                AuthenticationCredentials tokenCredentials = serviceManagement.Authenticate(authCredentials);
                // Obtain discovery/organization service proxy for Federated, LiveId and OnlineFederated environments. 
                // Instantiate a new class of type using the 2 parameter constructor of type IServiceManagement and SecurityTokenResponse.
                return (TProxy)classType
                .GetConstructor(new Type[] {
                typeof(IServiceManagement<TService>),
                typeof(SecurityTokenResponse) })
                .Invoke(new object[] { serviceManagement, tokenCredentials.SecurityTokenResponse });
            }

            // Obtain discovery/organization service proxy for ActiveDirectory environment.
            // Instantiate a new class of type using the 2 parameter constructor of type IServiceManagement and ClientCredentials.
            return (TProxy)classType
            .GetConstructor(new Type[] { typeof(IServiceManagement<TService>), typeof(ClientCredentials) })
            .Invoke(new object[] { serviceManagement, authCredentials.ClientCredentials });
        }

        /// <summary>
        /// Test CRM client to web service authController and throw any errors
        /// </summary>
        /// <returns>OrganizationServiceProxy if successful, otherwise trhow an exception</returns>
        public Microsoft.Xrm.Sdk.Client.OrganizationServiceProxy Run()
        {
            // Stays null when ExecuteRun returns null without throwing, and Run then returns null
            // as well.
            OrganizationServiceProxy organizationProxy = null;
            // strErr gathers the summary and strFault the diagnostic detail; they are joined by a
            // blank line in the thrown message.
            StringBuilder strErr = new StringBuilder();
            StringBuilder strFault = new StringBuilder();

            try
            {
                organizationProxy = ExecuteRun();
            }
            catch (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> ex)
            {
                strErr.AppendFormat("Exception: {0}\n", ex.Message); 
                // The inner message is appended straight after the newline, and an absent inner
                // exception adds nothing.
                strErr.Append(((ex.InnerException?.Message != null) ? ex.InnerException.Message : ""));
                // Organization faults report the timestamp, error code, server trace text and
                // whether a nested fault exists.
                strFault.AppendFormat("Timestamp: {0}\n", ex.Detail.Timestamp.ToString());
                strFault.AppendFormat("Code: {0}\n", ex.Detail.ErrorCode.ToString());
                strFault.AppendFormat("Trace: {0}\n", ex.Detail.TraceText);
                strFault.Append((ex.Detail.InnerFault != null) ? "Has Inner Fault" : "No Inner Fault");
            }
            catch (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.DiscoveryServiceFault> ex)
            {
                // Discovery faults are reported the same way, minus the trace text.
                strErr.AppendFormat("Exception: {0}\n", ex.Message);
                strErr.Append(((ex.InnerException?.Message != null) ? ex.InnerException.Message : ""));
                strFault.AppendFormat("Timestamp: {0}\n", ex.Detail.Timestamp.ToString());
                strFault.AppendFormat("Code: {0}\n", ex.Detail.ErrorCode.ToString());
                strFault.Append((ex.Detail.InnerFault != null) ? "Has Inner Fault" : "No Inner Fault");
            }
            catch (System.TimeoutException ex)
            {
                strErr.AppendFormat("Exception: {0}\n", ex.Message);
                strErr.Append(((ex.InnerException?.Message != null) ? ex.InnerException.Message : ""));
                strFault.AppendFormat("Stack Trace: {0}", ex.StackTrace);
            }
            catch (System.IdentityModel.Tokens.SecurityTokenValidationException ex)
            {
                strErr.AppendFormat("Exception: {0}\n", ex.Message);
                strErr.Append(((ex.InnerException?.Message != null) ? ex.InnerException.Message : ""));
                strFault.AppendFormat("Stack Trace: {0}", ex.StackTrace);
            }
            catch (System.IdentityModel.Tokens.SecurityTokenException ex)
            {
                strErr.AppendFormat("Exception: {0}\n", ex.Message);
                strErr.Append(((ex.InnerException?.Message != null) ? ex.InnerException.Message : ""));
                strFault.AppendFormat("Stack Trace: {0}", ex.StackTrace);
            }
            catch (System.ServiceModel.Security.SecurityAccessDeniedException ex)
            {
                strErr.AppendFormat("Exception: {0}\n", ex.Message);
                strErr.Append(((ex.InnerException?.Message != null) ? ex.InnerException.Message : ""));
                strFault.AppendFormat("Stack Trace: {0}", ex.StackTrace);
            }
            catch (System.ServiceModel.Security.MessageSecurityException ex)
            {
                strErr.AppendFormat("Exception: {0}\n", ex.Message);
                strErr.Append(((ex.InnerException?.Message != null) ? ex.InnerException.Message : ""));
                strFault.AppendFormat("Stack Trace: {0}", ex.StackTrace);
            }
            catch (System.ServiceModel.Security.SecurityNegotiationException)
            {
                // The exception's own text is replaced by a fixed credentials message, and no
                // fault detail is added.
                strErr.Append("Invalid username or password.");
            }
            catch (System.Exception ex)
            {
                // Catches everything else, including the "Could not find organisation" exception
                // from ExecuteRun. That exception has no inner exception, so only its message is
                // reported and strFault stays empty.
                strErr.AppendFormat("Exception: {0}\n", ex.Message);
                if (ex.InnerException != null)
                {
                    strErr.Append(((ex.InnerException.Message != null) ? ex.InnerException.Message : ""));

                    // A service fault may arrive wrapped in another exception, so the inner
                    // exception is tested against both fault types to recover its details.
                    FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> fault1 = ex.InnerException as FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault>;
                    FaultException<Microsoft.Xrm.Sdk.DiscoveryServiceFault> fault2 = ex.InnerException as FaultException<Microsoft.Xrm.Sdk.DiscoveryServiceFault>;
                    if (fault1 != null)
                    {
                        strFault.AppendFormat("Timestamp: {0}\n", fault1.Detail.Timestamp.ToString());
                        strFault.AppendFormat("Code: {0}\n", fault1.Detail.ErrorCode.ToString());
                        strFault.AppendFormat("Message: {0}\n", fault1.Detail.Message);
                        strFault.AppendFormat("Trace: {0}\n", fault1.Detail.TraceText);
                        strFault.Append((fault1.Detail.InnerFault != null) ? "Has Inner Fault" : "No Inner Fault");
                    }
                    else if (fault2 != null)
                    {
                        strFault.AppendFormat("Timestamp: {0}\n", fault2.Detail.Timestamp.ToString());
                        strFault.AppendFormat("Code: {0}\n", fault2.Detail.ErrorCode.ToString());
                        strFault.AppendFormat("Message: {0}\n", fault2.Detail.Message);
                        strFault.Append((fault2.Detail.InnerFault != null) ? "Has Inner Fault" : "No Inner Fault");
                    }
                }
            }

            // Every catch above appends to strErr, so any caught exception ends in a throw. For
            // example, a timeout gives "Exception: <message>\n<inner message>\n\nStack Trace:
            // ...". The new exception carries this text but not the caught exception itself.
            if (strErr.Length > 0)
                throw new Exception(string.Format("{0}\n\n{1}", strErr.ToString(), strFault.ToString()));
            else
                return organizationProxy;
        }

    } // class MSCRMAuth
} // namespace
