using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    // Members the WPF client (018) reads from the remaining paper of a loaded media.
    public partial class LantavoRemainingPaper
    {
        private double _remainingPaperFraction = -1.0;
        private LantavoFeederUnit _unit;

        /// <summary>The remaining part of the media between 0 and 1; -1 when the printer does not tell it.</summary>
        [DataMember] public double RemainingPaperFraction { get => _remainingPaperFraction; set => Set(ref _remainingPaperFraction, value, nameof(RemainingPaperFraction)); }

        /// <summary>The unit of <see cref="Value"/>.</summary>
        [DataMember] public LantavoFeederUnit Unit { get => _unit; set => Set(ref _unit, value, nameof(Unit)); }
    }
}
