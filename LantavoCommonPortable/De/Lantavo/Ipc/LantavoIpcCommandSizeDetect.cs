namespace De.Lantavo.Ipc
{
  using System;
  using System.Runtime.Serialization;
  using De.Lantavo.Common;
  using De.Lantavo.GraphicsEngine;

  /// <summary>
  /// Size and page detection of a file. The worker answers with an incomplete
  /// <see cref="LantavoIpcReplySizeDetect"/>, one <see cref="LantavoIpcReplyPageDetail"/> per page
  /// and a complete <see cref="LantavoIpcReplySizeDetect"/> at the end.
  /// </summary>
  [DataContract]
  public class LantavoIpcCommandSizeDetect : LantavoIpcCommandBase
  {
    [DataMember]
    public string InputFile { get; private set; }

    [DataMember]
    public string OriginalFileName { get; private set; }

    [DataMember]
    public string Password { get; private set; }

    [DataMember]
    public bool Extended { get; private set; }

    [DataMember]
    public bool DetectColor { get; private set; }

    public LantavoIpcCommandSizeDetect(LantavoGffCommandParameterSizeDetect command, Guid info)
      : base(info)
    {
      if (command == null)
      {
        throw new ArgumentNullException(nameof(command));
      }

      InputFile = command.InputFile;
      OriginalFileName = command.OriginalFileName;
      Password = command.Password;
      Extended = command.Extended;
      DetectColor = command.DetectColor;
    }

    public override string ToString()
    {
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", InputFile={0}, Extended={1}, DetectColor={2}", InputFile, Extended, DetectColor);
    }
  }
}
