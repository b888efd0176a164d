/*
 * Carries one block of result bytes over IPC with a flag that marks the last block.
 */
namespace De.Lantavo.Ipc
{
  using global::System;
  using global::System.Runtime.Serialization;

  using Lantavo.Common;

  /// <summary>
  /// Sends graphic result data (file, preview) from GraphicsEngine to the user.
  /// </summary>
  [DataContract]
  public class LantavoIpcReplyGraphicsData : LantavoIpcCommandBase
  {
    /// <summary>
    /// The buffer is a private field marked DataMember, so it is serialized with the message.
    /// Callers reach it only through GetData, which returns this same array.
    /// </summary>
    [DataMember]
    private byte[] _data;

    #region Properties

    [DataMember]
    public bool EndOfData { get; private set; }

    #endregion

    public byte[] GetData()
    {
      return _data;
    }

    public LantavoIpcReplyGraphicsData(byte[] data, bool endOfData, Guid info)
      : base(info)
    {
      _data = data;
      EndOfData = endOfData;
    }

    public override string ToString()
    {
      // Only the length is traced, or "<na>" when no buffer was given, so payload bytes never
      // reach the log.
      return base.ToString() + ", Data.Length=" + (_data == null ? "<na>" : _data.Length.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
    }
  }
}
