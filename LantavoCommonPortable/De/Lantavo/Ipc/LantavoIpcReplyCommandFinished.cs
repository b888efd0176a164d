/*
 * Reports the end of a command over IPC with a success flag and a log file path. The print and
 * histogram finished replies derive from it and pass both values through its constructor, and
 * ToString appends both for tracing.
 */
using System.Runtime.Serialization;
using De.Lantavo.Common;

namespace De.Lantavo.Ipc
{
  /// <summary>
  /// Description of LantavoIpcReplyCommandFinished.
  /// </summary>
  [DataContract]
  public class LantavoIpcReplyCommandFinished : LantavoIpcCommandBase
  {
    #region Properties

    [DataMember]
    public bool Success { get; private set; }

    [DataMember]
    public string LogFile { get; private set; }

    #endregion

    public LantavoIpcReplyCommandFinished(bool success, string logFile, System.Guid info)
    : base(info)
    {
      Success = success;
      LogFile = logFile;
    }

    public override string ToString()
    {
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", Success={0}, LogFile={1}", Success, LogFile);
    }
  }
}
