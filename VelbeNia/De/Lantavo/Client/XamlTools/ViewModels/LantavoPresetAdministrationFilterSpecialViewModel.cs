using System;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Sharpening and smoothing of a filter chain (RGB or Lab), as the
    /// LantavoPresetAdministrationFilterRgbSpecialControl and LantavoPresetAdministrationFilterLabSpecialControl
    /// bind it: the chain's <see cref="LantavoFilterSharpSmooth"/> holds one strength, positive for
    /// sharpening and negative for smoothing, so setting one value replaces the other. The adaptive
    /// levels and limits, the filter radius and the adaptive mask have no place in the filter and
    /// stay with the view model; without the adaptive mask the adaptive values are not offered.
    /// </summary>
    public class LantavoPresetAdministrationFilterSpecialViewModel : LantavoFilterChainAdministrationViewModelBase
    {
        #region Fields

        private LantavoFilterSharpSmooth _filter;
        private bool _isAdaptiveMask;
        private double _adaptiveSmoothLevel;
        private double _adaptiveSharpLevel;
        // The limits and the radius start at the least value their editors take.
        private double _adaptiveSmoothLimit = 1;
        private double _adaptiveSharpLimit = 1;
        private double _filterRadius = 1;

        #endregion

        #region Methods

        /// <summary>Shows the sharpening or smoothing of the chain; a chain without it gets none.</summary>
        public void Load(LantavoFilterChain filterChain)
        {
            if (filterChain == null)
                throw new ArgumentNullException(nameof(filterChain));

            _filter = filterChain.SharpSmooth ??= new LantavoFilterSharpSmooth();
            OnPropertyChanged(string.Empty);
        }

        protected override bool ColorPickerModeSupported(LantavoColorPickerMode mode)
        {
            return false;
        }

        private void SetStrength(int strength)
        {
            if (_filter == null || _filter.Strength == strength)
                return;
            _filter.Strength = strength;
            OnPropertyChanged(nameof(SharpValue));
            OnPropertyChanged(nameof(SmoothValue));
        }

        #endregion

        #region Properties

        /// <summary>Sharpening: the positive strength; 0 leaves a smoothing as it is.</summary>
        public double SharpValue
        {
            get => Math.Max(_filter?.Strength ?? 0, 0);
            set
            {
                var strength = (int)Math.Round(value);
                if (strength > 0)
                    SetStrength(strength);
                else if ((_filter?.Strength ?? 0) > 0)
                    SetStrength(0);
            }
        }

        /// <summary>Smoothing: the negative strength; 0 leaves a sharpening as it is.</summary>
        public double SmoothValue
        {
            get => Math.Max(-(_filter?.Strength ?? 0), 0);
            set
            {
                var strength = (int)Math.Round(value);
                if (strength > 0)
                    SetStrength(-strength);
                else if ((_filter?.Strength ?? 0) < 0)
                    SetStrength(0);
            }
        }

        public bool IsAdaptiveMask
        {
            get => _isAdaptiveMask;
            set
            {
                if (_isAdaptiveMask == value)
                    return;
                _isAdaptiveMask = value;
                OnPropertyChanged(nameof(IsAdaptiveMask));
            }
        }

        public double AdaptiveSmoothLevel
        {
            get => _adaptiveSmoothLevel;
            set => SetProperty(ref _adaptiveSmoothLevel, value);
        }

        public double AdaptiveSharpLevel
        {
            get => _adaptiveSharpLevel;
            set => SetProperty(ref _adaptiveSharpLevel, value);
        }

        public double AdaptiveSmoothLimit
        {
            get => _adaptiveSmoothLimit;
            set => SetProperty(ref _adaptiveSmoothLimit, value);
        }

        public double AdaptiveSharpLimit
        {
            get => _adaptiveSharpLimit;
            set => SetProperty(ref _adaptiveSharpLimit, value);
        }

        public double FilterRadius
        {
            get => _filterRadius;
            set => SetProperty(ref _filterRadius, value);
        }

        #endregion
    }
}
