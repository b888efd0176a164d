using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Editor of the scan quality presets: whether a preset is offered for colour scans and for
    /// black-and-white or grey scans. The preset's scan setting is kept as it is and is the
    /// setting a preview shows (CurrentSetting).
    /// </summary>
    [LantavoFeaturePart("PresetAdmin", "PresetSetup")]
    public class LantavoScanQualityPresetAdministrationViewModel : LantavoColorPickerPresetAdministrationViewModel<LantavoScanQualityPreset>
    {
        #region Fields

        public const string CurrentSettingPropertyName = "CurrentSetting";

        private LantavoScanSetting _setting;
        private LantavoScanSetting _currentSetting;
        private bool _colorActive;
        private bool _blackAndWhiteOrGrayActive;

        #endregion

        #region Constructors

        [Inject]
        public LantavoScanQualityPresetAdministrationViewModel(
            ILantavoListEntryController<LantavoScanQualityPreset> controller,
            ILantavoUserAccountingController userAccountingController,
            ILantavoFeatureManager featureManager,
            ILantavoJobItemsController jobItemsController)
            : base(controller, userAccountingController, featureManager, jobItemsController)
        {
        }

        #endregion

        #region Properties

        public bool ColorActive
        {
            get => _colorActive;
            set
            {
                if (_colorActive == value)
                    return;
                _colorActive = value;
                OnPropertyChanged(nameof(ColorActive));
            }
        }

        public bool BlackAndWhiteOrGrayActive
        {
            get => _blackAndWhiteOrGrayActive;
            set
            {
                if (_blackAndWhiteOrGrayActive == value)
                    return;
                _blackAndWhiteOrGrayActive = value;
                OnPropertyChanged(nameof(BlackAndWhiteOrGrayActive));
            }
        }

        /// <summary>The scan setting of the preset in the editor; replaced as a whole.</summary>
        public LantavoScanSetting CurrentSetting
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

        #endregion

        #region Methods

        protected override void CopyDataToViewModelFromItem(LantavoScanQualityPreset item)
        {
            base.CopyDataToViewModelFromItem(item);
            // A new preset is offered for all scans, as the preset's defaults say.
            ColorActive = item?.ColorActive ?? true;
            BlackAndWhiteOrGrayActive = item?.BlackAndWhiteOrGrayActive ?? true;
            _setting = item?.Setting;
            TriggerSettingUpdate();
        }

        protected override void CopyDataFromViewModelToItem(LantavoScanQualityPreset item)
        {
            base.CopyDataFromViewModelToItem(item);
            item.ColorActive = ColorActive;
            item.BlackAndWhiteOrGrayActive = BlackAndWhiteOrGrayActive;
        }

        /// <summary>Runs on the timer thread; the copy is handed to the dispatcher thread.</summary>
        protected override void DoUpdateCurrentSetting()
        {
            var setting = _setting == null ? null : LantavoPresetContent.DeepCopy(_setting);
            _ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => CurrentSetting = setting);
        }

        #endregion
    }
}
