using System;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Gamma correction of an RGB filter chain, as LantavoPresetAdministrationFilterRgbGammaCorrectionControl
    /// binds it. The chain's <see cref="LantavoFilterGammaAdjust"/> holds one gamma for all
    /// channels, so the three channel values show it and each one sets it. The low input saturation
    /// has no place in the filter and stays with the view model.
    /// </summary>
    public class LantavoPresetAdministrationFilterRgbGammaCorrectionViewModel : LantavoFilterChainAdministrationViewModelBase
    {
        #region Fields

        private LantavoFilterGammaAdjust _filter;
        private bool _useInputSaturationLow;
        private double _inputSaturationLow;

        #endregion

        #region Methods

        /// <summary>Shows the gamma of the chain; a chain without one gets the neutral gamma.</summary>
        public void Load(LantavoFilterChain filterChain)
        {
            if (filterChain == null)
                throw new ArgumentNullException(nameof(filterChain));

            _filter = filterChain.GammaAdjust ??= new LantavoFilterGammaAdjust();
            OnPropertyChanged(string.Empty);
        }

        protected override bool ColorPickerModeSupported(LantavoColorPickerMode mode)
        {
            return false;
        }

        private void SetGamma(double value)
        {
            if (_filter == null || _filter.Gamma == value)
                return;
            _filter.Gamma = value;
            OnPropertyChanged(nameof(GammaValues0));
            OnPropertyChanged(nameof(GammaValues1));
            OnPropertyChanged(nameof(GammaValues2));
        }

        #endregion

        #region Properties

        public string SValueColorChannel0 => "R";

        public string SValueColorChannel1 => "G";

        public string SValueColorChannel2 => "B";

        public double GammaValues0
        {
            get => _filter?.Gamma ?? 1.0;
            set => SetGamma(value);
        }

        public double GammaValues1
        {
            get => _filter?.Gamma ?? 1.0;
            set => SetGamma(value);
        }

        public double GammaValues2
        {
            get => _filter?.Gamma ?? 1.0;
            set => SetGamma(value);
        }

        public bool UseInputSaturationLow
        {
            get => _useInputSaturationLow;
            set
            {
                if (_useInputSaturationLow == value)
                    return;
                _useInputSaturationLow = value;
                OnPropertyChanged(nameof(UseInputSaturationLow));
            }
        }

        public double InputSaturationLow
        {
            get => _inputSaturationLow;
            set
            {
                if (_inputSaturationLow == value)
                    return;
                _inputSaturationLow = value;
                OnPropertyChanged(nameof(InputSaturationLow));
            }
        }

        #endregion
    }
}
