using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Each value is one bit, so categories can be combined in a mask; Nesting is 1 &lt;&lt; 23 =
    /// 8388608.
    /// </summary>
    public enum LantavoJobChangeCategory
    {
        Copies = 1 << 0,
        /// <summary>
        /// All is a single bit of its own, not the union of the other bits.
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
        Nesting = 1 << 23

    }

    /// <summary>
    /// The jobs a change applies to; None leaves all jobs alone.
    /// </summary>
    public enum LantavoJobChangeRange
    {
        None,
        Selected,
        All
    }
}
