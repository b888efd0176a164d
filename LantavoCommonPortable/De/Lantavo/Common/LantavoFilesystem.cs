using System;
using System.IO;

namespace De.Lantavo.Common
{
  /// <summary>
  /// Folder helpers on the local file system.
  /// </summary>
  public static class LantavoFilesystem
  {
    /// <summary>
    /// Deletes the folder with all it holds. An error is thrown when throwException is true,
    /// otherwise traced.
    /// </summary>
    public static void CleanupDirectory(string path, bool? throwException)
    {
      try
      {
        if (Directory.Exists(path))
        {
          Directory.Delete(path, true);
        }
      }
      catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
      {
        if (throwException == true)
        {
          throw;
        }
        LantavoTracer.TraceError("Could not delete directory at {0}. Error message: {1}.", path, LantavoNewToolsPortable.MessageAndType(ex));
      }
    }
  }
}
