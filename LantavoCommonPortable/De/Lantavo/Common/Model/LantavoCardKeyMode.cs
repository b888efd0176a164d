using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How the card reader writes the card keys. The modes are ordered: the read modes come before
    /// <see cref="WriteE2P"/>, the write modes run from <see cref="WriteE2P"/> to
    /// <see cref="WriteDES"/>.
    /// </summary>
    [DataContract]
    public enum LantavoCardKeyMode
    {
        [EnumMember] None = 0,
        [EnumMember] ReadE2P = 1,
        [EnumMember] ReadDES = 2,
        [EnumMember] WriteE2P = 3,
        [EnumMember] WriteDES = 4
    }
}
