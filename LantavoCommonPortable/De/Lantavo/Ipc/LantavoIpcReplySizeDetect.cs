/*
 * Returns file details from size detection over IPC, with a completeness flag and a log file path.
 * Building a reply also writes an info trace line recording the file, its type and its page count.
 */
namespace De.Lantavo.Ipc
{
  using global::System;
  using global::System.IO;
  using global::System.Runtime.Serialization;
  using Lantavo.Common;
  using Lantavo.Common.Model;

  /// <summary>
  /// Description of LantavoIpcReplySizeDetect.
  /// </summary>
  [DataContract]
  public class LantavoIpcReplySizeDetect : LantavoIpcCommandBase
  {
    #region Properties

    [DataMember]
    public bool Complete { get; private set; }

    [DataMember]
    public LantavoFileDetail FileDetail { get; private set; }

    [DataMember]
    public string LogFile { get; private set; }

    #endregion

    public LantavoIpcReplySizeDetect(LantavoFileDetail fileDetail, bool complete, Guid info, string logFile)
      : base(info)
    {
      // The null check has to run before the trace call below, because that call dereferences
      // fileDetail.
      FileDetail = fileDetail ?? throw new ArgumentNullException(nameof(fileDetail));
      Complete = complete;
      LogFile = logFile;
      // Path.GetFileName trims the directory, so a path ending in folder/a.pdf is logged as a.pdf.
      LantavoTracer.TraceInfo("Size detect: File {0}, Type {1}, {2} pages", Path.GetFileName(fileDetail.OriginalFileName), fileDetail.FileType, fileDetail.TotalNumberOfPages);
    }

    public override string ToString()
    {
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", FileDetail={0}, Complete={1}, LogFile={2}", FileDetail, Complete, LogFile);
    }
  }
}
