/*
 * Finds an NLog file target by name, replaces that name's text in its file-name layout with a new
 * value and reconfigures loggers; with no configuration, target or file name it does nothing.
 */
using NLog;
using NLog.Targets;
using System;

internal static class NLogExt
{
    public static void SetLogfileName(String sNameTgt, String sNameNew) {
        var fileTarget = LogManager.Configuration?.FindTargetByName<FileTarget>(sNameTgt);
        var sFileName = fileTarget?.FileName.ToString();
        if (!string.IsNullOrEmpty(sFileName)) {
            // For example, logs/${var:SFORCE}.log with the new name app becomes logs/app.log.
            fileTarget.FileName = sFileName.Replace(sNameTgt, sNameNew);
            LogManager.ReconfigExistingLoggers();
        }
    }

}
