/*
 * Sends an exception back over IPC as a command reply. A null error is refused, so any reply built
 * by the constructor has an Error for ToString to print.
 */
using System;
using System.Runtime.Serialization;
using De.Lantavo.Common;

namespace De.Lantavo.Ipc
{
  /// <summary>
  /// Description of LantavoIpcReplyError.
  /// </summary>
  [DataContract]
  public class LantavoIpcReplyError : LantavoIpcCommandBase
  {
    #region Properties

    [DataMember]
    public Exception Error { get; private set; }

    #endregion

    public LantavoIpcReplyError(Exception error, Guid info)
    : base(info)
    {
      Error = error ?? throw new ArgumentNullException(nameof(error));
    }

    public override string ToString()
    {
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", Error={0}", Error);
    }
  }
}
