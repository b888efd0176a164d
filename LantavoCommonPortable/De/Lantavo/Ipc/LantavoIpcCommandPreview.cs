namespace De.Lantavo.Ipc
{
  using System;
  using System.Runtime.Serialization;
  using De.Lantavo.Common;
  using De.Lantavo.GraphicsEngine;

  /// <summary>
  /// Preview request: the worker renders the area into a bitmap of PreviewWidth x PreviewHeight
  /// written to OutputFile and, for a GraphicsDataWidth greater than 0, sends the image lines as
  /// graphics data.
  /// </summary>
  [DataContract]
  public class LantavoIpcCommandPreview : LantavoIpcCommandArea
  {
    [DataMember]
    public long PreviewWidth { get; private set; }

    [DataMember]
    public long PreviewHeight { get; private set; }

    [DataMember]
    public string OutputFile { get; private set; }

    [DataMember]
    public uint GraphicsDataWidth { get; private set; }

    public LantavoIpcCommandPreview(LantavoGffCommandParameterPreview command, Guid info)
      : base(command, info)
    {
      PreviewWidth = command.PreviewWidth;
      PreviewHeight = command.PreviewHeight;
      OutputFile = command.OutputFile;
      GraphicsDataWidth = command.GraphicsDataWidth;
    }

    public override string ToString()
    {
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", InputFile={0}, PageIndex={1}, Size={2}x{3}, OutputFile={4}", InputFile, PageIndex, PreviewWidth, PreviewHeight, OutputFile);
    }
  }
}
