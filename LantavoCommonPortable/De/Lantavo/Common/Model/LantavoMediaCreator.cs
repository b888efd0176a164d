using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Who made a medium: the printer driver's own media or media created on the server.
    /// </summary>
    [DataContract]
    public enum LantavoMediaCreator
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Driver,
        [EnumMember] User
    }
}
