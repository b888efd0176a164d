/*
 * Static helpers extend the .NET libraries for configuration reads, file and directory work,
 * cloning by serialization, console and event-log output, file deletion, unique naming, network
 * lookup and SID parsing. Several helpers feed one another. GetTempFileName builds names under
 * GetTempPath, which reads the TempPath setting through ReadNonEnumValue and caches the result in
 * a static field. ToFile and FromFile share a ".backup" sibling file: one rotates it before each
 * save, the other restores from it. Copy calls SaveCopyAllFiles at each level, and the event-log
 * writers route through the console helpers. Static state is the cached temp path and the two
 * shredding-tool properties that SecureOrNormalDeleteFile reads.
 */
namespace De.Lantavo.Common
{
  // This namespace contains additional extension methods built on .NET class libraries.

  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Configuration;
  using System.Diagnostics;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Net.NetworkInformation;
  using System.Net.Sockets;
  using System.Reflection;
  using System.Runtime.Serialization;
  using System.Security;
  using System.Security.Cryptography;
  using System.Security.Principal;
  using System.ServiceModel;
  using System.Threading;
  using System.Xml;
  using System.Xml.Serialization;

  using De.Lantavo.Common.Model;

  using ComponentModel = System.ComponentModel;
  using Description = System.ComponentModel.DescriptionAttribute;


  public static class LantavoNewTools
  {
    #region From AppSettings

    /// <summary>
    /// Returns the setting converted to TValue with the invariant culture. The traced fallback is
    /// returned when the key is null or absent or the text does not convert. Example: setting
    /// Retries=3 with TValue int gives 3, while Retries=three gives the fallback.
    /// </summary>
    public static TValue ReadNonEnumValue<TValue>(this AppSettingsReader reader, string key, TValue fallback)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      if (reader.TryReadValueFromAppSettings<TValue>(key, out TValue value))
        return value;

      LantavoTracer.TraceInfo(LantavoCommonResource.CannotReadKey, key, fallback);
      return fallback;
    }

    /// <summary>
    /// Reads the setting as text and parses it into TEnum ignoring case, so "warning" matches a
    /// member named Warning. Enum.Parse also accepts numeric text such as "2". Empty text, unknown
    /// names, out-of-range numbers and a TEnum that is not an enum all land in the empty catch
    /// blocks and produce the traced fallback.
    /// </summary>
    public static TEnum ReadEnumValue<TEnum>(this AppSettingsReader reader, string key, TEnum fallback)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      if (reader.TryReadValueFromAppSettings<string>(key, out string value))
      {
        try
        {
          return (TEnum)Enum.Parse(typeof(TEnum), value, true);
        }
        catch (ArgumentNullException)
        {
        }
        catch (ArgumentException)
        {
        }
        catch (OverflowException)
        {
        }
      }

      LantavoTracer.TraceInfo(LantavoCommonResource.CannotReadKey, key, fallback);
      return fallback;
    }

    /// <summary>
    /// Looks the key up in ConfigurationManager.AppSettings; the reader argument serves only as the
    /// extension target. A missing key and any conversion exception both yield false, with value
    /// left at default, so callers cannot tell the two apart. Convert.ChangeType cannot convert a
    /// string to Nullable&lt;T&gt;, so such a TValue falls back on every read.
    /// </summary>
    private static bool TryReadValueFromAppSettings<TValue>(this AppSettingsReader reader, string key, out TValue value)
    {
      var valueType = typeof(TValue);
      value = default;
      if (key == null || valueType == null)
        return false;

      string setting = ConfigurationManager.AppSettings[key];
      if (setting == null)
        return false;

      try
      {
        // The invariant culture fixes the number format, so "1.5" reads as one and a half for
        // double regardless of the machine's regional settings.
        value = (TValue)Convert.ChangeType(setting, valueType, CultureInfo.InvariantCulture);
      }
      catch (Exception)
      {
        return false;
      }

      return true;
    }

    #endregion

    #region System.IO.Directory

    /* *****************************************************************************
     * Directory
     * ***************************************************************************** */

    #region Directory.GetFirstSubdirectory

    /// <summary>Performs a depth-first search for a child directory with the name provided in parameter directoryName.</summary>
    /// <param name="path">searched <see cref="DirectoryInfo"/> represented by the absolute path to the directory to be searched</param>
    /// <param name="directoryName">name of the first <see cref="DirectoryInfo"/> to find</param>
    /// <returns><see cref="String"/> containing the absolute path of the first matching <see cref="DirectoryInfo"/></returns>
    /// <remarks>
    /// user has to take care about (i.e. have rights and access granted):
    /// <list type="bullet">
    /// <item>access to a child <see cref="DirectoryInfo"/> used by other processes</item>
    /// </list>
    /// unhandled exceptions: declared unhandled exceptions by GetDirecories
    /// </remarks>
    public static string GetFirstSubdirectory(this string path, string directoryName)
    {
      // Blank arguments or a missing start directory end the search with null instead of an
      // exception.
      if (!string.IsNullOrWhiteSpace(directoryName) && !string.IsNullOrWhiteSpace(path) && Directory.Exists(path))
      {
#pragma warning disable CA1062 // validated argument
        // The immediate children are checked first by folder name, ignoring case, so a match one
        // level down wins over any deeper one.
        string subdirectoryPath = Directory.GetDirectories(path).Where(x => String.Equals(new DirectoryInfo(x).Name, directoryName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
#pragma warning restore CA1062 // validated argument

        if (string.IsNullOrWhiteSpace(subdirectoryPath))
        {
          // The search descends only when no child matches. It goes child by child in the order
          // GetDirectories returns them, and the first subtree that yields a path stops the loop.
          // Example: searching C:\a for x, where only C:\a\b\x and C:\a\c\x exist, returns
          // C:\a\b\x when b is listed before c.
          foreach (string item in Directory.GetDirectories(path))
          {
            subdirectoryPath = item.GetFirstSubdirectory(directoryName);
            if (!string.IsNullOrWhiteSpace(subdirectoryPath))
            {
              break;
            }
          }
        }

        // Null when no level matched, because FirstOrDefault and every recursive call returned
        // null.
        return subdirectoryPath;
      }

      return null;
    }

    #endregion

    /// <summary>
    /// Returns the files whose extension equals the given one, ignoring case; a blank extension
    /// returns every file. The extension is upper-cased and given a leading dot, so "txt" and
    /// ".txt" both become ".TXT". A null path reaches Directory.EnumerateFiles, which rejects it.
    /// </summary>
    public static IEnumerable<string> EnumerateFiles(this string path, string extension, SearchOption searchOption)
    {
      if (!string.IsNullOrWhiteSpace(extension))
      {
        var extensionUpperInvariant = (extension.StartsWith(".", StringComparison.OrdinalIgnoreCase) ? string.Empty : ".") + extension.ToUpperInvariant();
#pragma warning disable CA1062 // validated argument
        // The search pattern pre-filters, and the Where clause keeps only exact extension matches.
        // This drops names such as a.txtx, which a three-letter pattern can also match on Windows.
        return Directory.EnumerateFiles(path: path, searchPattern: "*" + extensionUpperInvariant, searchOption: searchOption).Where(x => Path.GetExtension(x)?.ToUpperInvariant() == extensionUpperInvariant);
#pragma warning restore CA1062 // validated argument
      }

#pragma warning disable CA1062 // validated argument
      return Directory.EnumerateFiles(path: path, searchPattern: "*", searchOption: searchOption);
#pragma warning restore CA1062 // validated argument
    }

    /// <summary>
    /// Searches only the top directory.
    /// </summary>
    public static IEnumerable<string> EnumerateFiles(this string path, string extension)
    {
      return path.EnumerateFiles(extension, SearchOption.TopDirectoryOnly);
    }

    /// <summary>
    /// Keeps only the file-name part of file and places it under directory. Example: directory
    /// C:\out and file D:\in\report.pdf give C:\out\report.pdf, and a null directory yields just
    /// report.pdf. A file argument that is null or ends with a separator has no name part and
    /// raises ArgumentException.
    /// </summary>
    public static string CombinePathWithFileName(string directory, string file)
    {
      string fileName;

      try
      {
        fileName = Path.GetFileName(file);
      }
      catch (ArgumentException arg)
      {
        // The original exception is kept as the inner exception, and paramName names the argument
        // whose text was rejected.
        throw new ArgumentException(message: LantavoNewToolsPortable.ExceptionFormat("invalid characters in path: {0}", file), paramName: "file", innerException: arg);
      }

      if (string.IsNullOrEmpty(fileName))
      {
        throw new ArgumentException(message: LantavoNewToolsPortable.ExceptionFormat("no file name in path: {0}", file), paramName: "file");
      }

      string combinedPath;

      try
      {
        combinedPath = Path.Combine(directory ?? string.Empty, fileName);
      }
      catch (ArgumentException arg)
      {
        throw new ArgumentException(message: LantavoNewToolsPortable.ExceptionFormat("invalid characters in path: {0}", directory), paramName: "directory", innerException: arg);
      }

      return combinedPath;
    }

    #endregion

    #region Directory.GetTempPath

    /// <summary>
    /// Cached temp directory, which ends with a directory separator once set. Empty means not yet
    /// computed, and only GetTempPath writes it.
    /// </summary>
    private static string _tempPath = string.Empty;

    /// <summary>
    /// Suffix appended to a data file path to name its backup. ToFile and FromFile both use it, so
    /// they agree on where the backup lives.
    /// </summary>
    private static readonly string _backupPathExtension = ".backup";

    /// <summary>
    /// Computes the temp directory on the first call and returns the cached value afterwards, so
    /// later changes to the TempPath setting have no effect in the running process. A relative
    /// setting is replaced by the system temp path. Example: TempPath=D:\Work gives D:\Work\, while
    /// TempPath=work gives the system temp path.
    /// </summary>
    public static string GetTempPath()
    {
      if (string.IsNullOrEmpty(_tempPath))
      {
        _tempPath = new System.Configuration.AppSettingsReader().ReadNonEnumValue("TempPath", Path.GetTempPath());
        if (!Path.IsPathRooted(_tempPath))
        {
          _tempPath = Path.GetTempPath();
        }
        // The trailing separator lets callers append file names directly.
        if (!_tempPath.Any() || _tempPath.Last() != Path.DirectorySeparatorChar)
        {
          _tempPath += Path.DirectorySeparatorChar;
        }
      }

      return _tempPath;
    }

    #endregion

    #region Directory.GetTempFileName(string), GetTempFileName(string, bool), GetTempFileName()

    /// <summary>
    /// Uses extension "tmp" and creates the empty file.
    /// </summary>
    public static string GetTempFileName()
    {
      return GetTempFileName("tmp");
    }

    public static string GetTempFileName(string extension)
    {
      return GetTempFileName(extension, true);
    }

    /// <summary>
    /// Builds random names in GetTempPath with the given extension until one is free. With
    /// createEmptyFile, FileMode.CreateNew tests and reserves the name in one step. The loop then
    /// gives up with IOException on the tenth IOException, and any IOException counts, including
    /// one from a missing temp directory. Without createEmptyFile the name is only checked with
    /// File.Exists, nothing is created, and the loop has no attempt limit.
    /// </summary>
    public static string GetTempFileName(string extension, bool createEmptyFile)
    {
      int startHitCount = 0;
      bool fileNameIsUnique = false;
      string tmpFileName;
      do
      {
        tmpFileName = Path.GetRandomFileName();
        // ChangeExtension replaces the random extension, and a null extension removes it.
        tmpFileName = Path.ChangeExtension(tmpFileName, extension);
        tmpFileName = Path.Combine(GetTempPath(), tmpFileName);

        if (createEmptyFile)
        {
          try
          {
            using (new FileStream(tmpFileName, FileMode.CreateNew))
            {
            }
            fileNameIsUnique = true;
          }
          catch (IOException arg)
          {
            // The counter is incremented before the comparison, so failures one to nine retry with
            // a new name and the tenth throws.
            if ((startHitCount = startHitCount + 1) == 10)
            {
              throw new IOException("No unique temporary file name is available.", arg);
            }
          }
        }
        else
        {
          fileNameIsUnique = !File.Exists(tmpFileName);
        }

      } while (!fileNameIsUnique);

      return tmpFileName;
    }

    #endregion

    /// <summary>Determines if the given folder is hosted on a local, non-removable device.</summary>
    /// <param name="directory"><see cref="DirectoryInfo"/> to check</param>
    /// <returns><see langword="false"/> if the drive type of the given folder is removable like an USB stick, network type
    /// or CD-ROM, or if its root drive is not found; otherwise, <see langword="true"/>.</returns>
    /// <exception cref="ArgumentNullException">directory is null</exception>
    public static bool IsLocal(DirectoryInfo directory)
    {
#pragma warning disable CA1062 // validated argument
      if (directory == null)
        throw new ArgumentNullException("directory");
#pragma warning restore CA1062 // validated argument

      foreach (var allDrive in DriveInfo.GetDrives())
      {
        // Matches the directory's root, such as C:\, against each drive name ignoring case. A UNC
        // root like \\server\share matches no drive, and the method then returns false.
        if (String.Equals(directory.Root.FullName, allDrive.Name, StringComparison.OrdinalIgnoreCase))
        {
          var driveType = allDrive.DriveType;
          bool isTemporary;
          // Only removable, network and CD-ROM drives count as not local. Fixed, RAM, unknown and
          // every other type reach the default branch and count as local.
          switch (driveType)
          {
            case DriveType.Removable:
            case DriveType.Network:
            case DriveType.CDRom:
              {
                isTemporary = true;
                break;
              }
            default:
              {
                isTemporary = false;
                break;
              }
          }
          return !isTemporary;
        }
      }
      return false;
    }

    /// <summary>
    /// Reports the opposite of IsLocal, so a path whose root matches no drive, such as a UNC path,
    /// also counts as removable. The listed exception types are traced and rethrown unchanged; any
    /// other type passes through without a trace.
    /// </summary>
    public static bool IsOnRemovableDevice(string filePath)
    {
      try
      {
        return !IsLocal(new DirectoryInfo(filePath));
      }
      catch (ArgumentNullException ex)
      {
        LantavoTracer.TraceExceptionMessageAndType(ex);
        throw;
      }
      catch (ArgumentException ex)
      {
        LantavoTracer.TraceExceptionMessageAndType(ex);
        throw;
      }
      catch (PathTooLongException ex)
      {
        LantavoTracer.TraceExceptionMessageAndType(ex);
        throw;
      }
      catch (NotSupportedException ex)
      {
        LantavoTracer.TraceExceptionMessageAndType(ex);
        throw;
      }
      catch (SecurityException ex)
      {
        LantavoTracer.TraceExceptionMessageAndType(ex);
        throw;
      }
    }

    #region CloneByNetDataContractSerializer

    /// <summary>Create a deep clone using <see cref="DataContractSerializer"/>.</summary>
    /// <typeparam name="T">the type of the source object</typeparam>
    /// <param name="source">source object</param>
    /// <returns>cloned object</returns>
    public static T CloneByNetDataContractSerializer<T>(T source)
    {
      MemoryStream memoryStream = null;
      try
      {
        var dataContractSerializer = new DataContractSerializer(typeof(T));
        memoryStream = new MemoryStream();
        dataContractSerializer.WriteObject(stream: memoryStream, graph: source);
        // Rewinds the stream so ReadObject starts at the serialized data rather than at its end.
        memoryStream.Seek(offset: 0L, loc: SeekOrigin.Begin);
        return (T)dataContractSerializer.ReadObject(stream: memoryStream);
      }
      catch (Exception ex)
      {
        // Every exception is traced and rethrown, and the finally block closes the stream on both
        // paths.
        LantavoTracer.TraceExceptionMessageAndType(ex);
        throw;
      }
      finally
      {
        memoryStream?.Close();
      }
    }

    #endregion

    #region CloneByBinaryFormatter

    /// <summary>Create a deep clone using <see cref="DataContractSerializer"/> with preserved object references.</summary>
    /// <typeparam name="T">the type of the source object</typeparam>
    /// <param name="source">source object</param>
    /// <returns>cloned object</returns>
    public static T CloneByBinaryFormatter<T>(T source) where T : class
    {
      T result = default(T);
      // A null source returns null without creating a serializer.
      if (source != null)
      {
        // PreserveObjectReferences writes a shared object once and refers to it elsewhere. An
        // object referenced twice therefore stays one instance in the clone, and cyclic graphs can
        // be serialized.
        var serializer = new DataContractSerializer(typeof(T), new DataContractSerializerSettings { PreserveObjectReferences = true });
        using (var memoryStream = new MemoryStream())
        {
          serializer.WriteObject(stream: memoryStream, graph: source);
          memoryStream.Seek(offset: 0L, loc: SeekOrigin.Begin);
          result = (T)serializer.ReadObject(stream: memoryStream);
        }
      }
      return result;
    }

    #endregion

    #region DeepClone

    /// <summary>
    /// Clones without extra known types.
    /// </summary>
    public static T DeepClone<T>(this T source) where T : class
    {
      return source.DeepClone(knownTypes: null);
    }

    /// <summary>Create a deep clone using <see cref="DataContractSerializer"/>.</summary>
    /// <typeparam name="T">the type of the source object</typeparam>
    /// <param name="source">source object</param>
    /// <returns>cloned object</returns>
    /// <exception cref="InvalidOperationException">An error occurred while deserializing the object.</exception>
    public static T DeepClone<T>(this T source, IEnumerable<Type> knownTypes) where T : class
    {
      T result = default;
      if (source != null)
      {
        bool cloned = false;
        int count = 0;
        // The whole serialize-and-read cycle repeats when it throws InvalidOperationException:
        // failures one to nine are traced and retried, and the tenth is traced and rethrown. Other
        // exception types, such as SerializationException, are not caught and end the call on the
        // first attempt.
        do
        {
          count++;
          try
          {
            // A fresh serializer and stream are created on each attempt.
            var serializer = new DataContractSerializer(typeof(T), knownTypes);
            using (var ms = new MemoryStream())
            {
              serializer.WriteObject(stream: ms, graph: source);
              ms.Seek(offset: 0L, loc: SeekOrigin.Begin);
              result = (T)serializer.ReadObject(stream: ms);
              cloned = true;
            }
          }
          catch (InvalidOperationException ex)
          {
            if (count < 10)
            {
              LantavoTracer.TraceError("DeepClone caught exception. HitCount: {0}, Message: {1}.", count, LantavoNewToolsPortable.MessageAndType(ex));
            }
            else
            {
              LantavoTracer.TraceError("DeepClone throws exception. HitCount: {0}, Message: {1}.", count, LantavoNewToolsPortable.MessageAndType(ex));
              throw;
            }
          }
        } while (!cloned);
      }
      return result;
    }

    /// <summary>Create a deep clone using <see cref="System.Xml.Serialization"/>.</summary>
    /// <typeparam name="T">the type of the source object</typeparam>
    /// <param name="source">source object</param>
    /// <returns>cloned object</returns>
    /// <exception cref="InvalidOperationException">An error occurred while deserializing the object.</exception>
    public static T DeepCloneByXml<T>(this T source) where T : class
    {
      T result = default;
      if (source != null)
      {
        bool cloned = false;
        int count = 0;
        // Follows the same scheme as DeepClone, with up to ten attempts on
        // InvalidOperationException. XmlSerializer also throws that type for types it cannot
        // handle, such as types without a public parameterless constructor, so those run through
        // all attempts before failing.
        do
        {
          count++;
          try
          {
            var serializer = new XmlSerializer(typeof(T));
            using (var ms = new MemoryStream())
            {
              serializer.Serialize(stream: ms, o: source);
              ms.Seek(offset: 0L, loc: SeekOrigin.Begin);

              // XmlReader.Read: For efficiency, this method does not perform character checking.
              result = (T)serializer.Deserialize(XmlReader.Create(ms));
              cloned = true;
            }
          }
          catch (InvalidOperationException ex)
          {
            if (count < 10)
            {
              LantavoTracer.TraceError("DeepCloneByXml caught exception. HitCount: {0}, Message: {1}.", count, LantavoNewToolsPortable.MessageAndType(ex));
            }
            else
            {
              LantavoTracer.TraceError("DeepCloneByXml throws exception. HitCount: {0}, Message: {1}.", count, LantavoNewToolsPortable.MessageAndType(ex));
              throw;
            }
          }
        } while (!cloned);
      }
      return result;
    }
    #endregion

    #region file methods
    /// <summary>
    /// True only when the last extension is .ldf in any case. Example: a.LDF is true, a.ldf.bak is
    /// false.
    /// </summary>
    public static bool IsLuraDoc(string fileName)
    {
      return (Path.GetExtension(fileName).ToUpperInvariant()).Equals(".LDF", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Resolves a relative path against CommonApplicationData. The overloads below add, one by one,
    /// a custom root, another special folder and the folder option.
    /// </summary>
    public static string GetRootedPath(string path)
    {
      return LantavoNewTools.GetRootedPath(path, null);
    }

    public static string GetRootedPath(string path, string rootPath)
    {
      return LantavoNewTools.GetRootedPath(path, rootPath, Environment.SpecialFolder.CommonApplicationData);
    }

    public static string GetRootedPath(string path, string rootPath, Environment.SpecialFolder folder)
    {
      return LantavoNewTools.GetRootedPath(path, rootPath, folder, Environment.SpecialFolderOption.DoNotVerify);
    }

    /// <summary>
    /// Null, empty and already rooted paths are returned unchanged. A relative path is combined
    /// with rootPath when rootPath is rooted, otherwise with the special folder; a relative
    /// rootPath is ignored. Example: path cfg\app.xml with rootPath D:\data gives
    /// D:\data\cfg\app.xml, and with rootPath null it lands under the special folder.
    /// </summary>
    public static string GetRootedPath(string path, string rootPath, Environment.SpecialFolder folder, Environment.SpecialFolderOption option)
    {
      if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path))
      {
        return path;
      }

      string absolutePath;
      if (Path.IsPathRooted(rootPath))
      {
        absolutePath = rootPath;
      }
      else
      {
        // DoNotVerify, which the shorter overloads pass, returns the folder path even when the
        // folder does not exist yet.
        absolutePath = Environment.GetFolderPath(folder, option);
      }
      return Path.Combine(absolutePath, path);
    }

    /// <summary>
    /// Loads a DataContract file, falling back to the ".backup" copy that ToFile leaves beside it.
    /// A missing file is first restored from the backup, and fileExists then marks that restore. A
    /// failed load is rethrown only after such a restore. Otherwise the error is swallowed and,
    /// like a load that returns default, leads to copying the backup over the file and loading once
    /// more, with errors now propagating. FileNotFoundException is thrown when no backup can be
    /// restored.
    /// </summary>
    public static T FromFile<T>(string path, params Type[] knownTypes)
    {
      var fileExists = false;
      if (String.IsNullOrEmpty(path))
      {
        throw new ArgumentException("Empty string not valid.", "path");
      }

      if (!File.Exists(path))
      {
        // Marks the restore, so a later load failure is rethrown instead of triggering a second
        // restore from the same backup.
        fileExists = true; // try to load backup...
        if (!RestoreFileWithBackup(path))
        {
          throw new FileNotFoundException(LantavoNewToolsPortable.ExceptionFormat("Fatal exception: File {0} could not be loaded. Please re-configure component.", path));
        }
      }

      T result = default;
      try
      {
        result = LoadFromFile<T, T>(path, knownTypes);
      }
      // ReSharper disable once RedundantCatchClause
      catch (Exception)
      {
        if (fileExists)
        {
          throw;
        }
        // any other error will be handled later...
      }

      // Default covers a file that deserialized to null and a load whose exception was swallowed
      // above. For a value type T it also covers data that reads back as the type's default value.
      if (EqualityComparer<T>.Default.Equals(result, default))
      {
        if (!RestoreFileWithBackup(path))
        {
          // no many options left... so exception was thrown!
          throw new FileNotFoundException(LantavoNewToolsPortable.ExceptionFormat("Fatal exception: File {0} could not be loaded. Please re-configure component.", path));
        }
        result = LoadFromFile<T, T>(path, knownTypes);
      }

      return result;

      // ReSharper disable once InconsistentNaming
      bool RestoreFileWithBackup(string p)
      {
        var restored = false;
        string bakPath = p + _backupPathExtension;
        if (File.Exists(bakPath))
        {
          try
          {
            File.Copy(bakPath, p, true);
          }
          catch (IOException)
          {
            try
            {
              File.Copy(bakPath, p, true);
            }
            // ReSharper disable once RedundantCatchClause
            catch (Exception ex)
            {
              LantavoTracer.TraceWarning("Restoring {0} from backup file didn't work. See exception.", p);
              LantavoTracer.TraceException(ex);
            }
          }
          // ReSharper disable once RedundantCatchClause
          catch (Exception ex)
          {
            LantavoTracer.TraceWarning("Restoring {0} from backup file didn't work. See exception.", p);
            LantavoTracer.TraceException(ex);
          }
          if (!File.Exists(p))
          {
            LantavoTracer.TraceWarning("Couldn't restore {0} with {1}, because file copy was not successful.", p, bakPath);
          }
          else
          {
            LantavoTracer.TraceWarning("Restored {0} with {1}, because the original file was missing or corrupted.", p, bakPath);
            restored = true;
          }
        }
        else
        {
          LantavoTracer.TraceWarning("Can't restored {0} with {1}, because the backup file is missing.", p, bakPath);
        }

        return restored;
      }
    }

    /// <summary>
    /// Deserializes one object of type T1 from the file with the given known types. Serializer
    /// failures are rewrapped as ArgumentException for parameter path, with the cause kept as the
    /// inner exception. Errors from opening the FileStream, such as a missing file, propagate
    /// unchanged.
    /// </summary>
    internal static T1 LoadFromFile<T, T1>(string path, Type[] knownTypes)
    {
      T1 result = default;
      using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
      {
        try
        {
          var serializer = new DataContractSerializer(type: typeof(T1), knownTypes: knownTypes);
          result = (T1)serializer.ReadObject(stream: fs);
        }
        catch (SerializationException ex)
        {
          throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("File not readable ({0}).", path), "path", ex);
        }
        catch (ArgumentNullException ex)
        {
          throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Argument is null ({0}).", path), "path", ex);
        }
        catch (XmlException ex)
        {
          throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("XML-File not readable ({0}).", path), "path", ex);
        }
      }

      return result;
    }

    /// <summary>
    /// Saves data with DataContractSerializer after rotating backups: the old ".backup" file is
    /// deleted, the current file is moved into its place, and the file is then written anew. An
    /// empty path or null data is rejected before any file is touched. FromFile relies on this
    /// rotation, since after a failed write the previous content survives only in the backup.
    /// </summary>
    public static void ToFile<T>(string path, T data, params Type[] knownTypes)
    {
      if (String.IsNullOrEmpty(path))
      {
        throw new ArgumentException("Empty string not valid.", "path");
      }

#pragma warning disable CA1062 // validated argument
      if (data == null)
      {
        throw new ArgumentNullException("data");
      }
#pragma warning restore CA1062 // validated argument

      //Always save a backup file
      string bakPath = path + _backupPathExtension;
      // If the old backup cannot be deleted, doBackup stays false and the current file stays in
      // place, because File.Move onto an existing backup would throw anyway.
      var doBackup = true;
      if (File.Exists(bakPath))
      {
        try
        {
          doBackup = false;
          File.Delete(bakPath); //always make a normal delete for back file
          doBackup = true;
        }
        // ReSharper disable once RedundantCatchClause
        catch (Exception ex)
        {
          LantavoTracer.TraceInfo("Couldn't delete file {0}", bakPath);
          LantavoTracer.TraceException(LantavoTraceLevels.Info, ex);
        }
      }
      // Move errors do not stop the save. A missing source and access and argument errors are
      // ignored. IOException and any other exception get one more immediate Move whose failure is
      // ignored as well. When no move happens, the write below overwrites the current file without
      // a fresh backup.
      if (doBackup && File.Exists(path))
      {
        try
        {
          File.Move(path, bakPath);
          LantavoTracer.TraceInfo("Moved file from {0} to {1}", path, bakPath);
        }
        catch (FileNotFoundException) //if backup file do not exist, do not copy it
        {
        }
        catch (UnauthorizedAccessException) //if backup file not have write permission, do not copy it
        {
        }
        catch (IOException)
        {
          //Make a 2nd try
          try
          {
            File.Move(path, bakPath);
            LantavoTracer.TraceInfo("Moved file from {0} to {1}", path, bakPath);
          }
          catch (Exception)
          {
          }
        }
        catch (ArgumentException)
        {
        }
        catch (Exception)
        {
          //Make a 2nd try
          try
          {
            File.Move(path, bakPath);
            LantavoTracer.TraceInfo("Moved file from {0} to {1}", path, bakPath);
          }
          catch (Exception)
          {
          }
        }
      }

      try
      {
        // FileMode.Create truncates an existing file, which takes effect when the move to the
        // backup did not happen.
        using (var fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
        {
          var serializer = new DataContractSerializer(type: typeof(T), knownTypes: knownTypes);
          serializer.WriteObject(stream: fs, graph: data);
          fs.Seek(offset: 0L, origin: SeekOrigin.Begin);
        }
      }
      catch (Exception ex)
      {
        // Any write failure, including a serializer failure, is wrapped in
        // LantavoSaveFileException. A partly written file may be left behind.
        throw new LantavoSaveFileException(ex);
      }

      //Trace if the saved file cannot be read
      try
      {
        // The file is read back with the same known types. If the read-back fails, this is only traced
        // and the save still counts as done, so callers are never told.
        if (LantavoNewTools.LoadFromFile<T, T>(path, knownTypes) == null)
        {
          LantavoTracer.TraceWarning("Couldn't save file {0}", path);
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }
    #endregion


    #region File extensions
    /// <summary>
    /// Reports the bitness of the running process, not of the operating system: IntPtr.Size is 8
    /// only in a 64-bit process.
    /// </summary>
    public static LantavoPlatform GetPlatform()
    {
      LantavoPlatform platform = IntPtr.Size == 8 ? LantavoPlatform.Platform64Bit : LantavoPlatform.Platform32Bit;
      return platform;
    }

    /// <summary>
    /// Returns the MD5 digest of the file as Base64: 24 characters for the 16-byte hash. The
    /// FileInfo overload checks for null and passes the full name to the path overload.
    /// </summary>
    [Obsolete("CalculateFileChecksumMD5 is deprecated, please use CalculateFileChecksumSHA256.")]
    public static string CalculateFileChecksumMD5(this FileInfo fileInfo)
    {
      if (fileInfo == null)
        throw new ArgumentNullException("fileInfo");
      return LantavoNewTools.CalculateFileChecksumMD5(fileInfo.FullName);
    }

    [Obsolete("CalculateFileChecksumMD5 is deprecated, please use CalculateFileChecksumSHA256.")]
    public static string CalculateFileChecksumMD5(string filePath)
    {
      string result = null;
      try
      {
        using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
          using (var data = MD5.Create())
          {
            result = Convert.ToBase64String(data.ComputeHash(fileStream));
          }
        }
      }
      catch
      {
        throw;
      }

      return result;
    }

    /// <summary>
    /// Returns the SHA-512 digest as Base64: the 64-byte hash gives an 88-character string. A null
    /// FileInfo raises ArgumentNullException before the file is opened.
    /// </summary>
    public static string CalculateFileChecksumSHA512(this FileInfo fileInfo)
    {
      if (fileInfo == null)
        throw new ArgumentNullException("fileInfo");
      return LantavoNewTools.CalculateFileChecksumSHA512(fileInfo.FullName);
    }

    /// <summary>
    /// Opens the file read-only and hashes the whole stream; errors opening or reading the file
    /// propagate to the caller.
    /// </summary>
    public static string CalculateFileChecksumSHA512(string filePath)
    {
      string result = null;
      try
      {

        using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
          using (var data = SHA512.Create())
          {
            result = Convert.ToBase64String(data.ComputeHash(fileStream));
          }
        }
      }
      catch
      {
        throw;
      }

      return result;
    }

    /// <summary>
    /// Picks the hash algorithm at run time. hashProvider must expose a public static method named
    /// Create, which is invoked with no arguments, and its result is used as a HashAlgorithm. When
    /// no such method exists the result is null rather than an exception. The digest is returned as
    /// Base64, and the finally block disposes the algorithm even when hashing throws.
    /// </summary>
    public static string CalculateFileChecksum(string filePath, Type hashProvider)
    {
      if (filePath == null)
        throw new ArgumentNullException("filePath");
      if (hashProvider == null)
        throw new ArgumentNullException("hashProvider");

      string result = null;
      try
      {
        using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
          HashAlgorithm hashAlgorithm = null;
          try
          {
            var createMethod = hashProvider.GetMethod("Create", BindingFlags.Public | BindingFlags.Static);
            if (createMethod != null)
            {
              hashAlgorithm = createMethod.Invoke(null, new object[] { }) as HashAlgorithm;
              result = Convert.ToBase64String(hashAlgorithm.ComputeHash(fileStream));
            }
          }
          finally
          {
            hashAlgorithm?.Dispose();
          }
        }
      }
      catch
      {
        throw;
      }

      return result;
    }

    #endregion

    #region System.IO.DirectoryInfo

    /// <summary>
    /// Sums file lengths in this directory and all its subdirectories by recursion. Example: files
    /// of 100 and 50 bytes plus a subfolder holding one 25-byte file give 175. Enumeration errors,
    /// such as a folder without read access, propagate and abort the whole sum.
    /// </summary>
    public static long GetSize(this DirectoryInfo directoryInfo)
    {
      if (directoryInfo == null)
        throw new ArgumentNullException("directoryInfo");

      long sizeFullFile = 0L;
      foreach (FileInfo fileInfo in directoryInfo.EnumerateFiles())
      {
        sizeFullFile += fileInfo.Length;
      }

      foreach (DirectoryInfo directorySubInfo in directoryInfo.EnumerateDirectories())
      {
        sizeFullFile += LantavoNewTools.GetSize(directorySubInfo);
      }

      return sizeFullFile;
    }

    /// <summary>
    /// Deletes the directory with all its contents, then creates it again through
    /// CheckOrCreateDirectory. throwException controls unrooted paths: null skips the root check,
    /// true throws DirectoryNotFoundException, and false traces a warning, skips the delete and
    /// lets CheckOrCreateDirectory return null. Delete failures are only traced, so old content may
    /// remain.
    /// </summary>
    public static DirectoryInfo CreateOrClearDirectory(string path, bool? throwException)
    {
      if (throwException != null && !Path.IsPathRooted(path))
      {
        string message = LantavoTracer.Format("Directory not rooted: '{0}'", path);
        if (throwException.Value)
        {
          LantavoTracer.TraceError(message);
          throw new DirectoryNotFoundException(LantavoNewToolsPortable.ExceptionFormat("Directory not rooted: '{0}'", path));
        }
        LantavoTracer.TraceWarning(message);
      }
      else
      {
        try
        {
          // Skips the delete when path names the system temp directory. Both sides are compared
          // with trailing separators trimmed and case ignored, so C:\Temp\ and c:\temp count as
          // equal.
          if (!String.Equals(path?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase) && Directory.Exists(path))
          {
            Directory.Delete(path, true);
            LantavoTracer.TraceInfo("Successfully deleted the path {0}.", path);
          }
        }
        catch (ArgumentNullException ex)
        {
          LantavoTracer.TraceError("Could not delete directory at {0}. Error message: {1}.", path, LantavoNewToolsPortable.MessageAndType(ex));
        }
        catch (ArgumentException ex)
        {
          LantavoTracer.TraceError("Could not delete directory at {0}. Error message: {1}.", path, LantavoNewToolsPortable.MessageAndType(ex));
        }
        catch (NotSupportedException ex)
        {
          LantavoTracer.TraceError("Could not delete directory at {0}. Error message: {1}.", path, LantavoNewToolsPortable.MessageAndType(ex));
        }
        catch (PathTooLongException ex)
        {
          LantavoTracer.TraceError("Could not delete directory at {0}. Error message: {1}.", path, LantavoNewToolsPortable.MessageAndType(ex));
        }
        catch (DirectoryNotFoundException ex)
        {
          LantavoTracer.TraceError("Could not delete directory at {0}. Error message: {1}.", path, LantavoNewToolsPortable.MessageAndType(ex));
        }
        catch (UnauthorizedAccessException ex)
        {
          LantavoTracer.TraceError("Could not delete directory at {0}. Error message: {1}.", path, LantavoNewToolsPortable.MessageAndType(ex));
        }
        catch (IOException ex)
        {
          LantavoTracer.TraceError("Could not delete directory at {0}. Error message: {1}.", path, LantavoNewToolsPortable.MessageAndType(ex));
        }
      }
      return CheckOrCreateDirectory(path, throwException);
    }

    public static DirectoryInfo CheckOrCreateDirectory(string path)
    {
      return CheckOrCreateDirectory(path, true);
    }

    /// <summary>
    /// Creates the directory if needed and returns its DirectoryInfo. Directory.CreateDirectory
    /// also succeeds for an existing directory and creates missing parents. The one-argument
    /// overload passes true, so an unrooted path throws there. Creation errors are traced and give
    /// null, so callers must check the result.
    /// </summary>
    public static DirectoryInfo CheckOrCreateDirectory(string path, bool? throwException)
    {
      DirectoryInfo directoryInfo = null;
      if (throwException != null && !Path.IsPathRooted(path))
      {
        string message = LantavoTracer.Format("Directory not rooted: '{0}'", path);
        if (throwException.Value)
        {
          LantavoTracer.TraceError(message);
          throw new DirectoryNotFoundException(LantavoNewToolsPortable.ExceptionFormat("Directory not rooted: '{0}'", path));
        }
        LantavoTracer.TraceWarning(message);
      }
      else
        try
        {
          directoryInfo = Directory.CreateDirectory(path);
          LantavoTracer.TraceInfo("Successfully checked the path {0} for existence.", path);
        }
        catch (ArgumentNullException ex)
        {
          LantavoTracer.TraceError("Could not create directory at {0}. Error message: {1}.", path, LantavoNewToolsPortable.MessageAndType(ex));
        }
        catch (ArgumentException ex)
        {
          LantavoTracer.TraceError("Could not create directory at {0}. Error message: {1}.", path, LantavoNewToolsPortable.MessageAndType(ex));
        }
        catch (NotSupportedException ex)
        {
          LantavoTracer.TraceError("Could not create directory at {0}. Error message: {1}.", path, LantavoNewToolsPortable.MessageAndType(ex));
        }
        catch (PathTooLongException ex)
        {
          LantavoTracer.TraceError("Could not create directory at {0}. Error message: {1}.", path, LantavoNewToolsPortable.MessageAndType(ex));
        }
        catch (DirectoryNotFoundException ex)
        {
          LantavoTracer.TraceError("Could not create directory at {0}. Error message: {1}.", path, LantavoNewToolsPortable.MessageAndType(ex));
        }
        catch (UnauthorizedAccessException ex)
        {
          LantavoTracer.TraceError("Could not create directory at {0}. Error message: {1}.", path, LantavoNewToolsPortable.MessageAndType(ex));
        }
        catch (IOException ex)
        {
          LantavoTracer.TraceError("Could not create directory at {0}. Error message: {1}.", path, LantavoNewToolsPortable.MessageAndType(ex));
        }
      return directoryInfo;
    }

    /// <summary>
    /// Copies the top-level files of directory into targetPath, which must already exist;
    /// subfolders are not visited. With overwriteExistingFiles false, files already present in the
    /// target are skipped without error. Each file gets its own retry budget for IOException: each
    /// failure waits 500 ms, and the eleventh failure is traced and rethrown, so one locked file
    /// can hold the loop for about five seconds. Other exceptions, such as
    /// UnauthorizedAccessException, end the call at once.
    /// </summary>
    public static void SaveCopyAllFiles(this DirectoryInfo directory, string targetPath, bool overwriteExistingFiles)
    {
      if (directory == null)
        throw new ArgumentNullException("directory");

      foreach (FileInfo file in directory.GetFiles())
      {
        var intoStoragePath = Path.Combine(targetPath, file.Name);
        var done = true;
        ushort failureCount = 0;
        do
        {
          try
          {
            if (overwriteExistingFiles || !File.Exists(intoStoragePath))
            {
              file.CopyTo(intoStoragePath, overwriteExistingFiles);
            }
            done = true;
          }
          catch (IOException ex)
          {
            ++failureCount;
            if (failureCount > 10)
            {
              LantavoTracer.TraceException(ex);
              throw;
            }
            Thread.Sleep(millisecondsTimeout: 500);
            done = false;
          }
        } while (!done);
      }
    }

    /// <summary>Recursive copying of directories and subdirectories without change any attributes or times.</summary>
    /// <param name="directory">source directory for copying</param>
    /// <param name="destinationDirectoryPath">destination directory path for copying</param>
    /// <param name="copySubdirectories"> whether to start recursion and copy subdirectories</param>
    /// <param name="overwriteExistingFiles"> whether to overwrite existing files in the destination directory</param>
    /// <exception cref="ArgumentNullException">directory must not be null</exception>
    /// <exception cref="DirectoryNotFoundException">the content of source directory could not be found at it's location</exception>
    /// <exception cref="IOException">path is a file name</exception>
    /// <exception cref="UnauthorizedAccessException">required read/write permission</exception>
    /// <exception cref="ArgumentException">path is a zero-length string, contains only white space, or contains one or more invalid characters</exception>
    /// <exception cref="PathTooLongException">path exceeds the maximum supported path length</exception>
    /// <exception cref="DirectoryNotFoundException">path is invalid, such as referring to an unmapped drive.</exception>
    /// <exception cref="NotSupportedException">path refers to a non-file device, such as "con:", "com1:", "lpt1:"</exception>
    /// <remarks>Directories with destination path e.g. Windows 10 ("%APPDATA%\Roaming\Microsoft\Windows\Recent\AutomaticDestinations")
    /// can't be saved because of inaccessible rights</remarks>
    public static void Copy(this DirectoryInfo directory, string destinationDirectoryPath, bool copySubdirectories, bool overwriteExistingFiles)
    {
      if (directory == null)
        throw new ArgumentNullException("directory");

      if (!directory.Exists)
      {
        throw new DirectoryNotFoundException(
          "Source directory does not exist or could not be found: "
              + directory.FullName);
      }

      // Creating the destination here gives SaveCopyAllFiles the existing folder it expects.
      if (!Directory.Exists(destinationDirectoryPath))
      {
        Directory.CreateDirectory(destinationDirectoryPath);
      }
      SaveCopyAllFiles(directory, destinationDirectoryPath, overwriteExistingFiles);
      if (copySubdirectories)
      {

        // Each subdirectory copy is retried as a whole on IOException, with the same 500 ms wait
        // and the eleven-failure limit. The recursive call already retries its own files, so a
        // file that keeps failing one level down is attempted 11 times in each of up to 11 folder
        // retries. On each retry, files already copied are copied again when overwriting is on and
        // skipped otherwise.
        foreach (var subdir in directory.GetDirectories())
        {
          string temppath = Path.Combine(destinationDirectoryPath, subdir.Name);
          var done = true;
          ushort failureCount = 0;
          do
          {
            try
            {
              subdir.Copy(temppath, copySubdirectories, overwriteExistingFiles);
              done = true;
            }
            catch (IOException ex)
            {
              ++failureCount;
              if (failureCount > 10)
              {
                LantavoTracer.TraceException(ex);
                throw;
              }
              Thread.Sleep(millisecondsTimeout: 500);
              done = false;
            }
          } while (!done);
        }
      }
    }

    #endregion

    #region Collections extensions

    /// <summary>
    /// Replaces the contents: Clear raises one Reset notification, and each Add raises its own Add
    /// notification. Passing the target itself as source leaves it empty, because the source is
    /// enumerated only after Clear.
    /// </summary>
    public static void ClearAndAdd<T>(this ObservableCollection<T> target, IEnumerable<T> source)
    {
      if (target == null)
      {
        throw new ArgumentNullException("target");
      }

      if (source == null)
      {
        throw new ArgumentNullException("source");
      }

      target.Clear();
      foreach (T item in source)
      {
        target.Add(item);
      }
    }

    /// <summary>
    /// Does the same for any ICollection. When the static type is ObservableCollection, the
    /// overload above is chosen instead.
    /// </summary>
    public static void ClearAndAdd<T>(this ICollection<T> target, IEnumerable<T> source)
    {
      if (target == null)
      {
        throw new ArgumentNullException("target");
      }

      if (source == null)
      {
        throw new ArgumentNullException("source");
      }

      target.Clear();
      foreach (T item in source)
      {
        target.Add(item);
      }
    }

    #endregion

    #region System.Console

    /// <summary>Outputs a color text in the console following a format specification, without a trailing line break.</summary>
    public static void ConsoleWrite(ConsoleColor color, string format, params object[] args)
    {
      // Saves the current foreground colour and restores it after writing. The inner call swallows
      // IOException, so that failure does not skip the restore.
      var oldColor = Console.ForegroundColor;
      Console.ForegroundColor = color;
      LantavoNewTools.ConsoleWrite(format, args);
      Console.ForegroundColor = oldColor;
    }

    /// <summary>Outputs a text in the console following a format specification, without a trailing line break.</summary>
    public static void ConsoleWrite(string format, params object[] args)
    {
      try
      {
        // IOException from the console output stream is ignored, so a write that fails for that
        // reason does not reach the caller.
        Console.Write(LantavoNewToolsPortable.InvariantGuardedFormat(format, args));
      }
      catch (IOException)
      {
      }
    }

    /// <summary>Outputs a color text in the console following a format specification, with a trailing line break.</summary>
    public static void ConsoleWriteLine(ConsoleColor color, string format, params object[] args)
    {
      var oldColor = Console.ForegroundColor;
      Console.ForegroundColor = color;
      LantavoNewTools.ConsoleWriteLine(format, args);
      Console.ForegroundColor = oldColor;
    }

    /// <summary>Outputs a text in the console following a format specification, with a trailing line break.</summary>
    public static void ConsoleWriteLine(string format, params object[] args)
    {
      try
      {
        Console.WriteLine(LantavoNewToolsPortable.InvariantGuardedFormat(format, args));
      }
      catch (IOException)
      {
      }
    }

    /// <summary>Outputs a empty text in the console with a trailing line break.</summary>
    public static void ConsoleWriteLine()
    {
      try
      {
        Console.WriteLine();
      }
      catch (IOException)
      {
      }
    }

    /// <summary>
    /// Returns the next character code, or 0 when reading throws IOException. Console.Read itself
    /// yields -1 at end of input, so 0 here means a read error or a NUL character.
    /// </summary>
    public static int ConsoleRead()
    {
      try
      {
        return Console.Read();
      }
      catch (IOException)
      {
      }
      return 0;
    }

    /// <summary>Gets the next line of characters from the standard input stream.</summary>
    /// <returns>the next line of characters from the input stream, or null</returns>
    public static string ConsoleReadLine()
    {
      // Maps the errors ReadLine can throw to null, the same value that signals end of input.
      try
      {
        return Console.ReadLine();
      }
      catch (ArgumentOutOfRangeException)
      {
      }
      catch (OutOfMemoryException)
      {
      }
      catch (IOException)
      {
      }
      return null;
    }

    /// <summary>Reads the next pressed key from the <see cref="Console"/>.</summary>
    /// <returns>returns a <see cref="ConsoleKeyInfo"/> of the <see cref="Console"/></returns>
    public static ConsoleKeyInfo ConsoleReadKey()
    {
      // Unlike the other console readers, this one catches nothing, so the
      // InvalidOperationException that ReadKey throws on redirected input reaches the caller.
      return Console.ReadKey();
    }

    #endregion

    #region System.Diagnostics.EventLog

    /// <summary>
    /// Defaults writeConsole to Environment.UserInteractive: an interactive session writes to the
    /// console, a non-interactive one to the event log.
    /// </summary>
    public static void WriteEntryInfo(string info, EventLog eventLog)
    {
      LantavoNewTools.WriteEntryInfo(info, eventLog, Environment.UserInteractive);
    }

    public static void WriteEntryError(string info, Exception ex, EventLog eventLog)
    {
      LantavoNewTools.WriteEntryError(info, ex, eventLog, Environment.UserInteractive);
    }

    /// <summary>
    /// The console and the event log are alternatives: with writeConsole true nothing goes to the
    /// event log, and a null eventLog skips that target. The tracer receives the message in every
    /// case.
    /// </summary>
    public static void WriteEntryInfo(string info, EventLog eventLog, bool writeConsole)
    {
      if (writeConsole)
      {
        LantavoNewTools.ConsoleWriteLine(info);
      }
      else if (eventLog != null)
      {
        eventLog.WriteEntry(info, EventLogEntryType.Information);
      }

      // save the whole game to tracing system...
      LantavoTracer.TraceInfo(info);
    }

    public static void WriteEntryError(string info, Exception ex, EventLog eventLog, bool writeConsole)
    {
      // A null exception is shown as "<null>". The event log entry gets only info, while the
      // console shows info and the exception text on two red lines.
      string exceptionMessage = (ex != null ? LantavoNewToolsPortable.MessageAndType(ex) : null) ?? "<null>";
      if (writeConsole)
      {
        LantavoNewTools.ConsoleWriteLine(ConsoleColor.Red, "Error: " + info);
        LantavoNewTools.ConsoleWriteLine(ConsoleColor.Red, "       " + exceptionMessage);
      }
      else if (eventLog != null)
      {
        eventLog.WriteEntry(info, EventLogEntryType.Error);
      }

      // save the whole game to tracing system...
      LantavoTracer.TraceException(ex, info);
    }

    #endregion

    #region Service.Wait...

    /// <summary>
    /// Blocks the calling thread while logging progress. A negative waitIndicator sleeps in
    /// one-second steps forever, because the loop flag is never set, so only ending the process
    /// stops it. A positive value counts down one second at a time with one log line per step;
    /// example: 3 logs still 3 of 3, still 2 of 3, still 1 of 3 and returns after about three
    /// seconds. Zero logs only the enter and leave lines.
    /// </summary>
    public static void WaitForSomething(string somethingIndicator, int waitIndicator, EventLog eventLog)
    {
      LantavoNewTools.WriteEntryInfo("Wait for " + somethingIndicator + ": Enter", eventLog);
      if (waitIndicator < 0) //powerful developer :-)
      {
        LantavoNewTools.WriteEntryInfo("Wait " + somethingIndicator + ": infinite", eventLog);
        bool waitingForEver = false;
        while (!waitingForEver) // fine until the tool will be kill or
          //crtl+c or service is stopped...
        {
          System.Threading.Thread.Sleep(1000);
        }
      }
      else if (waitIndicator > 0)
      {
        for (int i = waitIndicator; i > 0; --i)
        {
          LantavoNewTools.WriteEntryInfo(LantavoNewToolsPortable.InvariantFormat("Wait " + somethingIndicator + ": still {0} of {1} sec.", i, waitIndicator), eventLog);
          System.Threading.Thread.Sleep(1000);
        }
      }
      LantavoNewTools.WriteEntryInfo("Wait " + somethingIndicator + ": Leave", eventLog);
    }
    #endregion

    #region Assembly load and directories functions
    /// <summary>
    /// Makes the assembly's folder the process working directory, so relative paths resolve next to
    /// the assembly. The version, file and folder are printed in green first. An empty Location, as
    /// for an assembly loaded from bytes, skips everything. The three caught exception types are
    /// reported through WriteEntryError, and other types propagate.
    /// </summary>
    public static void SetCurrentDirectoryToAssemblyLocation(Assembly assembly, EventLog eventLog)
    {
      if (assembly == null)
        throw new ArgumentNullException("assembly");

      try
      {
        var filepath = assembly.Location;
        if (!String.IsNullOrEmpty(filepath))
        {
          var version = assembly.GetName().Version.ToString();
          var dirStr = Path.GetDirectoryName(filepath);
          var fileStr = Path.GetFileName(filepath);
          LantavoNewTools.ConsoleWriteLine(ConsoleColor.Green, "Ver: " + version);
          LantavoNewTools.ConsoleWriteLine(ConsoleColor.Green, "Exe: " + fileStr);
          LantavoNewTools.ConsoleWriteLine(ConsoleColor.Green, "Dir: " + dirStr);
          if (Directory.Exists(dirStr))
          {
            Environment.CurrentDirectory = dirStr;
            LantavoNewTools.WriteEntryInfo("SetCurrentDirectoryToAssemblyLocation: set", eventLog);
          }
        }
      }
      catch (NotSupportedException nsEx)
      {
        LantavoNewTools.WriteEntryError("SetCurrentDirectoryToAssemblyLocation: NOT set", nsEx, eventLog);
      }
      catch (ArgumentException argEx)
      {
        LantavoNewTools.WriteEntryError("SetCurrentDirectoryToAssemblyLocation: NOT set", argEx, eventLog);
      }
      catch (PathTooLongException tlEx)
      {
        LantavoNewTools.WriteEntryError("SetCurrentDirectoryToAssemblyLocation: NOT set", tlEx, eventLog);
      }
    }
    #endregion

    /// <summary>Path to third secure shredding engine</summary>
    public static string SecureFileShreddingTool { get; set; }

    /// <summary>Parameters for third secure shredding engine. If parameter file path contains  a space  path should be leaded with "-character. Default value "{0}".</summary>
    public static string SecureFileShreddingToolArguments { get; set; } = "{0}";

    /// <summary>
    /// Turns the path into a FileInfo and delegates. A path string the constructor rejects surfaces
    /// as LantavoOperationFailedException wrapping the constructor's exception.
    /// </summary>
    public static void SecureOrNormalDeleteFile(this string filePath, bool useSecureFileShredding)
    {
      FileInfo fileInfo;
      try
      {
        fileInfo = new FileInfo(filePath);
      }
      catch (Exception ex)
      {
        throw new LantavoOperationFailedException(ex);
      }

      SecureOrNormalDeleteFile(fileInfo, useSecureFileShredding);
    }

    /// <summary>
    /// Deletes the file in one of three ways: plainly; by PseudoSecureDeleteFile when no external
    /// tool is configured; or by running SecureFileShreddingTool and then overwriting the file
    /// itself if it still exists after the tool exits. Attributes are reset to Normal first so a
    /// read-only file can be opened for writing and deleted. For a missing file this step already
    /// throws, and the exception is wrapped.
    /// </summary>
    public static void SecureOrNormalDeleteFile(FileInfo fileInfo, bool useSecureFileShredding)
    {
      // A null FileInfo is a silent no-op. The string overload instead wraps a bad path in
      // LantavoOperationFailedException.
      if (fileInfo == null)
        return;

      try
      {
        fileInfo.Attributes = FileAttributes.Normal;

        if (!useSecureFileShredding)
        {
          fileInfo.Delete();
        }
        else if (String.IsNullOrEmpty(SecureFileShreddingTool))
        {
          PseudoSecureDeleteFile(fileInfo);
        }
        else //SecureFileShreddingTool exists
        {
          //use third party secure shredding engine...
          string commandLineArguments = (fileInfo.FullName.Contains(" ")
                ? String.Format(CultureInfo.InvariantCulture, SecureFileShreddingToolArguments, "\"" + fileInfo.FullName + "\"")
                : String.Format(CultureInfo.InvariantCulture, SecureFileShreddingToolArguments, fileInfo.FullName));
          // The path is quoted only when it contains a space, then inserted at {0} of
          // SecureFileShreddingToolArguments. Example: arguments -p 3 {0} and C:\my file.txt give
          // -p 3 "C:\my file.txt". WaitForExit has no timeout, so a tool that does not exit blocks
          // the caller.
          using (var process = Process.Start(new ProcessStartInfo(SecureFileShreddingTool, commandLineArguments) { UseShellExecute = false }))
          {
            process.WaitForExit();
          }

          //if third party secure shredding engine fails use first algorithm...
          fileInfo.Refresh();
          // FileInfo caches Exists, so the Refresh above is needed; without it the check would
          // report the state from before the tool ran.
          if (fileInfo.Exists)
          {
            PseudoSecureDeleteFile(fileInfo);
          }
        }
      }
      catch (Exception ex)
      {
        // Every failure, including a failed start of the external tool, reaches the caller as
        // LantavoOperationFailedException.
        throw new LantavoOperationFailedException(ex);
      }
    }

    /// <summary>
    /// Overwrites the file in place three times, with zero bytes, with 255 bytes and with the bit
    /// pattern 01000010, flushing after each pass. It then truncates the file to zero length, sets
    /// all three timestamps to one fixed far-future value and deletes it. Writes go in whole
    /// 512-byte blocks while the position is below the length. Example: a 1000-byte file is written
    /// at offsets 0 and 512, reaching 1024 bytes, and each later pass writes those two blocks
    /// again. An empty file gets no writes.
    /// </summary>
    private static void PseudoSecureDeleteFile(FileInfo fileInfo)
    {
      var buffer0Data = Enumerable.Repeat<byte>(0, 512).ToArray();
      var buffer1Data = Enumerable.Repeat<byte>(255, 512).ToArray();
      var buffer2Data = Enumerable.Repeat<byte>(Convert.ToByte("01000010", 2), 512).ToArray(); // 01000010 for double complement 

      using (var fileStream = fileInfo.Open(mode: FileMode.Open, access: FileAccess.ReadWrite))
      {
        while (fileStream.Position < fileStream.Length)
        {
          fileStream.Write(buffer: buffer0Data, offset: 0, count: buffer0Data.Length);
        }
        fileStream.Flush();

        fileStream.Position = 0L;
        while (fileStream.Position < fileStream.Length)
        {
          fileStream.Write(buffer: buffer1Data, offset: 0, count: buffer1Data.Length);
        }
        fileStream.Flush();

        fileStream.Position = 0L;
        while (fileStream.Position < fileStream.Length)
        {
          fileStream.Write(buffer: buffer2Data, offset: 0, count: buffer2Data.Length);
        }
        fileStream.Flush();

        // Cut all mbytes afterwards...
        fileStream.SetLength(0L);
      }

      var someFar = new DateTime(year: 2037, month: 1, day: 1, hour: 0, minute: 0, second: 0);
      fileInfo.CreationTime = someFar;
      fileInfo.LastAccessTime = someFar;
      fileInfo.LastWriteTime = someFar;
      fileInfo.Delete();
    }

    /// <summary>
    /// Moves originalFileName into directoryPath under a sanitized form of the requested name.
    /// Whenever File.Move throws IOException, for example because the target exists, the next
    /// attempt adds _1, _2 and so on before the extension. maxCount 0 means no attempt limit;
    /// otherwise at most maxCount attempts are made. The new full path is returned, or
    /// originalFileName when a name is blank or every attempt failed.
    /// </summary>
    public static string UniqueFileMove(string directoryPath, string originalFileName, string requestedFileNameWithExtension, string fileExtension, int maxCount, bool includeRequestedFileExtension, bool fileExtensionIsOptional)
    {
      string unqiueFileName;
      string movedFileName = LantavoNewToolsPortable.GetValidFileName(requestedFileNameWithExtension, '_');

      if (!String.IsNullOrWhiteSpace(originalFileName) && !String.IsNullOrWhiteSpace(movedFileName))
      {
        int startCount = 0;
        bool fileNameIsUnique = false;
        string append = String.Empty;
        var movedFileNameWithoutExtension = Path.GetFileNameWithoutExtension(movedFileName);
        var movedFileNameWithExtension = includeRequestedFileExtension ? Path.GetExtension(movedFileName) : String.Empty;

        // The extension appended at the end: none when fileExtension is blank, or when it is
        // optional and the requested name's own extension is kept. Otherwise it is fileExtension,
        // with a leading dot added if missing. Example: requested report.pdf with fileExtension
        // pdf gives report.pdf when the own extension is kept and pdf is optional, report.pdf.pdf
        // when it is kept but pdf is not optional, and report.pdf when the own extension is
        // dropped.
        string extension;
        if (!String.IsNullOrWhiteSpace(fileExtension))
        {
          if (fileExtensionIsOptional && !String.IsNullOrWhiteSpace(movedFileNameWithExtension))
          {
            extension = String.Empty;
          }
          else
          {
            extension = fileExtension.First() == '.' ? fileExtension : "." + fileExtension;
          }
        }
        else
        {
          extension = String.Empty;
        }

        // Example: maxCount 3 tries report.pdf, report_1.pdf and report_2.pdf, then gives up and
        // returns the original path.
        do
        {
          if (startCount > 0)
          {
            append = "_" + startCount.ToString(provider: CultureInfo.InvariantCulture);
          }

          // The suffix goes between the base name and the kept extension, while the chosen
          // extension is appended after Path.Combine.
          unqiueFileName = Path.Combine(path1: directoryPath, path2: (movedFileNameWithoutExtension + append + movedFileNameWithExtension)) + extension;

          try
          {
            File.Move(sourceFileName: originalFileName, destFileName: unqiueFileName);
            fileNameIsUnique = true;
          }
          catch (IOException)
          {
            startCount++;
          }
        } while (!fileNameIsUnique && (maxCount == 0 || startCount < maxCount));

        if (!fileNameIsUnique)
        {
          unqiueFileName = originalFileName;
        }
      }
      else
      {
        unqiueFileName = originalFileName;
      }

      return unqiueFileName;
    }

    /// <summary>
    /// Finds a free name without creating any file. The requested name's own extension is replaced
    /// by fileExtension, joined with a dot that is always inserted, so pass the extension without
    /// its dot: txt gives name.txt. Each name that exists moves on to the suffix _1, _2 and so on,
    /// and a maxCount of zero or less means unlimited. Returns null for a blank name or when every
    /// allowed name exists. Another process can still take the name before the caller uses it.
    /// </summary>
    public static string UniqueFileName(string directoryPath, string requestedFileName, string fileExtension, int maxCount)
    {
      string unqiueFileName = null;

      if (!String.IsNullOrWhiteSpace(requestedFileName))
      {
        int startCount = 0;
        bool fileNameIsUnique = false;
        string append = String.Empty;

        do
        {
          if (startCount > 0)
          {
            append = "_" + startCount.ToString(provider: CultureInfo.InvariantCulture);
          }

          unqiueFileName = Path.Combine(directoryPath,
            Path.GetFileNameWithoutExtension(requestedFileName)
            + append + "." + fileExtension);

          if (File.Exists(unqiueFileName))
          {
            startCount++;
          }
          else
          {
            fileNameIsUnique = true;
          }
        } while (!fileNameIsUnique && (maxCount <= 0 || startCount < maxCount));

        if (!fileNameIsUnique)
        {
          unqiueFileName = null;
        }
      }

      return unqiueFileName;
    }


    /// <summary>
    /// Returns the first IPv4 address on the first up interface of the given type, scanning
    /// interfaces and their unicast addresses in system order; IPv6 addresses are skipped.
    /// IPAddress.None comes back when nothing matches, so callers compare against it rather than
    /// against null.
    /// </summary>
    public static IPAddress GetFirstLocalIPv4(NetworkInterfaceType networkInterfaceType)
    {
      var localIp = IPAddress.None;

      foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
      {
        if (networkInterface.NetworkInterfaceType == networkInterfaceType
            && networkInterface.OperationalStatus == OperationalStatus.Up)
        {
          var ipProperties = networkInterface.GetIPProperties();
          foreach (UnicastIPAddressInformation unicastIPAddressInformation in ipProperties.UnicastAddresses)
          {
            if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
            {
              localIp = unicastIPAddressInformation.Address;
            }
            if (localIp != IPAddress.None) break;
          }
        }
        if (localIp != IPAddress.None) break;
      }

      return localIp;
    }

    /// <summary>
    /// Switches Available from false to true when currentVersion is at least MinimalVersion under
    /// System.Version ordering, and never the other way. Example: current 2.5 against minimal 2.4.1
    /// compares minor 5 with 4 and makes the item available. An available item, blank versions or
    /// unparsable text leave it unchanged, and parse errors are only traced.
    /// </summary>
    public static void UpdateAvailableProperty(LantavoAvailableProperty item, string currentVersion)
    {
      if (item != null && !item.Available && !string.IsNullOrWhiteSpace(item.MinimalVersion) && !string.IsNullOrWhiteSpace(currentVersion))
      {
        try
        {
          var versionOfLantavo = new Version(currentVersion);
          var versionOfArea = new Version(item.MinimalVersion);
          item.Available = (versionOfLantavo >= versionOfArea);
        }
        catch (ArgumentOutOfRangeException ex)
        {
          LantavoTracer.TraceException(ex);
        }
        catch (ArgumentException ex)
        {
          LantavoTracer.TraceException(ex);
        }
        catch (FormatException ex)
        {
          LantavoTracer.TraceException(ex);
        }
        catch (OverflowException ex)
        {
          LantavoTracer.TraceException(ex);
        }
      }
    }

    /// <summary>
    /// True for null, for empty, or when any whitespace character appears anywhere. Example: "a b"
    /// and "   " are true, "ab" is false.
    /// </summary>
    public static bool IsNullOrEmptyOrContainsWhiteSpace(string value)
    {
      return (string.IsNullOrEmpty(value) || value.Any(char.IsWhiteSpace));
    }

    /// <summary>
    /// Reads both files fully into memory and compares them byte by byte, so files of different
    /// length are unequal and memory use equals both file sizes. Null names throw
    /// ArgumentNullException, blank names ArgumentException, and read errors propagate.
    /// </summary>
    public static bool CompareFiles(string fileOneFileName, string fileTwoFileName)
    {
#pragma warning disable CA1062 // declared ArgumentNullException
      if (fileOneFileName == null)
        throw new ArgumentNullException(nameof(fileOneFileName));
#pragma warning restore CA1062 // declared ArgumentNullException

#pragma warning disable CA1062 // declared ArgumentException
      if (string.IsNullOrWhiteSpace(fileOneFileName))
        throw new ArgumentException("Filename is invalid.", nameof(fileOneFileName));
#pragma warning restore CA1062 // declared ArgumentException

#pragma warning disable CA1062 // declared ArgumentNullException
      if (fileTwoFileName == null)
        throw new ArgumentNullException(nameof(fileTwoFileName));
#pragma warning restore CA1062 // declared ArgumentNullException

#pragma warning disable CA1062 // declared ArgumentException
      if (string.IsNullOrWhiteSpace(fileTwoFileName))
        throw new ArgumentException("Filename is invalid.", nameof(fileTwoFileName));
#pragma warning restore CA1062 // declared ArgumentException

      byte[] file1Bytes = File.ReadAllBytes(fileOneFileName);
      byte[] file2Bytes = File.ReadAllBytes(fileTwoFileName);

      return file1Bytes.SequenceEqual(file2Bytes);
    }

    /// <summary>
    /// Fits a Comparison delegate for sorting: nulls sort first, then shorter full paths before
    /// longer ones, and equal lengths by ordinal comparison ignoring case. Example: C:\b comes
    /// before C:\aa because it is shorter, even though a sorts before b.
    /// </summary>
    public static int CompareFileInfoByFullName(FileSystemInfo fileSystemInfo1, FileSystemInfo fileSystemInfo2)
    {
      if (fileSystemInfo1 == null)
      {
        if (fileSystemInfo2 == null)
        {
          return 0;
        }

        return -1;
      }
      if (fileSystemInfo2 == null)
      {
        return 1;
      }

      var path1 = fileSystemInfo1.FullName;
      var path2 = fileSystemInfo2.FullName;
      var lengthComparison = path1.Length.CompareTo(path2.Length);
      if (lengthComparison != 0)
      {
        return lengthComparison;
      }

      return string.Compare(path1, path2, StringComparison.OrdinalIgnoreCase);
    }

    #region SID

    /// <summary>
    /// Returns the part of the SID after the account domain SID and its following dash. Example:
    /// SID S-1-5-21-10-20-30-1001 with domain S-1-5-21-10-20-30 gives 1001. A SID outside an
    /// account domain has a null AccountDomainSid and is rejected with ArgumentException. Text that
    /// does not parse is traced and yields 0.
    /// </summary>
    public static int GetRelativeIdFromSid(SecurityIdentifier sid)
    {
      if (sid == null)
        throw new ArgumentNullException(nameof(sid));
      if (sid.Value == null)
        throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("{0} is null", nameof(sid.Value)), nameof(sid));
      if (sid.AccountDomainSid == null)
        throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("{0} is null", nameof(sid.AccountDomainSid)), nameof(sid));
      if (sid.AccountDomainSid.Value == null)
        throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("{0} of {1} is null", nameof(sid.Value), nameof(sid.AccountDomainSid)), nameof(sid));

      var relativeId = 0;
      try
      {
        // The second Substring drops the separating dash. A SID equal to its domain leaves nothing
        // to drop, and the resulting ArgumentOutOfRangeException is caught below.
        relativeId = int.Parse(sid.Value.Substring(sid.AccountDomainSid.Value.Length).Substring(1), CultureInfo.InvariantCulture);
      }
      catch (ArgumentOutOfRangeException ex)
      {
        LantavoTracer.TraceException(ex);
      }
      catch (ArgumentNullException ex)
      {
        LantavoTracer.TraceException(ex);
      }
      catch (FormatException ex)
      {
        LantavoTracer.TraceException(ex);
      }
      catch (OverflowException ex)
      {
        LantavoTracer.TraceException(ex);
      }

      return relativeId;
    }

    /// <summary>
    /// Parses the relative ID only when the SID's domain equals baseSid exactly, including case. A
    /// mismatch is traced and returns 0, so 0 can mean a mismatch or a parse failure. A null
    /// baseSid skips the check and traces the mapping.
    /// </summary>
    public static int GetRelativeIdFromSid(SecurityIdentifier sid, string baseSid)
    {
      if (sid == null)
        throw new ArgumentNullException(nameof(sid));
      if (sid.Value == null)
        throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("{0} is null", nameof(sid.Value)), nameof(sid));
      if (sid.AccountDomainSid == null)
        throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("{0} is null", nameof(sid.AccountDomainSid)), nameof(sid));
      if (sid.AccountDomainSid.Value == null)
        throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("{0} of {1} is null", nameof(sid.Value), nameof(sid.AccountDomainSid)), nameof(sid));

      var relativeId = 0;
      if (baseSid != null)
      {
        // faster, but makes no sense...
        if (string.Equals(sid.AccountDomainSid.Value, baseSid, StringComparison.Ordinal))
        {
          relativeId = LantavoNewTools.GetRelativeIdFromSid(sid);
        }
        else
        {
          LantavoTracer.TraceWarning("Mismatch in AccountDomainSid: AccountDomainSid={0}<>BaseSid='{1}'", sid.AccountDomainSid, baseSid);
        }
      }
      else
      {
        relativeId = LantavoNewTools.GetRelativeIdFromSid(sid);
        LantavoTracer.TraceInfo("{0} mapped to {1}", sid.AccountDomainSid, relativeId);
      }

      return relativeId;
    }
    #endregion
  }
}
