using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Unit system of lengths and areas (accounting, units of the printer counters).
    /// </summary>
    [DataContract]
    public enum LantavoUnitSystem
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Metric = 1,
        [EnumMember] Imperial = 2,
    }
}
