using Newtonsoft.Json.Linq;
using NLog;
using System;

namespace Jallavik.Directory.DynamicsBC
{
    /// <summary>
    /// Wraps NLog for the Business Central configuration.
    /// </summary>
    internal static class DynamicsBCLogger
    {
        static readonly Logger _logger = LogManager.GetLogger(typeof(DynamicsBCConfig).FullName);

        public static void Error(string message)
        {
            _logger.Error(message);
        }

        public static void Error(string message, Exception ex)
        {
            _logger.Error(ex, message);
        }

        /// <summary>
        /// An error reply: its error code and message follow the text.
        /// </summary>
        public static void Error(string message, JObject jObject)
        {
            var error = jObject?["error"];
            if (error != null)
                _logger.Error($"{message}{error["code"]} {error["message"]}");
            else
                _logger.Error($"{message}{jObject}");
        }

        public static void Debug(string message)
        {
            _logger.Debug(message);
        }
    }
}
