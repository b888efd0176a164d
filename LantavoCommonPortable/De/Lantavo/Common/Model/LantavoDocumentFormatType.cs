using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The kind of document a scan is written to.
    /// </summary>
    [DataContract]
    public enum LantavoDocumentFormatType
    {
        [EnumMember] None = 0,
        [EnumMember] Tiff,
        [EnumMember] Jpeg,
        [EnumMember] Pdf,
        [EnumMember] Png
    }
}
