using System;
using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Grey corrections of an RGB filter chain, as LantavoPresetAdministrationFilterRgbGrayCorrectionControl
    /// binds it: each correction is a colour picked on the preview that becomes neutral grey; the
    /// reset command removes them all.
    /// </summary>
    public class LantavoPresetAdministrationFilterRgbGrayCorrectionViewModel : LantavoFilterChainAdministrationViewModelBase
    {
        #region Fields

        private LantavoFilterGreyCorrection _filter;
        private RelayCommand _resetToDefaultCommand;

        #endregion

        #region Methods

        /// <summary>Shows the grey corrections of the chain; a chain without them gets an empty list.</summary>
        public void Load(LantavoFilterChain filterChain)
        {
            if (filterChain == null)
                throw new ArgumentNullException(nameof(filterChain));

            _filter = filterChain.GreyCorrection ??= new LantavoFilterGreyCorrection();
            OnPropertyChanged(string.Empty);
        }

        protected override bool ColorPickerModeSupported(LantavoColorPickerMode mode)
        {
            return mode == LantavoColorPickerMode.GrayCorrection;
        }

        #endregion

        #region Properties

        /// <summary>Removes all grey corrections of the chain.</summary>
        public RelayCommand PresetAdministrationFilterRgbGrayCorrectionClickResetToDefaultCommand
        {
            get
            {
                return _resetToDefaultCommand ?? (_resetToDefaultCommand = new RelayCommand(() =>
                {
                    try
                    {
                        if (_filter == null || _filter.GreyCorrections.Count == 0)
                            return;
                        _filter.GreyCorrections.Clear();
                        OnPropertyChanged(nameof(PresetAdministrationFilterRgbGrayCorrectionClickResetToDefaultCommand));
                    }
                    catch (Exception exc)
                    {
                        LantavoTracer.TraceException(exc);
                    }
                }));
            }
        }

        #endregion
    }
}
