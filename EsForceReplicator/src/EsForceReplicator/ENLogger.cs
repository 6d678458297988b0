/*
 * Sends each message to the diagnostics trace listeners and to an NLog logger, and keeps the
 * latest one so it can be read back as the last error.
 */
using System;
using NLog;
using System.Threading;
using System.Diagnostics;

namespace EsForceReplicator
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ENLogger
    {
        static string _sLastError = "";
        static Logger _nLogger = LogManager.GetCurrentClassLogger();
        static Mutex _mxTrace = new Mutex();
        static StackTrace _st = new StackTrace();

        public static void Trace(LogLevel level, string message)
        {
            // The mutex makes the trace write, the stored message and the NLog call one step, so
            // concurrent callers cannot log one text while another is stored.
            _mxTrace.WaitOne();
            System.Diagnostics.Trace.WriteLine(message);
            _sLastError = message;
            _nLogger.Log(level, _sLastError);
            _mxTrace.ReleaseMutex();
        }

        public static string GetLastError()
        {
            return _sLastError;
        }

        /// <summary>
        /// Exceptions go to NLog only, and the stored last message stays as it was.
        /// </summary>
        public static void Trace(Exception e)
        {
            _nLogger.Error(e);
        }
    }
}
