/*
 * Carries a single graphics data format value over IPC, and ToString adds it to the base trace
 * text.
 */
namespace De.Lantavo.Ipc
{
  using global::System;
  using global::System.Runtime.Serialization;
  using Lantavo.Common;
  using Lantavo.GraphicsEngine;

  /// <summary>
  /// Description of LantavoIpcReplyGraphicsDataInit.
  /// </summary>
  [DataContract]
  public class LantavoIpcReplyGraphicsDataInit : LantavoIpcCommandBase
  {
    #region Properties

    /// <summary>
    /// The value is set only in the constructor within this class. On the receiving side it is
    /// restored by the data contract serializer.
    /// </summary>
    [DataMember]
    public LantavoGraphicsDataFormat DataFormat { get; private set; }

    #endregion

    public LantavoIpcReplyGraphicsDataInit(LantavoGraphicsDataFormat dataFormat, Guid info)
      : base(info)
    {
      DataFormat = dataFormat;
    }

    public override string ToString()
    {
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", DataFormat={0}", DataFormat);
    }
  }
}
