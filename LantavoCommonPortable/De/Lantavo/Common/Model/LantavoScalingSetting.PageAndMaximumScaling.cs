using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    // Members the WPF client (018) edits in the scaling of a scaling/placement preset (scale to page, scale to maximum).
    public partial class LantavoScalingSetting
    {
        /// <summary>Orientation of the page size scaled to.</summary>
        [DataMember] public LantavoOrientation PageSizeOrientation { get; set; }
        /// <summary>Whether what exceeds the page scaled to is cut off.</summary>
        [DataMember] public bool DoCrop { get; set; }
        /// <summary>Whether the area may be rotated to fit the page scaled to.</summary>
        [DataMember] public bool AllowRotate { get; set; }
        [DataMember] public LantavoMaximumScaleMode MaximumScaleMode { get; set; }
    }
}
