using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Editor of the scan quality presets: whether a preset is offered for colour scans and for
    /// black-and-white or grey scans. The preset's scan setting is kept as it is.
    /// </summary>
    [LantavoFeaturePart("PresetAdmin", "PresetSetup")]
    public class LantavoScanQualityPresetAdministrationViewModel : LantavoColorPickerPresetAdministrationViewModel<LantavoScanQualityPreset>
    {
        #region Fields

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

        #endregion

        #region Methods

        protected override void CopyDataToViewModelFromItem(LantavoScanQualityPreset item)
        {
            base.CopyDataToViewModelFromItem(item);
            // A new preset is offered for all scans, as the preset's defaults say.
            ColorActive = item?.ColorActive ?? true;
            BlackAndWhiteOrGrayActive = item?.BlackAndWhiteOrGrayActive ?? true;
        }

        protected override void CopyDataFromViewModelToItem(LantavoScanQualityPreset item)
        {
            base.CopyDataFromViewModelToItem(item);
            item.ColorActive = ColorActive;
            item.BlackAndWhiteOrGrayActive = BlackAndWhiteOrGrayActive;
        }

        /// <summary>The scan quality editor has no preview, so there is no setting to show.</summary>
        protected override void DoUpdateCurrentSetting()
        {
        }

        #endregion
    }
}
