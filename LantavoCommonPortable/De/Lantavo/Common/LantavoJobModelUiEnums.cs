using System.Runtime.Serialization;

namespace De.Lantavo.Common
{
    /// <summary>
    /// How an area is scaled. <see cref="Undefined"/> marks a value that differs across a selection.
    /// </summary>
    [DataContract]
    public enum LantavoScaleBy
    {
        /// <summary>No scaling method chosen.</summary>
        [EnumMember] None = 0,
        /// <summary>Kept at its own size.</summary>
        [EnumMember] SameSize = 1,
        [EnumMember] ByFactor = 2,
        [EnumMember] ByWidth = 3,
        [EnumMember] ByHeight = 4,
        [EnumMember] ByShortEdge = 5,
        [EnumMember] ByLongEdge = 6,
        [EnumMember] ToPage = 7,
        [EnumMember] ToMaximum = 8,
        [EnumMember] Undefined = 9,

        ShortEdge = ByShortEdge, Unknown = None,
        ScaleByFactor = ByFactor, ScaleByWidth = ByWidth, ScaleByHeight = ByHeight, ScaleByShortEdge = ByShortEdge, ScaleByLongEdge = ByLongEdge, ScaleToPage = ToPage, ScaleToMaximum = ToMaximum,
    }
}

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Orientation of a page size. <see cref="Synchronous"/> follows the orientation of the content;
    /// <see cref="Undefined"/> marks a value that differs across a selection.
    /// </summary>
    [DataContract]
    public enum LantavoOrientation
    {
        [EnumMember] None = 0,
        [EnumMember] Portrait = 1,
        [EnumMember] Landscape = 2,
        [EnumMember] Synchronous = 3,
        [EnumMember] Undefined = 4,
    }

    /// <summary>
    /// Where an area is placed: on the printer (anchored on the roll), on a page (anchored on the
    /// page) or by its borders. Callers name the same modes differently; those names are aliases.
    /// </summary>
    [DataContract]
    public enum LantavoPlacementMode
    {
        [EnumMember] None = 0,
        [EnumMember] OnPrinter = 1,
        [EnumMember] OnPage = 2,
        [EnumMember] ByBorder = 3,
        /// <summary>The values differ across a selection.</summary>
        [EnumMember] Undefined = 4,

        Printer = OnPrinter, AnchorToRoll = OnPrinter,
        Page = OnPage, AnchorToPage = OnPage,
        Border = ByBorder,
    }

    /// <summary>The edge a horizontal offset is measured from.</summary>
    [DataContract]
    public enum LantavoHorizontalAlignment
    {
        [EnumMember] Undefined = 0,
        [EnumMember] Left = 1,
        [EnumMember] Right = 2,
    }

    /// <summary>The edge a vertical offset is measured from.</summary>
    [DataContract]
    public enum LantavoVerticalAlignment
    {
        [EnumMember] Undefined = 0,
        [EnumMember] Top = 1,
        [EnumMember] Bottom = 2,
    }

    /// <summary>Where a technical label is printed: outside the image or inside one of its corners.</summary>
    [DataContract]
    public enum LantavoLabelPosition
    {
        [EnumMember] None = 0,
        [EnumMember] TopLeft = 1,
        [EnumMember] TopCenter = 2,
        [EnumMember] TopRight = 3,
        [EnumMember] CenterLeft = 4,
        [EnumMember] CenterRight = 5,
        [EnumMember] BottomLeft = 6,
        [EnumMember] BottomCenter = 7,
        [EnumMember] BottomRight = 8,
        [EnumMember] InsideTopLeft = 9,
        [EnumMember] InsideTopRight = 10,
        [EnumMember] InsideBottomLeft = 11,
        [EnumMember] InsideBottomRight = 12,
    }

    /// <summary>How the editor of a print mode parameter is shown and whether it needs a value.</summary>
    [DataContract]
    public enum LantavoPrintModeEditingLevel
    {
        [EnumMember] NotEditable = 0,
        [EnumMember] Editable = 1,
        [EnumMember] EditableWithAutoValue = 2,
        [EnumMember] VisibleWithAutoValue = 3,
        [EnumMember] VisibleRequiring = 4,
    }

    /// <summary>Where the image of a stamp lies relative to its text.</summary>
    [DataContract]
    public enum LantavoTextImagePlacement
    {
        [EnumMember] ImageLeftText = 0,
        [EnumMember] ImageRightText = 1,
        [EnumMember] ImageTopText = 2,
        [EnumMember] ImageBottomText = 3,
        [EnumMember] ImageInText = 4,
    }

    /// <summary>
    /// How a stamp is merged with the page: <see cref="Alpha"/> covers what lies below (white
    /// background), <see cref="Sum"/> adds the stamp to the page (transparent background).
    /// </summary>
    [DataContract]
    public enum LantavoStampMergingMethod
    {
        [EnumMember] Sum = 0,
        [EnumMember] Alpha = 1,
    }

    /// <summary>How an area is scaled to the maximum printable size.</summary>
    [DataContract]
    public enum LantavoMaximumScaleMode
    {
        [EnumMember] None = 0,
        /// <summary>The longer edge fits the maximum size.</summary>
        [EnumMember] FitLonger = 1,
    }

    /// <summary>Unit of the paper left on a feeder.</summary>
    [DataContract]
    public enum LantavoFeederUnit
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Millimeter = 1,
        [EnumMember] Sheets = 2,
        [EnumMember] Percentage = 3,
    }

    /// <summary>How lines of a vector file are rastered.</summary>
    [DataContract]
    public enum LantavoHpglLineRasterMode
    {
        [EnumMember] BresenhamRound = 0,
    }

    /// <summary>How raster data embedded in a vector file is printed.</summary>
    [DataContract]
    public enum LantavoHpglRtlRasterMode
    {
        [EnumMember] RtlHalftoneRasterPrinting = 0,
    }

    /// <summary>Whether the fills of filled vectors are dithered.</summary>
    [DataContract]
    public enum LantavoHpglFillDitherMode
    {
        [EnumMember] Off = 0,
        [EnumMember] On = 1,
    }

    /// <summary>Minimum feature size of the PostScript interpreter (0 = off, 1..4).</summary>
    [DataContract]
    public enum LantavoPostscriptMinFeatureSize
    {
        [EnumMember] None = 0,
        [EnumMember] Power1 = 1,
        [EnumMember] Power2 = 2,
        [EnumMember] Power3 = 3,
        [EnumMember] Power4 = 4,
    }

    /// <summary>The level of the job tree settings of a selection are propagated to.</summary>
    public enum LantavoSelectionCategory
    {
        Area = 0,
        Panel = 1,
    }
}
