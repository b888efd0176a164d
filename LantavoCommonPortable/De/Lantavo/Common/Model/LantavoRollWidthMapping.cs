/*
 * Holds the settings chosen for one roll width: the media size id, folding program number,
 * alignment, fallback rotations, legend corner, and the edge, snap and delay lengths. Every
 * property writes through Set, which stores a value and raises PropertyChanged only when it
 * differs. The copy constructor and IsEqualContent give a field-by-field copy and comparison, so
 * an edited copy can be checked against the instance it was made from.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>A folding program chosen for a roll width, with how the output is laid out for it.</summary>
    [DataContract]
    public class LantavoRollWidthMapping
    {
        private double _rollWidth;
        /// <summary>
        /// Starts at -1 instead of 0. A mapping whose media size id was never set keeps -1, and
        /// copies and comparisons carry it like any other value.
        /// </summary>
        private int _mediaSizeId = -1;
        private int _foldingProgramNumber;
        private LantavoAnchorRoll _alignment;
        private double _delayForNextPage;
        /// <summary>
        /// Both fallback rotations are set explicitly to NoRotation, so a new mapping carries
        /// NoRotation until a caller sets another rotation.
        /// </summary>
        private LantavoRotation _fallbackRotationLandscape = LantavoRotation.NoRotation;
        private LantavoRotation _fallbackRotationPortrait = LantavoRotation.NoRotation;
        private LantavoCorner _legendLocation;
        private double _longEdgeRange;
        private double _shortEdgeRange;
        private double _snapToLength;

        public LantavoRollWidthMapping() { }

        /// <summary>
        /// Copies the fields directly instead of going through the setters, so building the copy
        /// raises no PropertyChanged. The source must not be null, because its fields are read
        /// without a check.
        /// </summary>
        public LantavoRollWidthMapping(LantavoRollWidthMapping source)
        {
            _rollWidth = source._rollWidth;
            _mediaSizeId = source._mediaSizeId;
            _foldingProgramNumber = source._foldingProgramNumber;
            _alignment = source._alignment;
            _delayForNextPage = source._delayForNextPage;
            _fallbackRotationLandscape = source._fallbackRotationLandscape;
            _fallbackRotationPortrait = source._fallbackRotationPortrait;
            _legendLocation = source._legendLocation;
            _longEdgeRange = source._longEdgeRange;
            _shortEdgeRange = source._shortEdgeRange;
            _snapToLength = source._snapToLength;
        }

        /// <summary>
        /// No range check is made here or in the other setters, so a zero or negative width or
        /// length is stored as given.
        /// </summary>
        [DataMember] public double RollWidth { get => _rollWidth; set => Set(ref _rollWidth, value, nameof(RollWidth)); }
        [DataMember] public int MediaSizeId { get => _mediaSizeId; set => Set(ref _mediaSizeId, value, nameof(MediaSizeId)); }
        [DataMember] public int FoldingProgramNumber { get => _foldingProgramNumber; set => Set(ref _foldingProgramNumber, value, nameof(FoldingProgramNumber)); }
        [DataMember] public LantavoAnchorRoll Alignment { get => _alignment; set => Set(ref _alignment, value, nameof(Alignment)); }
        [DataMember] public double DelayForNextPage { get => _delayForNextPage; set => Set(ref _delayForNextPage, value, nameof(DelayForNextPage)); }
        [DataMember] public LantavoRotation FallbackRotationLandscape { get => _fallbackRotationLandscape; set => Set(ref _fallbackRotationLandscape, value, nameof(FallbackRotationLandscape)); }
        [DataMember] public LantavoRotation FallbackRotationPortrait { get => _fallbackRotationPortrait; set => Set(ref _fallbackRotationPortrait, value, nameof(FallbackRotationPortrait)); }
        [DataMember] public LantavoCorner LegendLocation { get => _legendLocation; set => Set(ref _legendLocation, value, nameof(LegendLocation)); }
        [DataMember] public double LongEdgeRange { get => _longEdgeRange; set => Set(ref _longEdgeRange, value, nameof(LongEdgeRange)); }
        [DataMember] public double ShortEdgeRange { get => _shortEdgeRange; set => Set(ref _shortEdgeRange, value, nameof(ShortEdgeRange)); }
        [DataMember] public double SnapToLength { get => _snapToLength; set => Set(ref _snapToLength, value, nameof(SnapToLength)); }

        /// <summary>
        /// Compares all eleven properties, and a null other gives false. The doubles use Equals
        /// rather than ==, so two NaN values count as equal: double.NaN.Equals(double.NaN) is true,
        /// while NaN == NaN is false.
        /// </summary>
        public bool IsEqualContent(LantavoRollWidthMapping other) =>
            other != null
            && RollWidth.Equals(other.RollWidth)
            && MediaSizeId == other.MediaSizeId
            && FoldingProgramNumber == other.FoldingProgramNumber
            && Alignment == other.Alignment
            && DelayForNextPage.Equals(other.DelayForNextPage)
            && FallbackRotationLandscape == other.FallbackRotationLandscape
            && FallbackRotationPortrait == other.FallbackRotationPortrait
            && LegendLocation == other.LegendLocation
            && LongEdgeRange.Equals(other.LongEdgeRange)
            && ShortEdgeRange.Equals(other.ShortEdgeRange)
            && SnapToLength.Equals(other.SnapToLength);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected, so derived classes can raise the event for properties they add.
        /// </summary>
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Uses EqualityComparer&lt;T&gt;.Default to skip equal values, so setting RollWidth from
        /// 914 to 914 raises nothing. Only a differing value is stored and announced under the
        /// given property name.
        /// </summary>
        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
