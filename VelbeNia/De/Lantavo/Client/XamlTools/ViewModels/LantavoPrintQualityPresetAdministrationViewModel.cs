using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Editor of the print quality presets: the print mode tag a preset is made for, its colour
    /// space and the filters of its RGB and Lab filter chains, edited in a working copy of the
    /// preset's setting that the preview shows (CurrentSetting). The filter view models pick their
    /// colours on the preview through the colour picker of this view model; the local graphics
    /// engine measures the picked area (filter chain manager). The ICC options of the setting are
    /// edited in ColorManagement.
    /// </summary>
    [LantavoFeaturePart("PresetAdmin", "PresetSetup")]
    public class LantavoPrintQualityPresetAdministrationViewModel : LantavoColorPickerPresetAdministrationViewModel<LantavoPrintQualityPreset>
    {
        #region Fields

        public const string CurrentSettingPropertyName = "CurrentSetting";

        private readonly ILantavoMediaTagController _mediaTagController;
        private readonly ILantavoFilterChainManager _filterChainManager;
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
            ILantavoMediaTagController mediaTagController,
            ILantavoFilterChainManager filterChainManager,
            LantavoColorManagementPresetAdministrationViewModel colorManagement)
            : base(controller, userAccountingController, featureManager, jobItemsController)
        {
            _mediaTagController = mediaTagController ?? throw new ArgumentNullException(nameof(mediaTagController));
            // Null while the local graphics engine has not started: picks then change nothing.
            _filterChainManager = filterChainManager;
            ColorManagement = colorManagement ?? throw new ArgumentNullException(nameof(colorManagement));

            RgbBlackWhite = new LantavoPresetAdministrationFilterRgbBlackWhiteViewModel();
            RgbGammaCorrection = new LantavoPresetAdministrationFilterRgbGammaCorrectionViewModel();
            RgbGrayCorrection = new LantavoPresetAdministrationFilterRgbGrayCorrectionViewModel();
            RgbSpecial = new LantavoPresetAdministrationFilterSpecialViewModel();
            LabSpecial = new LantavoPresetAdministrationFilterSpecialViewModel();
            foreach (var filterViewModel in FilterViewModels)
            {
                filterViewModel.PropertyChanged += FilterViewModel_PropertyChanged;
                filterViewModel.ColorPickerRequested += FilterViewModel_ColorPickerRequested;
            }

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

        /// <summary>The ICC options of the edited setting.</summary>
        public LantavoColorManagementPresetAdministrationViewModel ColorManagement { get; }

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
            ColorManagement.CopyDataFromItemToViewModel(_setting.IccSetting);

            LoadFilterViewModels();
        }

        protected override void CopyDataFromViewModelToItem(LantavoPrintQualityPreset item)
        {
            base.CopyDataFromViewModelToItem(item);
            item.PrintModeTagId = PrintModeTagId;
            ColorManagement.CopyDataFromViewModelToItem(_setting.IccSetting);
            item.Setting.CopyContentFrom(_setting);
        }

        /// <summary>The filter view models show the chains of the edited setting.</summary>
        private void LoadFilterViewModels()
        {
            RgbBlackWhite.Load(_setting.FilterChainRgb);
            RgbGammaCorrection.Load(_setting.FilterChainRgb);
            RgbGrayCorrection.Load(_setting.FilterChainRgb);
            RgbSpecial.Load(_setting.FilterChainRgb);
            LabSpecial.Load(_setting.FilterChainLab);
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
                filterViewModel.ColorPickerRequested -= FilterViewModel_ColorPickerRequested;
                filterViewModel.Cleanup();
            }
            ColorManagement.Cleanup();
            (_filterChainManager as IDisposable)?.Dispose();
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

        /// <summary>
        /// A colour picked on the preview: the local graphics engine computes the histogram of the
        /// picked part of the area of the page chosen in the preview (in Lab for a colour exchange),
        /// the method of the mode applies it to the edited setting, and the filters and the preview
        /// show the result. A page whose file the engine cannot read gives no histogram (the
        /// engine's error is traced), so the pick then changes nothing.
        /// </summary>
        private void FilterViewModel_ColorPickerRequested(object sender, LantavoColorPickerEventArgs e)
        {
            try
            {
                var jobArea = JobInfoHolder?.SelectedUnitaryJobPage?.ModelJobPage?.JobAreas.FirstOrDefault();
                if (_filterChainManager == null || jobArea == null)
                {
                    LantavoTracer.TraceWarning("The colour picker has no {0}.", _filterChainManager == null ? "local graphics engine" : "page");
                    return;
                }
                Action<LantavoHistogram, LantavoPrintQualitySetting> apply = e.Mode switch
                {
                    LantavoColorPickerMode.BlackPoint => LantavoFilterChainManager.ApplyColorPickerRgbBlackPoint,
                    LantavoColorPickerMode.WhitePoint => LantavoFilterChainManager.ApplyColorPickerRgbWhitePoint,
                    LantavoColorPickerMode.GrayCorrection => LantavoFilterChainManager.ApplyColorPickerGrayCorrection,
                    LantavoColorPickerMode.ColorExchange => LantavoFilterChainManager.ApplyColorPickerLabColorExchange,
                    _ => throw new ArgumentOutOfRangeException(nameof(e), e.Mode, null),
                };
                // The histogram arrives on a thread of the engine's command manager.
                Action<LantavoHistogram, LantavoJobArea> finished = (histogram, area) => LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    try
                    {
                        apply(histogram, _setting);
                        LoadFilterViewModels();
                        TriggerSettingUpdate();
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }
                });
                if (e.Mode == LantavoColorPickerMode.ColorExchange)
                    _filterChainManager.EnqueueLabColorPickerCalculation(jobArea, _setting, e.Rectangle, finished);
                else
                    _filterChainManager.EnqueueColorPickerCalculation(jobArea, e.Rectangle, finished);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion
    }
}
