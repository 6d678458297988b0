/*
 * Receives log entries from the logger and hands each one to the inherited Filter call.
 */
using System.Windows;
using Microsoft.Lync.Utilities.Logging;

namespace LyncExtension
{
    public class DebugLogListener : LogListener
    {
        public override void Write(LogEntry logEntry)
        {
            this.Filter(logEntry);
        }
    }
}
