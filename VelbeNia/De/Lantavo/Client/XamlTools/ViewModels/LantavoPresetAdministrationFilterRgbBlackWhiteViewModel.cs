/*
 * Edits the black and white point of a filter chain for binding. Load takes the chain's
 * BlackWhitePoint, creating one with RGB defaults if it is missing, and keeps that object, so
 * every channel, adaptive, colourfulness and fraction setter writes straight into the chain.
 * Channel values pass through GetValue and SetValue, which pick Value0, Value1 or Value2 of the
 * point's colour quad and round to a short. Until Load is called, those getters return -1, false
 * or 0 and those setters do nothing.
 */
using System;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Black and white point of an RGB filter chain, as LantavoPresetAdministrationFilterRgbBlackWhiteControl
    /// binds it: the values of the three channels (0..255), adaptive, colourfulness and fraction of
    /// each point are those of the chain's <see cref="LantavoFilterBlackWhitePoint"/>; the points can
    /// be picked on the preview. Clippings and keeping the original saturation have no place in the
    /// filter, so they stay with the view model.
    /// </summary>
    public class LantavoPresetAdministrationFilterRgbBlackWhiteViewModel : LantavoFilterChainAdministrationViewModelBase
    {
        #region Fields

        /// <summary>
        /// The chain's own point object, shared with it rather than copied; null until Load.
        /// </summary>
        private LantavoFilterBlackWhitePoint _filter;
        /// <summary>
        /// Not part of the filter and untouched by Load, so these keep their values when another
        /// chain is loaded.
        /// </summary>
        private double _blackClippings;
        private double _whiteClippings;
        private bool _keepOriginalSaturation;

        #endregion

        #region Methods

        /// <summary>
        /// Shows the black and white point of the chain; a chain without one gets the default
        /// points of the RGB colour space.
        /// </summary>
        public void Load(LantavoFilterChain filterChain)
        {
            if (filterChain == null)
                throw new ArgumentNullException(nameof(filterChain));

            // Load changes the passed chain: a missing point is created and stored in it before it
            // is shown.
            if (filterChain.BlackWhitePoint == null)
            {
                filterChain.BlackWhitePoint = new LantavoFilterBlackWhitePoint();
                filterChain.BlackWhitePoint.SetDefaultBlackWhitePointValues(LantavoColorManagementColorSpace.Rgb);
            }
            // The field is set before the notification so bindings that re-read every property
            // already see the new point.
            _filter = filterChain.BlackWhitePoint;
            // All properties changed.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Only the black and white point modes are offered to the colour picker here.
        /// </summary>
        protected override bool ColorPickerModeSupported(LantavoColorPickerMode mode)
        {
            return mode == LantavoColorPickerMode.BlackPoint || mode == LantavoColorPickerMode.WhitePoint;
        }

        /// <summary>
        /// Channel 0 reads Value0, 1 reads Value1 and any other number Value2; returns -1 when
        /// there is no point or no value, e.g. before Load.
        /// </summary>
        private static short GetValue(LantavoFilterColorPoint point, int channel)
        {
            var value = point?.Value;
            if (value == null)
                return -1;
            return channel == 0 ? value.Value0 : channel == 1 ? value.Value1 : value.Value2;
        }

        private void SetValue(LantavoFilterColorPoint point, int channel, double value, string propertyName)
        {
            // Rounds to a short before comparing, so a slider value of 127.4 against a stored 127
            // changes nothing and raises no notification, while 127.6 becomes 128; Math.Round
            // rounds halves to even, so 128.5 gives 128.
            if (point == null || GetValue(point, channel) == (short)Math.Round(value))
                return;
            // A point without a value gets a quad of -1 in all four parts, so the other two
            // channels still read -1 until they are set.
            point.Value ??= new LantavoColorQuad(-1, -1, -1, -1);
            var newValue = (short)Math.Round(value);
            if (channel == 0)
                point.Value.Value0 = newValue;
            else if (channel == 1)
                point.Value.Value1 = newValue;
            else
                point.Value.Value2 = newValue;
            // Only the edited channel's property is announced.
            OnPropertyChanged(propertyName);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Fixed labels of the three channels in RGB order, matching Value0 to Value2.
        /// </summary>
        public string SValueColorChannel0 => "R";

        public string SValueColorChannel1 => "G";

        public string SValueColorChannel2 => "B";

        public double BlackValues0
        {
            // The stored short is widened to double for the binding; -1 while nothing is loaded.
            get => GetValue(_filter?.BlackPoint, 0);
            set => SetValue(_filter?.BlackPoint, 0, value, nameof(BlackValues0));
        }

        public double BlackValues1
        {
            get => GetValue(_filter?.BlackPoint, 1);
            set => SetValue(_filter?.BlackPoint, 1, value, nameof(BlackValues1));
        }

        public double BlackValues2
        {
            get => GetValue(_filter?.BlackPoint, 2);
            set => SetValue(_filter?.BlackPoint, 2, value, nameof(BlackValues2));
        }

        public double WhiteValues0
        {
            get => GetValue(_filter?.WhitePoint, 0);
            set => SetValue(_filter?.WhitePoint, 0, value, nameof(WhiteValues0));
        }

        public double WhiteValues1
        {
            get => GetValue(_filter?.WhitePoint, 1);
            set => SetValue(_filter?.WhitePoint, 1, value, nameof(WhiteValues1));
        }

        public double WhiteValues2
        {
            get => GetValue(_filter?.WhitePoint, 2);
            set => SetValue(_filter?.WhitePoint, 2, value, nameof(WhiteValues2));
        }

        /// <summary>The black point is taken from the image (adaptive) instead of the values.</summary>
        public bool IsBlackAdaptive
        {
            get => _filter?.BlackPoint?.IsAdaptive ?? false;
            set
            {
                // With no point loaded the write is dropped without notification, so the getter
                // keeps returning false.
                if (_filter?.BlackPoint == null || _filter.BlackPoint.IsAdaptive == value)
                    return;
                _filter.BlackPoint.IsAdaptive = value;
                OnPropertyChanged(nameof(IsBlackAdaptive));
            }
        }

        public bool IsWhiteAdaptive
        {
            get => _filter?.WhitePoint?.IsAdaptive ?? false;
            set
            {
                if (_filter?.WhitePoint == null || _filter.WhitePoint.IsAdaptive == value)
                    return;
                _filter.WhitePoint.IsAdaptive = value;
                OnPropertyChanged(nameof(IsWhiteAdaptive));
            }
        }

        /// <summary>The three channels of the black point are edited one by one (the point's IsColorized).</summary>
        public bool IsBlackColorfullness
        {
            get => _filter?.BlackPoint?.IsColorized ?? false;
            set
            {
                if (_filter?.BlackPoint == null || _filter.BlackPoint.IsColorized == value)
                    return;
                _filter.BlackPoint.IsColorized = value;
                OnPropertyChanged(nameof(IsBlackColorfullness));
            }
        }

        public bool IsWhiteColorfullness
        {
            get => _filter?.WhitePoint?.IsColorized ?? false;
            set
            {
                if (_filter?.WhitePoint == null || _filter.WhitePoint.IsColorized == value)
                    return;
                _filter.WhitePoint.IsColorized = value;
                OnPropertyChanged(nameof(IsWhiteColorfullness));
            }
        }

        public double BlackFractions
        {
            // Reads 0 when no point is loaded; the setter compares the double exactly, so any
            // difference, however small, is stored and announced.
            get => _filter?.BlackPoint?.Fraction ?? 0;
            set
            {
                if (_filter?.BlackPoint == null || _filter.BlackPoint.Fraction == value)
                    return;
                _filter.BlackPoint.Fraction = value;
                OnPropertyChanged(nameof(BlackFractions));
            }
        }

        public double WhiteFractions
        {
            get => _filter?.WhitePoint?.Fraction ?? 0;
            set
            {
                if (_filter?.WhitePoint == null || _filter.WhitePoint.Fraction == value)
                    return;
                _filter.WhitePoint.Fraction = value;
                OnPropertyChanged(nameof(WhiteFractions));
            }
        }

        /// <summary>
        /// Held only here, like WhiteClippings and KeepOriginalSaturation; nothing in this class
        /// passes them to the filter.
        /// </summary>
        public double BlackClippings
        {
            get => _blackClippings;
            set
            {
                if (_blackClippings == value)
                    return;
                _blackClippings = value;
                OnPropertyChanged(nameof(BlackClippings));
            }
        }

        public double WhiteClippings
        {
            get => _whiteClippings;
            set
            {
                if (_whiteClippings == value)
                    return;
                _whiteClippings = value;
                OnPropertyChanged(nameof(WhiteClippings));
            }
        }

        public bool KeepOriginalSaturation
        {
            get => _keepOriginalSaturation;
            set
            {
                if (_keepOriginalSaturation == value)
                    return;
                _keepOriginalSaturation = value;
                OnPropertyChanged(nameof(KeepOriginalSaturation));
            }
        }

        #endregion
    }
}
