using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Jallavik.Directory.Domino
{
    /// <summary>
    /// Config sub library to provide a wrapper for exernal applications to configure 
    /// the domino connector without calling the interface's directly.
    /// </summary>
    [ComVisible(true)]
    [Guid("29236FFF-CD87-4DAD-8916-E6AF42AE3915")]
    public class EDominoConfig : IDominoConfig
    {
        // Backend endpoint

        /// <summary>
        /// Authentication selection.
        /// "0" ... Http Basic Authentication (user and password required).
        /// "1" ... Domino Digest Authentication (user and password required). 
        /// </summary>
        public string Authentication { get { return EDominoSettings.authentication; } set { EDominoSettings.authentication = value; } }

        /// <summary>
        /// API (Application Programming Interface) name where the view is located.
        /// </summary>
        public string Api { get { return EDominoSettings.api; } set { EDominoSettings.api = value; } }

        /// <summary>
        /// api access Url.
        /// </summary>
        public string Url { get { return EDominoSettings.host; } set { EDominoSettings.host = value; } }

        /// <summary>
        /// Login Username.
        /// </summary>
        public string User { get { return EDominoSettings.user; } set { EDominoSettings.user = value; } }

        /// <summary>
        /// Login password.
        /// </summary>
        public string Pass { get { return EDominoSettings.password; } set { EDominoSettings.password = value; } }

        /// <summary>
        /// View Name, where your contact data resides. Usually the view contains all your contact data.
        /// </summary>
        public string View { get { return EDominoSettings.view; } set { EDominoSettings.view = value; } }

        /// <summary>
        /// Use after setting all properties to authenticate.
        /// </summary>
        public bool Login()
        {
            // Login reads whatever Authentication, Url, User, Pass and Api hold at call time, so
            // every property must be set before it.
            try
            {
                return EDominoDrapi.Authenticate();
            }
            catch (Exception ex)
            {

                // Errors go to the logger so a COM caller can fetch the text later through the
                // last-error call; only false reaches the caller.
                EDominoLogger.Error("Login failed", ex);
                return false;
            }
        }

        /// <summary>
        /// Api names are optional and only necessary, if you wan't to confgiure settings via a gui frontend.
        /// The API names will provide all available Api environments.
        /// </summary>
        public bool ApiNamesR(out string[] values)
        {
            try
            {
                /* Get Api Names (1-n values) */
                if (EDominoDrapi.GetApiNames(out List<string> result))
                {
                    values = result.ToArray();
                    return true;
                }
            }
            catch (Exception ex)
            {
                EDominoLogger.Error("Get apinames failed", ex);
            }
            // Both a false result from GetApiNames and an exception end here, so values is null
            // whenever false is returned.
            values = null;
            return false;
        }

        /// <summary>
        /// Views are optional and only avialable after succesfully authenticated and an API name has been selected.
        /// </summary>
        public bool ViewsR(out string[] values)
        {
            // Views are listed per API, so without an API name there is nothing to query and the
            // server is not contacted.
            if (string.IsNullOrEmpty(EDominoSettings.api))
            {
                EDominoLogger.Error("Api must be set first");
                values = null;
                return false;
            }

            try
            {
                /* Get Views (1-n values) */
                if (EDominoDrapi.GetViews(out List<string> result))
                {
                    values = result.ToArray();
                    return true;
                }
            }
            catch (Exception ex)
            {
                EDominoLogger.Error("Get views failed", ex);
            }
            values = null;
            return false;
        }

        /// <summary>
        /// Fields are optional and only requested to set the field mapping. Requires to have set the Api and View successfully.
        /// </summary>
        public bool FieldsR(out string[] keys, out string[] values)
        {
            // Fields belong to a view inside an API, so both must be set before the server is
            // asked.
            if (string.IsNullOrEmpty(EDominoSettings.api) || string.IsNullOrEmpty(EDominoSettings.view))
            {
                EDominoLogger.Error("Api and view must be set first");
                values = null;
                keys = null;
                return false;
            }


            try
            {
                /* Get Fields (1-n values) */
                if (EDominoDrapi.GetFields(out Dictionary<string, string> result))
                {
                    // "@index" and "@unid" are added when the server omits them, so a mapping can
                    // always pick the row index and document id.
                    if (!result.TryGetValue("@index", out var _))
                        result["@index"] = "@index";
                    if (!result.TryGetValue("@unid", out var _))
                        result["@unid"] = "@unid";
                    // Sorting ignores case, so "Name" and "name" land next to each other; keys and
                    // values stay paired by position.
                    var sortedResult = result.OrderBy(r => r.Key, StringComparer.OrdinalIgnoreCase).ToList();
                    keys = sortedResult.Select(r => r.Key).ToArray();
                    values = sortedResult.Select(r => r.Value).ToArray();
                    return true;
                }
            }
            catch (Exception ex)
            {
                EDominoLogger.Error("Get fields failed", ex);
            }
            values = null;
            keys = null;
            return false;
        }

        /// <summary>
        /// Logout failures are logged and reported as false instead of thrown across COM.
        /// </summary>
        public bool Logout()
        {
            try
            {
                return EDominoDrapi.Logout();
            }
            catch (Exception ex)
            {

                EDominoLogger.Error("Logout failed", ex);
                return false;
            }
        }

        /// <summary>
        /// The callback is stored per instance; the three callback listing methods do nothing and
        /// return false until SetCallback has run.
        /// </summary>
        private IDominoValueCallback _pCallback = null;

        void IDominoConfig.SetCallback(IDominoValueCallback pCallback)
        {
            _pCallback = pCallback;
        }

        /// <summary>
        /// Unlike ApiNamesR, results go item by item to the callback with category "api" and a null
        /// second value.
        /// </summary>
        public bool ApiNames()
        {
            if (_pCallback == null) return false;

            try
            {
                /* Get Api Names (1-n values) */
                if (EDominoDrapi.GetApiNames(out List<string> result))
                {
                    foreach (var item in result)
                    {
                        _pCallback.OnValueFound("api", item, null);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                EDominoLogger.Error("Get apinames failed", ex);
            }
            return false;
        }

        /// <summary>
        /// No API check here, unlike ViewsR; the request runs with whatever API is currently set.
        /// </summary>
        public bool Views()
        {
            if (_pCallback == null) return false;

            try
            {
                /* Get Views (1-n values) */
                if (EDominoDrapi.GetViews(out List<string> result))
                {
                    foreach (var item in result)
                    {
                        _pCallback.OnValueFound("view", item, null);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                EDominoLogger.Error("Get views failed", ex);
            }
            return false;
        }

        /// <summary>
        /// Each field goes to the callback as category "field" with key and value, in the
        /// dictionary's own order, not sorted.
        /// </summary>
        public bool Fields()
        {
            if (_pCallback == null) return false;

            try
            {
                /* Get Fields (1-n values) */
                if (EDominoDrapi.GetFields(out Dictionary<string, string> result))
                {
                    if (!result.TryGetValue("@index", out var _))
                        result["@index"] = "@index";
                    if (!result.TryGetValue("@unid", out var _))
                        result["@unid"] = "@unid";
                    foreach (var item in result)
                    {
                        _pCallback.OnValueFound("field", item.Key, item.Value);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                EDominoLogger.Error("Get fields failed", ex);
            }
            return false;
        }

        // set proxy settings
        public void SetProxy(int bUse,string sSrv,string sByP,string sUsr,string sPwd)
        {
            // Any nonzero bUse turns the proxy on; the values are only stored and take effect for
            // HTTP clients created afterwards.
            EDominoSettings.ProxyUse = bUse != 0;
            EDominoSettings.ProxySvr = sSrv;
            EDominoSettings.ProxyByP = sByP;
            EDominoSettings.ProxyUsr = sUsr;
            EDominoSettings.ProxyPwd = sPwd;
        }
    }
}
