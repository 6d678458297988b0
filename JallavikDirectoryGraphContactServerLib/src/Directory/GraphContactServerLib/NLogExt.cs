using NLog;
using NLog.Targets;

using System;

namespace Jallavik.Directory.GraphContactServerLib
{
  /// <summary>
  /// This "extension" is required only if the file name of the NLOG log file is not known
  /// at "configuration time".
  /// This depends e.g. on a password being used to connect or other characteristics of the 
  /// connection string, which is only known, when a conbection is opened.
  /// With this function the standard file extension of the log file can be changed or an 
  /// otherwise dynamically changing part of the name of the log file.
  /// </summary>
  /// <param name="sNameTgt">target filename 
  /// (partial or complete)</param>
  /// <param name="sNameNew">source filename
  /// (partial or complete)</param>
  static class NLogExt
  {
    public static void SetLogfileName(string sNameTgt, string sNameNew)
    {
      var fileTarget = LogManager.Configuration?.FindTargetByName<FileTarget>(sNameTgt);
      var sFileName = fileTarget?.FileName.ToString();
      if (!string.IsNullOrEmpty(sFileName))
      {
        fileTarget.FileName = sFileName.Replace(sNameTgt, sNameNew);
        LogManager.ReconfigExistingLoggers();
      }
    }
  }
}
