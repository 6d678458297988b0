/*
 * Sends errors and debug text to System.Diagnostics trace and NLog and keeps the latest message in
 * LastError, which NfonContactSrv.GetLastError hands out. Both Trace overloads record the
 * exception and then rethrow it, so the callers' catch blocks pass it on.
 */
using NLog;
using System;

namespace NfonReplicator
{
    static class NfonReplicatorLog
    {
        static Logger NLogger = LogManager.GetCurrentClassLogger();
        internal static string LastError { get; set; } = string.Empty;
        internal static void Trace(Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(ex.Message);
            System.Diagnostics.Trace.WriteLine(ex.InnerException);
            NLogger.Trace(ex);

            LastError = ex.Message ?? "";
            throw ex;
        }
        internal static void Trace(string sMsg, Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(sMsg, ex.Message);
            NLogger.Trace(ex, sMsg);

            LastError = $"{sMsg}: {ex.Message}";
            throw ex;
        }
        internal static void Error(string sMsg)
        {
            // Only records the message and writes nothing to the logs.
            LastError = sMsg;
        }

        internal static void Debug(string sMsg)
        {
            NLogger.Debug(sMsg);
        }
    }
}
