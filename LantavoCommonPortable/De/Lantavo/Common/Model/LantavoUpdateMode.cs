using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How a bidi state container is filled: from the printer (Bidi), by hand (ReadWrite), fixed
    /// (ReadOnly) or while the printer is being set up (Construction).
    /// </summary>
    [DataContract(Namespace = "http://tempuri.org/LantavoXml.xsd")]
    public enum LantavoUpdateMode
    {
        [EnumMember] [XmlEnum] Bidi = 0,
        [EnumMember] [XmlEnum] ReadWrite = 1,
        [EnumMember] [XmlEnum] ReadOnly = 2,
        [EnumMember] [XmlEnum] Construction = 3,
    }
}
