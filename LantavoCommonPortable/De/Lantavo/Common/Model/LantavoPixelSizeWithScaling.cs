/*
 * Carries image size metadata for an area of interest: the original pixel size, the ratio from
 * original to target size, the relative area-of-interest rectangle, gamut warning and soft proof
 * flags, and a printer ICC name. Every property setter is private and raises PropertyChanged under
 * its name constant only when the value changes. Both the constructor and the OnDeserialized
 * callback derive TargetSize, which is not serialized, by dividing the original dimensions by the
 * ratio.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Provides meta data for size calculations based on AOI
    /// </summary>
    [DataContract]
    public class LantavoPixelSizeWithScaling : INotifyPropertyChanged
    {
        /// <summary>
        /// The public name constants let subscribers match e.PropertyName against the same strings
        /// that the setters raise.
        /// </summary>
        public const string RelativeAoiRectanglePropertyName = nameof(RelativeAoiRectangle);
        [DataMember]
        public LantavoRelativeRectangle RelativeAoiRectangle
        {
            get { return _relativeAoiRectangle; }
            private set
            {
                // Compared by reference, so assigning a distinct instance with equal content still
                // raises PropertyChanged.
                if (ReferenceEquals(_relativeAoiRectangle, value)) return;
                _relativeAoiRectangle = value;
                OnPropertyChanged(RelativeAoiRectanglePropertyName);
            }
        }
        private LantavoRelativeRectangle _relativeAoiRectangle;

        public const string OriginalPixelSizePropertyName = nameof(OriginalPixelSize);
        [DataMember]
        public LantavoPixelSize OriginalPixelSize { 
            get { return _originalPixelSize; }
            private set
            {
                if (ReferenceEquals(_originalPixelSize, value)) return;
                _originalPixelSize = value;
                OnPropertyChanged(OriginalPixelSizePropertyName);
            }
        }
        private LantavoPixelSize _originalPixelSize;

        public const string OriginalSizeToTargetSizeRatioPropertyName = nameof(OriginalSizeToTargetSizeRatio);
        [DataMember]
        public double OriginalSizeToTargetSizeRatio {
            get { return _originalSizeToTargetSizeRatio; }
            private set
            {
                // Plain equality on double, so any change, however small, raises the event.
                if (_originalSizeToTargetSizeRatio == value) return;
                _originalSizeToTargetSizeRatio = value;
                OnPropertyChanged(OriginalSizeToTargetSizeRatioPropertyName);
            }
        }
        private double _originalSizeToTargetSizeRatio;

        /// <summary>
        /// Computed in the constructor and after deserialization, and not a data member; nothing
        /// recomputes it when the ratio or size changes.
        /// </summary>
        public LantavoPixelSize TargetSize { get; private set; }

        public const string GamutWarningPropertyName = nameof(GamutWarning);
        [DataMember]
        public bool GamutWarning {
            get { return _gamutWarning; }
            private set
            {
                if (_gamutWarning == value) return;
                _gamutWarning = value;
                OnPropertyChanged(GamutWarningPropertyName);
            }
        }
        private bool _gamutWarning;

        public const string SoftProofPropertyName = nameof(SoftProof);
        [DataMember]
        public bool SoftProof
        {
            get { return _softProof; }
            private set
            {
                if (_softProof == value) return;
                _softProof = value;
                OnPropertyChanged(SoftProofPropertyName);
            }
        }
        private bool _softProof;

        public const string CurrentPrinterIccPropertyName = nameof(CurrentPrinterIcc);
        [DataMember]
        public string CurrentPrinterIcc
        {
            get { return _currentPrinterIcc; }
            private set
            {
                // String equality compares content, so assigning an equal string from another
                // instance raises nothing.
                if (_currentPrinterIcc == value) return;
                _currentPrinterIcc = value;
                OnPropertyChanged(CurrentPrinterIccPropertyName);
            }
        }
        private string _currentPrinterIcc;

        /// <summary>
        /// Rejects a null size and a non-positive ratio before dividing. The AOI rectangle is
        /// checked only after TargetSize and the first two properties are assigned, but its
        /// exception still aborts construction.
        /// </summary>
        public LantavoPixelSizeWithScaling(LantavoPixelSize originalPixelSize, double originalSizeToTargetSizeRatio, LantavoRelativeRectangle relativeAoiRectangle, bool gamutWarning, bool softProof, string currentPrinterIcc)
        {
            if (originalPixelSize == null)
                throw new ArgumentNullException(nameof(originalPixelSize));
            if (originalSizeToTargetSizeRatio <= 0.0)
                throw new ArgumentException(@"Invalid value.", nameof(originalSizeToTargetSizeRatio));

            // Divides, then truncates toward zero through the long cast: 4000 x 3000 at ratio 2.5
            // gives 1600 x 1200, and 1001 x 1001 at ratio 2 gives 500 x 500.
            TargetSize = new LantavoPixelSize((long) (originalPixelSize.Width/originalSizeToTargetSizeRatio),
                (long) (originalPixelSize.Height/originalSizeToTargetSizeRatio));
            OriginalPixelSize = originalPixelSize;
            OriginalSizeToTargetSizeRatio = originalSizeToTargetSizeRatio;
            RelativeAoiRectangle = relativeAoiRectangle ?? throw new ArgumentNullException(nameof(relativeAoiRectangle));
            GamutWarning = gamutWarning;
            CurrentPrinterIcc = currentPrinterIcc;
            SoftProof = softProof;
        }

        /// <summary>
        /// TargetSize is not a data member, so it is rebuilt here. If the size is missing or the
        /// ratio is not positive, the method returns and TargetSize stays unset.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (OriginalPixelSize == null || OriginalSizeToTargetSizeRatio <= 0.0) return;
            TargetSize = new LantavoPixelSize((long) (OriginalPixelSize.Width/OriginalSizeToTargetSizeRatio),
                (long) (OriginalPixelSize.Height/OriginalSizeToTargetSizeRatio));
        }

        /// <summary>
        /// Invariant culture keeps the ratio's decimal point the same under any current culture; a
        /// null ICC name prints as &lt;n.a.&gt;.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                @"(TargetSize={0}, OriginalPixelSize={1}, OriginalSizeToTargetSizeRatio={2}, RelativeAoiRectangle={3}, GamutWarning={4}, SoftProof = {5}, CurrentPrinterIcc='{6}')",
                TargetSize, OriginalPixelSize,
                OriginalSizeToTargetSizeRatio, RelativeAoiRectangle, GamutWarning, SoftProof,
                (CurrentPrinterIcc ?? @"<n.a.>"));
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raising is handed to LantavoNewToolsPortable.Raise, with this instance as the sender.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
