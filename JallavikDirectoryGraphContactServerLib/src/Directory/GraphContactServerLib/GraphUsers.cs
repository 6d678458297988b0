/*
 * Declares two filter enums, one for email presence and one for enabled status, where zero means
 * no filtering.
 */
using Jallavik.Directory.GraphTokenLib;
using Newtonsoft.Json.Linq;
using NLog;
using System.IO;

namespace Jallavik.Directory.GraphContactServerLib
{
    public enum eFilterEmail
    {
        NoFilter = 0, Exists = 1, Missing = 2
    }

    public enum eFilterStatus
    {
        NoFilter = 0, Enabled = 1, Disabled = 2
    }
}
