namespace De.Lantavo.Ipc
{
  using System;
  using System.Runtime.Serialization;
  using De.Lantavo.Common;
  using De.Lantavo.Common.Model;

  /// <summary>
  /// Base of the commands that work on a clipped area of one page of an input file.
  /// </summary>
  [DataContract]
  public abstract class LantavoIpcCommandArea : LantavoIpcCommandBase
  {
    [DataMember]
    public string InputFile { get; protected set; }

    [DataMember]
    public LantavoFileType FileType { get; protected set; }

    [DataMember]
    public LantavoImageDataFormat ImageDataFormat { get; protected set; }

    [DataMember]
    public int PageIndex { get; protected set; }

    /// <summary>
    /// Clipping rectangle in millimeters.
    /// </summary>
    [DataMember]
    public LantavoMillimeterRectangle Rectangle { get; protected set; }

    /// <summary>
    /// Resolution the area is read in.
    /// </summary>
    [DataMember]
    public LantavoResolution Resolution { get; protected set; }

    protected LantavoIpcCommandArea(string fileName, LantavoFileType fileType, LantavoImageDataFormat imageDataFormat, int pageIndex, LantavoMillimeterRectangle rectangle, LantavoResolution resolution, Guid info)
      : base(info)
    {
      InputFile = fileName;
      FileType = fileType;
      ImageDataFormat = imageDataFormat;
      PageIndex = pageIndex;
      Rectangle = rectangle;
      Resolution = resolution;
    }

    protected LantavoIpcCommandArea(Guid info)
      : base(info)
    {
    }

    /// <summary>
    /// Copies the area fields of an extended parameter object.
    /// </summary>
    protected LantavoIpcCommandArea(De.Lantavo.GraphicsEngine.LantavoGffCommandParameterExtended command, Guid info)
      : base(info)
    {
      if (command == null)
      {
        throw new ArgumentNullException(nameof(command));
      }

      InputFile = command.InputFile;
      FileType = command.FileType;
      ImageDataFormat = command.ImageDataFormat;
      PageIndex = command.PageIndex;
      Rectangle = command.Rectangle;
      Resolution = command.Resolution;
    }
  }
}
