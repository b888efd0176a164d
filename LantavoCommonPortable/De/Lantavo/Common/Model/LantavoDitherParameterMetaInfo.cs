using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// What all meta information of a print mode parameter shares: how its editor is shown.
    /// The typed meta information (int, float, colour) carries the allowed range.
    /// </summary>
    [DataContract]
    public abstract class LantavoDitherParameterMetaInfo
    {
        [DataMember] public LantavoPrintModeEditingLevel EditorLevel { get; set; }
    }
}
