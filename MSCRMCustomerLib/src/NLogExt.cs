/*
 * Renames an NLog file target's log path by swapping that target's name inside the path for a new
 * name, then refreshes existing loggers; it does nothing when there is no configuration, no such
 * target or no path.
 */
using NLog;
using NLog.Targets;

internal static class NLogExt
{
    public static void SetLogfileName(string sNameTgt, string sNameNew)
    {
        FileTarget fileTarget = LogManager.Configuration?.FindTargetByName<FileTarget>(sNameTgt);

        string sFileName = fileTarget?.FileName.ToString();
        if (!string.IsNullOrEmpty(sFileName))
        {
            fileTarget.FileName = sFileName.Replace(sNameTgt, sNameNew);

            LogManager.ReconfigExistingLoggers();
        }
    }
} // class
