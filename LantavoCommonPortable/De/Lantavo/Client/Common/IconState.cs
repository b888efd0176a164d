/*
 * Icon states; Unknown is 0 and so the default.
 */
namespace De.Lantavo.Client.Common
{
    public enum IconState
    {
        Unknown,
        Ready,
        Offline,
        WarmingUp,
        SleepMode
    }
}
