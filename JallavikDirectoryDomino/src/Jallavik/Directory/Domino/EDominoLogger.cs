using Newtonsoft.Json.Linq;
using NLog;
using NLog.Common;
using NLog.Targets;
using System;

namespace Jallavik.Directory.Domino
{
    /// <summary>
    /// Wraps NLog and keeps the latest error lines in memory so the COM last-error call can return
    /// them.
    /// </summary>
    internal static class EDominoLogger
    {
        static readonly Logger _logger;
        static readonly MemoryTarget _memoryTarget;
        static EDominoLogger()
        {
            // add memorytarget rule for error calls only, as long as eContact dll is used in COM we need this. As default configuration 
            // is already set by the consuming host application we'll merge here with that settings
            // nlog logging configuration 
            var pConfig = LogManager.Configuration ?? new NLog.Config.LoggingConfiguration();

            // add memory target (10 entries should do because this error message is shown briefly where it got lost)
            var pTarget = new MemoryTarget("memoryLogger") { MaxLogsCount = 10 };
            // Each kept entry is "date;level;processid;message", and that whole line is what
            // LastError returns.
            pTarget.Layout = "${date:universalTime=false:format=dd.MM.yyyy HH:mm:ss:fff};${level};${processid};${message}";
            _memoryTarget = pTarget;

            // add memory target for error logging
            pConfig.AddRule(LogLevel.Error, LogLevel.Fatal, _memoryTarget, "*");

            // reconfigure logging
            LogManager.Configuration = pConfig;

            /* create uniqueloggername */
             _logger = LogManager.GetLogger(typeof(EDominoLogger).FullName);
        }

        /// <summary>
        /// Returns the newest of at most 10 kept error lines, or an empty string when none has been
        /// logged.
        /// </summary>
        public static string LastError()
        {
            if (_memoryTarget.Logs.Count>0)
                return _memoryTarget.Logs[_memoryTarget.Logs.Count - 1];
            return string.Empty;
        }

        public static void Error(string message, JObject jObject)
        {
            if (jObject == null)
            {
                _logger.Error($"{message} Empty JObject. No additional error information.");
            }
            else
            {
                var error = jObject["error"];
                if (error != null)
                {
                    var code = error["code"]?.ToString() ?? string.Empty;
                    var msg = error["message"]?.ToString() ?? string.Empty;                  
                    _logger.Error($"{message} {code} {msg}.");
                }
                else
                {
                    // Only the first 100 characters of the JSON are passed on, keeping large
                    // replies out of the log.
                    string content = jObject.ToString().Substring(0, Math.Min(100, jObject.ToString().Length));
                    _logger.Error($"{message} {content}");
                }
            }
        }

        public static void Info(string message)
        {
            _logger.Info(message);
        }
        public static void Info(string message, Exception ex)
        {
            _logger.Info(ex, message);
        }
        public static void Warn(string message)
        {
            _logger.Warn(message);
        }
        public static void Warn(string message, Exception ex)
        {
            _logger.Warn(ex, message);
        }

        public static void Error(string message)
        {
            _logger.Error(message);
        } 

        public static void Error(string message, Exception ex)
        {
            _logger.Error(ex, message);
        }

        public static void Debug(string message)
        {
            _logger.Debug(message);
        }
        public static void Debug(string message, Exception ex)
        {
            _logger.Debug(ex, message);
        }
        public static void Fatal(string message)
        {
            _logger.Fatal(message);
        }
        public static void Fatal(string message, Exception ex)
        {
            _logger.Fatal(ex, message);
        }

        /// <summary>
        /// Switch current logfile name in plugin to unique session log name
        /// </summary>
        /// <param name="sNameTgt"></param>
        /// <param name="sNameNew"></param>
        public static void SetLogfileName(string sNameTgt, string sNameNew)
        {
            var pTarget = LogManager.Configuration?.FindTargetByName<NLog.Targets.FileTarget>(sNameTgt);
            var sNameOrg = pTarget?.FileName.ToString();
            if (!string.IsNullOrEmpty(sNameOrg))
            {
                // The change is applied to existing loggers right away so later lines go to the
                // new file.
                pTarget.FileName = sNameOrg.Replace(sNameTgt, sNameNew);
                LogManager.ReconfigExistingLoggers();
            }
        }
    }
}
