/*
 * Tells whether a stamp image is unused or used by a system or ordinary preset; Unknown is the
 * zero default.
 */
namespace De.Lantavo.Client.XamlTools
{
    public enum LantavoStampImageUsageState
    {
        Unknown,
        Unused,
        UsedBySystemPreset,
        UsedByPreset
    }
}
