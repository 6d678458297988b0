/*
 * An internal callback with two handlers, each given a URL, a parsed JSON object and an extra
 * string.
 */
using Newtonsoft.Json.Linq;
using NLog;

namespace Jallavik.Directory.GraphContactServerLib
{
    internal interface ProcessResultCallback
    {
        void ProcessResultJson(string sUrl, JObject jResult, string sExtra);
        void ProcessResultMedia(string sUrl, JObject jResult, string sExtra);
    }
}
