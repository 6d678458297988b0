using System;
using System.Runtime.InteropServices;

namespace Jallavik.Directory.Domino
{
    /// <summary>
    /// Defines the contract for the Domino configuration handler.
    /// </summary>
    /// <remarks>
    /// This interface provides the methods and properties necessary to configure and interact
    /// with a Domino server, including login/logout functionality, retrieval of API, view and
    /// field information, proxy configuration and a value callback.
    /// </remarks>
    [Guid("579BD22A-B300-4895-BEDD-DF4BC3593579")]
    [ComVisible(true)]
    public interface IDominoConfig
    {
        /// <summary>
        /// Gets or sets the authentication method to use.
        /// </summary>
        /// <remarks>
        /// This property determines how the connection to the Domino server is authenticated.
        /// </remarks>
        string Authentication { get; set; }

        /// <summary>
        /// Gets or sets the API endpoint for Domino integration.
        /// </summary>
        /// <remarks>
        /// This property specifies the path to the API function on the Domino server.
        /// </remarks>
        string Api { get; set; }

        /// <summary>
        /// Gets or sets the URL of the Domino server.
        /// </summary>
        /// <remarks>
        /// This property specifies the server address used for API operations.
        /// </remarks>
        string Url { get; set; }

        /// <summary>
        /// Gets or sets the username used for Domino server authentication.
        /// </summary>
        /// <remarks>
        /// This property specifies the username that is used when connecting to the Domino server,
        /// typically in conjunction with the configured password and authentication method.
        /// </remarks>
        string User { get; set; }

        /// <summary>
        /// Gets or sets the password used for authenticating with the Domino server.
        /// </summary>
        /// <remarks>
        /// This property holds the password that is used when establishing a connection to the Domino server.
        /// The password is combined with the configured username and authentication method to authorize access.
        /// </remarks>
        string Pass { get; set; }

        /// <summary>
        /// Gets or sets the name of the Domino view used for queries.
        /// </summary>
        /// <remarks>
        /// This property specifies the view name used in API calls to perform data retrieval operations within Domino.
        /// </remarks>
        string View { get; set; }

        /// <summary>
        /// Performs the login operation.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the login is successful; otherwise, <c>false</c>.
        /// </returns>
        bool Login();

        /// <summary>
        /// Performs the Domino logout.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the logout was successful; otherwise, <c>false</c>.
        /// </returns>
        bool Logout();

        /// <summary>
        /// Configures the proxy server settings.
        /// </summary>
        /// <param name="bUse">
        /// Indicates whether to use a proxy server.
        /// </param>
        /// <param name="sSrv">
        /// The proxy server address.
        /// </param>
        /// <param name="sByP">
        /// The addresses that should bypass the proxy.
        /// </param>
        /// <param name="sUsr">
        /// The username for proxy authentication.
        /// </param>
        /// <param name="sPwd">
        /// The password for proxy authentication.
        /// </param>
        void SetProxy(int bUse, string sSrv, string sByP, string sUsr, string sPwd);

        /// <summary>
        /// Reads the available API names from the Domino server.
        /// </summary>
        /// <param name="values">
        /// [out] An array that is populated with the API names retrieved.
        /// </param>
        /// <returns>
        /// <c>true</c> if the API names are successfully read and output; otherwise, <c>false</c>.
        /// </returns>
        bool ApiNamesR(out string[] values);

        /// <summary>
        /// Reads the views from the Domino server.
        /// </summary>
        /// <param name="values">
        /// [out] An array that is populated with the view names retrieved from the server.
        /// </param>
        /// <returns>
        /// <c>true</c> if the view names are successfully read and output; otherwise, <c>false</c>.
        /// </returns>
        bool ViewsR(out string[] values);

        /// <summary>
        /// Reads and retrieves the field information from the Domino server.
        /// </summary>
        /// <param name="keys">
        /// [out] An array of field keys obtained from the server.
        /// </param>
        /// <param name="values">
        /// [out] An array of field values obtained from the server, corresponding to each key.
        /// </param>
        /// <returns>
        /// <c>true</c> if the fields are successfully retrieved and output; otherwise, <c>false</c>.
        /// </returns>
        bool FieldsR(out string[] keys, out string[] values);

        /// <summary>
        /// Retrieves the available API names from the Domino server.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the API names are successfully retrieved; otherwise, <c>false</c>.
        /// </returns>
        bool ApiNames();

        /// <summary>
        /// Retrieves the views from the Domino server.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the view names are successfully retrieved; otherwise, <c>false</c>.
        /// </returns>
        bool Views();

        /// <summary>
        /// Retrieves the available field key/value pairs from the Domino server.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the field information is successfully retrieved; otherwise, <c>false</c>.
        /// </returns>
        bool Fields();

        /// <summary>
        /// Sets the callback interface used for value retrieval.
        /// </summary>
        /// <param name="callback">The callback instance to be set, which handles value retrieval operations.</param>
        void SetCallback(IDominoValueCallback callback);
    }


    /// <summary>
    /// Represents a callback mechanism for retrieving value information.
    /// </summary>
    /// <remarks>
    /// This interface provides a COM-friendly callback mechanism that allows consumers to handle events
    /// when a value is found.
    /// </remarks>
    [Guid("612AE436-FE59-4AFD-A723-E2B71CBFD113")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDominoValueCallback
    {
        /// <summary>
        /// Invoked when a value has been found.
        /// </summary>
        /// <param name="key">The key associated with the retrieved value.</param>
        /// <param name="value">The retrieved value.</param>
        /// <param name="optional">Additional optional information relevant to the value retrieval.</param>
        void OnValueFound(string key, string value, string optional);
    }
}
