namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Whether the imaging driver a scanner definition names is installed on this machine.
    /// </summary>
    public enum LantavoInstalled
    {
        NoDriverFound,
        HasDriver
    }

    /// <summary>
    /// Unit of a printer counter, numbered as the printer reports it (see LantavoOpenApiUnitInfo).
    /// </summary>
    public enum LantavoMeterUnit : long
    {
        Meter = 0,
        Decimeter = 1,
        SquareMeter = 2,
        SquareDecimeter = 3,
        NumberOfSheets = 4,
        Feet = 8,
        SquareFeet = 9
    }

    /// <summary>
    /// Ids of the two accounting tags that carry the job number (project) and the description (department).
    /// </summary>
    public enum LantavoAccountingTagId
    {
        AccountingTagOne = 1,
        AccountingTagTwo = 2
    }

    /// <summary>
    /// The printer margins: Type1 are the margins the printer keeps, Type2 those used when cropping on the printer margins.
    /// </summary>
    public enum LantavoMarginType
    {
        Type1,
        Type2
    }
}

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How a job area is split into panels (the members the client and the print-set building name).
    /// </summary>
    public enum LantavoPanelMode
    {
        None,
        Off,
        Single,
        Exclusive,
        Panel,
        Portrait,
        Nesting,
        TileHorizontal,
        OrizontalPanelWidthAuto,
        RepeatRows,
        RepeatColumns
    }

    /// <summary>
    /// What happens with a print longer than the host printer's maximum image length
    /// (the members the client and the print-object building name).
    /// </summary>
    public enum LantavoMaximumImageLengthBehavior
    {
        Disabled,
        Ignore,
        Continue,
        CutAtLimit,
        Scale,
        SetError,
        PrintError,
        TestFile,
        CancelJob,
        ClipToMaximumLengthWithoutSetDetection,
        ClipToMaximumLengthWithSetDetection
    }
}
