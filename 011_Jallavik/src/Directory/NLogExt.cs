using NLog;
using NLog.Targets;

using System;

////////////////////////////////////////////////////////////////////////////
/// <summary>
/// NLog static extensions used in GraphContactServer
/// </summary>
/// 

////////////////////////////////////////////////////////////////////////////
/// <summary>
/// NameSpaces
/// </summary>
/// 
namespace Jallavik.Directory
{
  namespace GraphContactServerLib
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
        var list = LogManager.Configuration?.FindTargetByName<FileTarget>(sNameTgt);
        var name = list?.FileName.ToString();
        if (!string.IsNullOrEmpty(name))
        {
          list.FileName = name.Replace(sNameTgt, sNameNew);
          LogManager.ReconfigExistingLoggers();
        }
      }
    }
  }
}
