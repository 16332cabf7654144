using System;
using System.IO;

namespace SecureClientCore
{
  public static class Utils
  {
    public static readonly string EULA_FILE_NAME = "EULA.txt";

    // A short reason for a failed file operation that the user can act on
    public static string ProcessFileException(Exception e)
    {
      switch (e)
      {
        case UnauthorizedAccessException:
          return "Access denied. Please check that you may use the file or folder.";
        case DirectoryNotFoundException:
          return "The folder was not found. Please check the folder.";
        case IOException:
          return "The file could not be read or written, it may be in use by another program. (" + e.Message + ")";
        default:
          return e.Message;
      }
    }

    // Writes the licence agreement into the given folder, creating the folder when needed
    public static void SaveEULA(string folder)
    {
      try
      {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, EULA_FILE_NAME), Properties.Resources.EULA);
      }
      catch (Exception e)
      {
        Log.WriteError("Failed to save the licence agreement: " + ProcessFileException(e));
      }
    }
  }
}
