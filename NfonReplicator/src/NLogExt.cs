using NLog;
using NLog.Targets;

/// <summary>
/// Enhanche NLog targets by path/name
/// </summary>
internal static class NLogExt
{
    /// <summary>
    /// Changes the name of the log file at runtime.
    /// </summary>
    /// <param name="sNameTgt">The name of the target file (not case-sensitive).</param>
    /// <param name="sNameNew">The new base name.</param>
    public static void SetLogfileName(string sNameTgt, string sNameNew)
    {
        // Returns without change when no configuration is loaded, no file target has that name, or
        // the target has no file name.
        var fileTarget = LogManager.Configuration?.FindTargetByName<FileTarget>(sNameTgt);
        var sFileName = fileTarget?.FileName.ToString();
        if (!string.IsNullOrEmpty(sFileName))
        {
            // Every occurrence of the target name inside the file name pattern is replaced, not
            // just the base name.
            fileTarget.FileName = sFileName.Replace(sNameTgt, sNameNew);
            // Existing loggers keep the old file name until they are reconfigured.
            LogManager.ReconfigExistingLoggers();
        }
    }
}
