/*
 * Job change categories and change ranges. LantavoJobChangeCategory is long-based, with one
 * distinct bit per member from bit 0 to bit 60, so categories combine with | and are tested with
 * &. LantavoJobChangeRange is a plain sequential enum.
 */
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    public enum LantavoJobChangeCategory : long
    {
        /// <summary>
        /// Example: Copies | Mirror is 1 | 4 = 5.
        /// </summary>
        Copies = 1 << 0,
        /// <summary>
        /// All is the single bit 2, not the union of the other members.
        /// </summary>
        All = 1 << 1,
        Mirror = 1 << 2,
        Rotation = 1 << 3,
        ColorMode = 1 << 4,
        PrintQualityPreset = 1 << 5,
        ScalingPlacement = 1 << 6,
        Stamp = 1 << 7,
        MediaInfoSubset = 1 << 8,
        MediaInfoSubsets = 1 << 9,
        MediaFeederAndMediaSize = 1 << 10,
        HpglPreset = 1 << 11,
        PsPreset = 1 << 12,
        Folding = 1 << 13,
        IgnoreWastage = 1 << 14,
        IsInkedArea = 1 << 15,
        PrintSetting = 1 << 16,
        SetCount = 1 << 17,
        Paneling = 1 << 18,
        TechnicalLabel = 1 << 19,
        IsActive = 1 << 20,
        IsOversized = 1 << 21,
        UseDefaultMedia = 1 << 22,
        Nesting = 1 << 23,
        /// <summary>
        /// From here the shifts use a long literal. Bit 31 and above need it, because the int 1
        /// &lt;&lt; 31 is int.MinValue and would widen to a long with bits 31 to 63 all set.
        /// </summary>
        ItemsActive = 1L << 24,
        Conversion = 1L << 25,
        PrintParameters = 1L << 26,
        MediaSubset = 1L << 27,
        Finishing = 1L << 28,
        Format = 1L << 29,
        PrintMode = 1L << 30,
        DataModelUpdateForUi = 1L << 31,
        UnitarySizeOptions = 1L << 32,
        RipDataPdf = 1L << 33,
        UpdateJobFull = 1L << 34,
        UnitaryPageValues = 1L << 35,
        UnitaryAreaValues = 1L << 36,
        SetTechnicalLabelPreset = 1L << 37,
        Settings = 1L << 38,
        HpglControl = 1L << 39,
        JobPropertiesChanged = 1L << 40,
        UpdateMediaSize = 1L << 41,
        JobAreaStampId = 1L << 42,
        ParentRelatedValueChange = 1L << 43,
        Layout = 1L << 44,
        Placement = 1L << 45,
        HorizontalOrVerticalModification = 1L << 46,
        MediaSelection = 1L << 47,
        PageOrderAdd = 1L << 48,
        PageOrderRemove = 1L << 49,
        JobPanelAddedDeleted = 1L << 50,
        HorizontalPanelModification = 1L << 51,
        JobPanelModification = 1L << 52,
        Quality = 1L << 53,
        StructChanged = 1L << 54,
        UnitaryCopies = 1L << 55,
        UnitaryActive = 1L << 56,
        UnitaryJobPage = 1L << 57,
        UnitaryOutputRotation = 1L << 58,
        UnitarySizeAndPosition = 1L << 59,
        ConverterFilterChains = 1L << 60

    }

    public enum LantavoJobChangeRange
    {
        /// <summary>
        /// None is 0 and the default; the members count up to Range2 = 7.
        /// </summary>
        None,
        Selected,
        All,
        Any,
        Environment,
        Folders,
        Global,
        Range2
    }
}
