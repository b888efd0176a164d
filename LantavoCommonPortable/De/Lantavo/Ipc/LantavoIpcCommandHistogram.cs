namespace De.Lantavo.Ipc;

using System;
using System.Runtime.Serialization;
using Common;
using Common.Model;
using GraphicsEngine;

/// <summary>
/// Histogram request for a clipped area of one page, carrying the color space the worker should
/// count in and the ICC profiles for the conversion.
/// </summary>
[DataContract]
public class LantavoIpcCommandHistogram : LantavoIpcCommandArea
{
    #region Properties

    [DataMember]
    public LantavoColorManagementColorSpace ColorSpace { get; protected set; }

    [DataMember]
    public LantavoIccContainer IccContainer { get; protected set; }

    #endregion

    /// <summary>
    ///   Create immutable GffCommandHistogram
    /// </summary>
    /// <param name = "fileName">Input file name.</param>
    /// <param name = "fileType">The file type.</param>
    /// <param name = "imageDataFormat">Image data format.</param>
    /// <param name = "pageIndex">Page index.</param>
    /// <param name = "rectangle">Image clipping rectangle.</param>
    /// <param name = "resolution">Input resolution.</param>
    /// <param name = "info">Unique identifier for the current command.</param>
    /// <param name="colorSpace">Color space of histogram.</param>
    /// <param name="iccContainer">ICC container.</param>
    public LantavoIpcCommandHistogram(string fileName, LantavoFileType fileType, LantavoImageDataFormat imageDataFormat, int pageIndex, LantavoMillimeterRectangle rectangle, LantavoResolution resolution, Guid info, LantavoColorManagementColorSpace colorSpace, LantavoIccContainer iccContainer)
        : base(fileName, fileType, imageDataFormat, pageIndex, rectangle, resolution, info)
    {
        // Color space and ICC container are set here because the base constructor only takes the
        // area fields.
        ColorSpace = colorSpace;
        IccContainer = iccContainer;
    }

    /// <summary>
    /// Builds the message from a histogram parameter object; the area fields are copied one by one
    /// because this base constructor only receives the identifier.
    /// </summary>
    public LantavoIpcCommandHistogram(LantavoGffCommandParameterHistogram command, Guid info)
        : base(info)
    {
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        InputFile = command.InputFile;
        FileType = command.FileType;
        PageIndex = command.PageIndex;
        Rectangle = command.Rectangle;
        Resolution = command.Resolution;
        ImageDataFormat = command.ImageDataFormat;
        ColorSpace = command.ColorSpace;
        IccContainer = command.IccContainer;
    }

    /// <summary>
    /// Color space and ICC container are left out of the text.
    /// </summary>
    public override string ToString()
    {
        return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", InputFile={0}, FileType={1}, PageIndex={2}, Rectangle={3}, Resolution={4}, ImageDataFormat={5}", InputFile, FileType, PageIndex, Rectangle, Resolution, ImageDataFormat);
    }
}
