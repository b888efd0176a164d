using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Editor of the print quality presets: the print mode tag a preset is made for, its colour
    /// space and the filters of its RGB and Lab filter chains, edited in a working copy of the
    /// preset's setting that the preview shows (CurrentSetting). The filter view models pick their
    /// colours on the preview through the colour picker of this view model.
    /// </summary>
    [LantavoFeaturePart("PresetAdmin", "PresetSetup")]
    public class LantavoPrintQualityPresetAdministrationViewModel : LantavoColorPickerPresetAdministrationViewModel<LantavoPrintQualityPreset>
    {
        #region Fields

        public const string CurrentSettingPropertyName = "CurrentSetting";

        private readonly ILantavoMediaTagController _mediaTagController;
        private LantavoPrintQualitySetting _setting = new LantavoPrintQualitySetting();
        private LantavoPrintQualitySetting _currentSetting;
        private int _printModeTagId;
        private LantavoColorManagementColorSpace _colorManagementColorSpace;
        private RelayCommand<LantavoColorManagementColorSpace> _setColorManagementColorSpaceCommand;

        #endregion

        #region Constructors

        [Inject]
        public LantavoPrintQualityPresetAdministrationViewModel(
            ILantavoListEntryController<LantavoPrintQualityPreset> controller,
            ILantavoUserAccountingController userAccountingController,
            ILantavoFeatureManager featureManager,
            ILantavoJobItemsController jobItemsController,
            ILantavoMediaTagController mediaTagController)
            : base(controller, userAccountingController, featureManager, jobItemsController)
        {
            _mediaTagController = mediaTagController ?? throw new ArgumentNullException(nameof(mediaTagController));

            RgbBlackWhite = new LantavoPresetAdministrationFilterRgbBlackWhiteViewModel();
            RgbGammaCorrection = new LantavoPresetAdministrationFilterRgbGammaCorrectionViewModel();
            RgbGrayCorrection = new LantavoPresetAdministrationFilterRgbGrayCorrectionViewModel();
            RgbSpecial = new LantavoPresetAdministrationFilterSpecialViewModel();
            LabSpecial = new LantavoPresetAdministrationFilterSpecialViewModel();
            foreach (var filterViewModel in FilterViewModels)
                filterViewModel.PropertyChanged += FilterViewModel_PropertyChanged;

            PropertyChanged += This_PropertyChanged;
        }

        #endregion

        #region Properties

        /// <summary>The print mode tags a preset can be made for.</summary>
        public ReadOnlyObservableCollection<LantavoPrintModeTag> PrintModeTags => _mediaTagController.PrintModeTags;

        /// <summary>Id of the print mode tag the preset is made for; 0 fits every print mode.</summary>
        public int PrintModeTagId
        {
            get => _printModeTagId;
            set
            {
                if (_printModeTagId == value)
                    return;
                _printModeTagId = value;
                OnPropertyChanged(nameof(PrintModeTagId));
            }
        }

        public LantavoColorManagementColorSpace ColorManagementColorSpace
        {
            get => _colorManagementColorSpace;
            set
            {
                if (_colorManagementColorSpace == value)
                    return;
                _colorManagementColorSpace = value;
                _setting.ColorManagementColorSpace = value;
                OnPropertyChanged(nameof(ColorManagementColorSpace));
            }
        }

        public RelayCommand<LantavoColorManagementColorSpace> SetColorManagementColorSpaceCommand =>
            _setColorManagementColorSpaceCommand ?? (_setColorManagementColorSpaceCommand = new RelayCommand<LantavoColorManagementColorSpace>(value => ColorManagementColorSpace = value));

        /// <summary>The edited setting as the preview shows it; replaced as a whole on every change.</summary>
        public LantavoPrintQualitySetting CurrentSetting
        {
            get => _currentSetting;
            private set
            {
                if (ReferenceEquals(_currentSetting, value))
                    return;
                _currentSetting = value;
                OnPropertyChanged(CurrentSettingPropertyName);
            }
        }

        public LantavoPresetAdministrationFilterRgbBlackWhiteViewModel RgbBlackWhite { get; }

        public LantavoPresetAdministrationFilterRgbGammaCorrectionViewModel RgbGammaCorrection { get; }

        public LantavoPresetAdministrationFilterRgbGrayCorrectionViewModel RgbGrayCorrection { get; }

        public LantavoPresetAdministrationFilterSpecialViewModel RgbSpecial { get; }

        public LantavoPresetAdministrationFilterSpecialViewModel LabSpecial { get; }

        private LantavoFilterChainAdministrationViewModelBase[] FilterViewModels =>
            new LantavoFilterChainAdministrationViewModelBase[] { RgbBlackWhite, RgbGammaCorrection, RgbGrayCorrection, RgbSpecial, LabSpecial };

        #endregion

        #region Methods

        /// <summary>A new preset is a colour preset in the RGB colour space with the default filters.</summary>
        protected override void InitializeNewItem(LantavoPrintQualityPreset item)
        {
            base.InitializeNewItem(item);
            item.Setting.ColorMode = LantavoColorMode.Color;
            item.Setting.ColorManagementColorSpace = LantavoColorManagementColorSpace.Rgb;
            item.Setting.CreateFilters();
        }

        /// <summary>
        /// The filters are edited in a copy of the preset's setting; chains it lacks are created with
        /// their defaults.
        /// </summary>
        protected override void CopyDataToViewModelFromItem(LantavoPrintQualityPreset item)
        {
            base.CopyDataToViewModelFromItem(item);

            _setting = item?.Setting != null ? new LantavoPrintQualitySetting(item.Setting) : new LantavoPrintQualitySetting();
            _setting.FilterChainRgb ??= new LantavoPrintFilterChainRgb().CreateFilters(LantavoColorManagementColorSpace.Rgb);
            _setting.FilterChainLab ??= new LantavoPrintFilterChainLab().CreateFilters(LantavoColorManagementColorSpace.Lab);
            _setting.FilterChainCmyk ??= new LantavoPrintFilterChainCmyk().CreateFilters(LantavoColorManagementColorSpace.Cmyk);
            _setting.FilterChainGray ??= new LantavoPrintFilterChainGray().CreateFilters(LantavoColorManagementColorSpace.Rgb);
            _setting.FilterChainBlack ??= new LantavoPrintFilterChainBlack().CreateFilters();

            PrintModeTagId = item?.PrintModeTagId ?? 0;
            _colorManagementColorSpace = _setting.ColorManagementColorSpace;
            OnPropertyChanged(nameof(ColorManagementColorSpace));

            RgbBlackWhite.Load(_setting.FilterChainRgb);
            RgbGammaCorrection.Load(_setting.FilterChainRgb);
            RgbGrayCorrection.Load(_setting.FilterChainRgb);
            RgbSpecial.Load(_setting.FilterChainRgb);
            LabSpecial.Load(_setting.FilterChainLab);
        }

        protected override void CopyDataFromViewModelToItem(LantavoPrintQualityPreset item)
        {
            base.CopyDataFromViewModelToItem(item);
            item.PrintModeTagId = PrintModeTagId;
            item.Setting.CopyContentFrom(_setting);
        }

        /// <summary>Runs on the timer thread; the copy is made where the filters are edited.</summary>
        protected override void DoUpdateCurrentSetting()
        {
            _ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => CurrentSetting = new LantavoPrintQualitySetting(_setting));
        }

        public override void Cleanup()
        {
            PropertyChanged -= This_PropertyChanged;
            foreach (var filterViewModel in FilterViewModels)
            {
                filterViewModel.PropertyChanged -= FilterViewModel_PropertyChanged;
                filterViewModel.Cleanup();
            }
            base.Cleanup();
        }

        /// <summary>
        /// A colour is picked on the preview of a page, so the filters offer picking only while a
        /// page is chosen; every other change is shown in the preview.
        /// </summary>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == SelectedSimpleJobPagePropertyName)
                {
                    foreach (var filterViewModel in FilterViewModels)
                        filterViewModel.PreviewAvailable = SelectedSimpleJobPage != null;
                }
                if (e.PropertyName != CurrentSettingPropertyName)
                    TriggerSettingUpdate();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void FilterViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                TriggerSettingUpdate();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion
    }
}
