using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Where a placeholder page stands on its way to the real page.
    /// </summary>
    [DataContract]
    public enum LantavoPlaceholderState
    {
        [EnumMember] None = 0,
        /// <summary>Waiting for its file to be added.</summary>
        [EnumMember] Scheduled,
        /// <summary>Its file has been converted, the page is not yet resolved.</summary>
        [EnumMember] Unresolved
    }

    /// <summary>
    /// The outcome reported with a placeholder state.
    /// </summary>
    [DataContract]
    public enum LantavoPlaceholderError
    {
        [EnumMember] None = 0,
        [EnumMember] ConvertSuccess
    }
}
