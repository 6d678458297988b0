/*
 * Sends diagnostics to both the NLog logger and System.Diagnostics.Trace, and keeps one static
 * LastError string that the server hands back to its caller. The two Trace overloads log an
 * exception, set LastError and then rethrow the same exception with its original stack, so they
 * never return normally. Debug and Info only write messages.
 */
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using NLog;

namespace EGooglePeopleReplicator
{
    static class EGooglePeopleLog
    {
        internal static string LastError { get; set; }

        internal static Logger NLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// LastError gets only the first line of the innermost exception's message. For example, a
        /// wrapper whose inner exception says "Access denied\r\nMore text" yields "Access denied".
        /// </summary>
        internal static void Trace(Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(ex.Message);
            System.Diagnostics.Trace.WriteLine(ex.InnerException);
            NLogger.Trace(ex);
            // get inner exception
            Exception inEx = ex;
            while (inEx.InnerException != null)
                inEx = inEx.InnerException;

            // update last errot
            string sTmp = inEx.Message.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None)[0];
            if (sTmp == null) sTmp = "";
            LastError = sTmp;
            ExceptionDispatchInfo.Capture(ex).Throw();
        }

        internal static void Trace(string sMsg, Exception ex)
        {
            // The second argument of Trace.WriteLine is the category, so the exception message is
            // written as the category of sMsg.
            System.Diagnostics.Trace.WriteLine(sMsg, ex.Message);
            NLogger.Trace(ex, sMsg);
            LastError = sMsg + ": " + ex.Message;
            ExceptionDispatchInfo.Capture(ex).Throw();
        }

        internal static void Debug(string format, params object[] args)
        {
            // The same format string goes to NLog and to string.Format, so its placeholders must
            // match args for both sinks.
            NLogger.Debug(format, args);
            System.Diagnostics.Trace.WriteLine(string.Format(format, args));
        }

        internal static void Info(string format, params object[] args)
        {
            NLogger.Info(format, args);
            System.Diagnostics.Trace.WriteLine(string.Format(format, args));
        }
    }
}
