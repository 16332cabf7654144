/*
 * Console logging at three levels: each call writes one line with the local time to the
 * millisecond, the level name in brackets and the message, e.g. the time followed by "[Error]
 * Certificate service request failed: ...".
 */
using System;

namespace SecureClientCore
{
  public enum LogLevel
  {
    Info,
    Warning,
    Error
  }

  // Writes one timestamped line per call to the standard output
  public static class Log
  {
    public static void Write(LogLevel level, string message)
    {
      Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message);
    }

    public static void WriteInfo(string message)
    {
      Write(LogLevel.Info, message);
    }

    public static void WriteWarning(string message)
    {
      Write(LogLevel.Warning, message);
    }

    public static void WriteError(string message)
    {
      Write(LogLevel.Error, message);
    }
  }
}
