/*
 * Reports progress over IPC as one double. The constructor stores any value without a range check,
 * and ToString adds it to the base trace text.
 */
namespace De.Lantavo.Ipc
{
  using System;
  using System.Runtime.Serialization;
  using De.Lantavo.Common;

  /// <summary>
  /// Description of LantavoIpcReplyProgress.
  /// </summary>
  [DataContract]
  public class LantavoIpcReplyProgress : LantavoIpcCommandBase
  {
    #region Properties

    [DataMember]
    public double Progress { get; private set; }

    #endregion

    public LantavoIpcReplyProgress(double progress, Guid info)
      : base(info)
    {
      Progress = progress;
    }

    public override string ToString()
    {
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", Progress={0}", Progress);
    }
  }
}
