using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A job page as the job creator shows it: the values its areas share ("unitary"), read from and
    /// written to the model page <see cref="ModelJobPage"/>.
    /// </summary>
    public partial class LantavoUnitaryJobPage : INotifyPropertyChanged
    {
        public LantavoUnitaryJobPage(LantavoJobPage jobPage)
        {
            ModelJobPage = jobPage ?? throw new ArgumentNullException(nameof(jobPage));
            ModelJobPage.PropertyChanged += ModelJobPage_PropertyChanged;
        }

        /// <summary>The page of the job model.</summary>
        public LantavoJobPage ModelJobPage { get; private set; }

        public int PageIndex => ModelJobPage?.PageIndex ?? -1;

        /// <summary>Position of the page in the job's page list.</summary>
        public int PagePosition => ModelJobPage?.JobItem?.JobPages.IndexOf(ModelJobPage) ?? ModelJobPage?.OrderIndex ?? -1;

        private bool _hasBeenSelected;

        /// <summary>Whether the page has been shown selected once (new pages have not).</summary>
        public bool HasBeenSelected() => _hasBeenSelected;

        public void MarkAsSelected() => _hasBeenSelected = true;

        public LantavoUnitaryPrintSetting UnitaryPrintSetting => LantavoJobItemHelperStatic.CalculateUnitaryPrintSetting(Areas);

        public LantavoMediaInfoSubset UnitaryMediaInfoSubset => LantavoJobItemHelperStatic.CalculateUnitaryMediaInfoSubset(Areas, Areas.FirstOrDefault()?.Providers?.MediaInfoSubsetProvider);

        public bool? UnitaryIsInkedArea => ModelJobPage?.IsInkedArea;

        public bool? UnitaryIgnoreWastage => LantavoJobItemHelperStatic.CalculateUnitaryIgnoreWastage(Areas);

        public LantavoUnitaryFinishing UnitaryFinishing => LantavoJobItemHelperStatic.CalculateUnitaryFinishing(Areas, Areas.FirstOrDefault()?.Providers);

        public LantavoScalingPlacementPreset UnitaryScalingPlacementPreset =>
            LantavoJobItemHelperStatic.CalculateUnitaryScalingPlacementPreset(Areas.FirstOrDefault()?.Providers?.ScalingPlacementPresetProvider,
                UnitaryScalingSetting, UnitaryPlacementSetting, LantavoUnitaryPropertiesHelpers.UnitaryAggregator(Areas, x => x.ScalingPlacementPresetUserSid));

        private IEnumerable<LantavoJobArea> Areas => ModelJobPage?.JobAreas ?? Enumerable.Empty<LantavoJobArea>();

        public IEnumerable<LantavoJobPanel> UnitaryJobPanels => ModelJobPage?.AllJobPanels() ?? Enumerable.Empty<LantavoJobPanel>();

        public LantavoUnitaryPlacementSetting UnitaryPlacementSetting => Areas.CalculateUnitaryPlacementSettingForUpdate();

        public LantavoUnitaryScalingSetting UnitaryScalingSetting => Areas.CalculateUnitaryScalingSettingForUpdate();

        public LantavoUnitaryPanelSetting UnitaryPanelSetting => LantavoJobItemHelperStatic.CalculateUnitaryPanelSetting(Areas);

        public LantavoUnitaryPrintQualitySetting UnitaryPrintQualitySetting => Areas.CalculateUnitaryPrintQualitySetting();

        private LantavoFeederType? _unitaryFeederType;
        private int? _unitaryFeederMediaSizeId;

        /// <summary>The feeder of the areas; a value set here is written by <see cref="PropagateUnitaryFeeder()"/>.</summary>
        public LantavoFeederType UnitaryFeederType
        {
            get => _unitaryFeederType ?? Areas.CalculateUnitaryFeederType();
            set => _unitaryFeederType = value;
        }

        public int UnitaryFeederMediaSizeId
        {
            get => _unitaryFeederMediaSizeId ?? Areas.CalculateUnitaryFeederMediaSizeId();
            set => _unitaryFeederMediaSizeId = value;
        }

        /// <summary>Writes <see cref="UnitaryFeederType"/> and <see cref="UnitaryFeederMediaSizeId"/> to all areas of the page.</summary>
        public void PropagateUnitaryFeeder() => PropagateUnitaryFeeder(UnitaryFeederType, UnitaryFeederMediaSizeId);

        public LantavoMillimeterSize UnitaryPrintSize => Areas.CalculateUnitaryPrintSize();

        /// <summary>The scaling factor in percent the areas share; -1 when they differ.</summary>
        public double UnitaryScalingPercentage =>
            LantavoUnitaryPropertiesHelpers.UnitaryAggregator(Areas, x => Math.Round((x.ScalingSetting?.ScalingFactor ?? 1.0) * 100, 2), -1d);

        public LantavoRotation UnitaryEffectiveRotation =>
            LantavoUnitaryPropertiesHelpers.UnitaryAggregator(Areas, x => x.EffectiveScalingPlacement?.OutputRotation ?? LantavoRotation.Rotation0, LantavoRotation.ToBeDefined);

        public LantavoRotation UnitaryUserRotation =>
            LantavoUnitaryPropertiesHelpers.UnitaryAggregator(Areas, x => x.ScalingSetting?.UserRotation ?? LantavoRotation.NoRotation, LantavoRotation.ToBeDefined);

        public LantavoMirroring UnitaryMirroring =>
            LantavoUnitaryPropertiesHelpers.UnitaryAggregator(Areas, x => x.ScalingSetting?.Mirroring ?? LantavoMirroring.None, LantavoMirroring.ToBeDefined);

        /// <summary>The stamp the areas share (setting null when they differ).</summary>
        public LantavoUnitaryStamp UnitaryStamp
        {
            get
            {
                var stampId = LantavoJobItemHelperStatic.CalculateUnitaryStampId(Areas);
                return new LantavoUnitaryStamp(stampId, stampId < 0 ? null : Areas.First().StampSetting);
            }
        }

        public LantavoPrintQualityPreset UnitaryPrintQualityPreset => Areas.FirstOrDefault()?.Providers == null ? null : ((ILantavoJobCreationListItem)ModelJobPage).CalculateUnitaryPrintQualityPreset();

        public LantavoHpglPreset UnitaryHpglPreset
        {
            get
            {
                var provider = Areas.FirstOrDefault()?.Providers?.HpglPresetProvider;
                var setting = LantavoJobItemHelperStatic.CalculateUnitaryHpglSetting(Areas);
                return provider == null || setting == null ? null : provider.FindActiveListEntryByUserSidAndSetting(LantavoJobItemHelperStatic.CalculateUnitaryHpglUserSid(Areas), setting);
            }
        }

        public LantavoPsPreset UnitaryPsPreset
        {
            get
            {
                var provider = Areas.FirstOrDefault()?.Providers?.PsPresetProvider;
                var setting = LantavoJobItemHelperStatic.CalculateUnitaryPsSetting(Areas);
                return provider == null || setting == null ? null : provider.FindActiveListEntryByUserSidAndSetting(LantavoJobItemHelperStatic.CalculateUnitaryPsPresetUserSid(Areas), setting);
            }
        }

        public void PropagateUnitaryFeeder(LantavoFeederType feederType, int feederMediaSizeId)
        {
            ModelJobPage.SetUnitaryFeederTypeAndMediaSizeId(feederType, feederMediaSizeId);
            _unitaryFeederType = null;
            _unitaryFeederMediaSizeId = null;
            Refresh();
        }

        /// <summary>Takes scaling and placement of <paramref name="setting"/> into all areas and recalculates them.</summary>
        public void ApplyScalingPlacementSetting(LantavoScalingPlacementSetting setting, string userSid)
        {
            foreach (var jobArea in Areas.ToList())
            {
                jobArea.ApplyScalingPlacementSettingToJobArea(setting, userSid);
                jobArea.CalculateEffectiveScalingPlacement(true);
            }
            Refresh();
        }

        /// <summary>Sets the scaling factor (in percent) of all areas and recalculates them.</summary>
        public void PropagateScalingPlacementBy(double scalingPercentage)
        {
            foreach (var jobArea in Areas.ToList())
            {
                (jobArea.ScalingSetting ??= new LantavoScalingSetting()).ScalingFactor = scalingPercentage / 100.0;
                jobArea.CalculateEffectiveScalingPlacement(true);
            }
            Refresh();
        }

        /// <summary>Narrows the (single) area of the page to <paramref name="relativeRectangle"/> of the page.</summary>
        public void ApplyAoi(LantavoRelativeRectangle relativeRectangle)
        {
            var jobArea = Areas.FirstOrDefault();
            if (jobArea == null || relativeRectangle == null) return;
            jobArea.ApplyRelativeRectangle(relativeRectangle);
            jobArea.CalculateEffectiveScalingPlacement(true);
            Refresh();
        }

        /// <summary>Re-reads the unitary values (on the caller's thread) and tells listeners.</summary>
        public System.Threading.Tasks.Task UpdateAsync()
        {
            Refresh();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>Detaches from the model page.</summary>
        public void CleanUp()
        {
            if (ModelJobPage != null) ModelJobPage.PropertyChanged -= ModelJobPage_PropertyChanged;
        }

        private void Refresh() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));

        private void ModelJobPage_PropertyChanged(object sender, PropertyChangedEventArgs e) => Refresh();

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString() => ModelJobPage?.ToString();
    }

    /// <summary>The stamp the areas of a selection share.</summary>
    public class LantavoUnitaryStamp
    {
        public LantavoUnitaryStamp(int stampId, LantavoStampSetting setting)
        {
            StampId = stampId;
            Setting = setting;
        }

        /// <summary>-1 when the areas differ or have none.</summary>
        public int StampId { get; }
        public LantavoStampSetting Setting { get; }

        /// <summary>The stamp text, or the image file name for an image stamp.</summary>
        public string DisplayName => Setting == null ? null : (!string.IsNullOrEmpty(Setting.TextContent) ? Setting.TextContent : System.IO.Path.GetFileName(Setting.ImagePath ?? string.Empty));
    }
}
