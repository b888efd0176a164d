/*
 * Models one rectangular part of a job page, with its panels and the settings used to print it,
 * serialized by data contract with object references preserved. In the job tree the area sits
 * between its JobPage parent and its JobPanels children. Its millimeter position on the page is
 * computed from the page size and the relative Rectangle. Settings reach the area through
 * CopyContentFrom, which builds new setting objects with their copy constructors.
 * RestoreMediaIdentifier and the calculation helpers read the providers and the page to produce
 * media, target and colour-mode values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>An area of a job page (relative to the page), holding its panels and the print settings.</summary>
    [DataContract(IsReference = true)]
    public class LantavoJobArea : LantavoUnitaryJobPropertiesBase
    {
        /// <summary>
        /// Created on first read of JobPanels, so an area deserialized without panels still returns
        /// a collection rather than null.
        /// </summary>
        private LantavoTrackableCollection<LantavoJobPanel> _jobPanels;
        private LantavoJobPage _jobPage;
        private LantavoPrintQualitySetting _printQualitySetting;
        /// <summary>
        /// Starts as a fresh instance, so EffectiveScalingPlacement is not null before it is first
        /// assigned.
        /// </summary>
        private LantavoScalingPlacementSetting _effectiveScalingPlacement = new LantavoScalingPlacementSetting();
        /// <summary>
        /// This is the target whose media infos RestoreMediaIdentifier searches.
        /// </summary>
        private long _targetId;

        [DataMember] public LantavoTrackableCollection<LantavoJobPanel> JobPanels
        {
            // The hook given to CreateChildren assigns this area as the panel's JobArea. The
            // setter stores the given collection as it is and only raises the change.
            get => _jobPanels ??= CreateChildren<LantavoJobPanel>(p => p.JobArea = this);
            set { _jobPanels = value; OnPropertyChanged(nameof(JobPanels)); }
        }

        [DataMember] public LantavoJobPage JobPage { get => _jobPage; set => SetField(ref _jobPage, value); }

        /// <summary>
        /// Parent and Children link the area upward to its page and downward to its panels.
        /// </summary>
        public override ILantavoJobCreationListItem Parent => JobPage;
        public override IEnumerable<ILantavoJobCreationListItem> Children => JobPanels;

        /// <summary>The area relative to its page.</summary>
        [DataMember] public LantavoRelativeRectangle Rectangle { get; set; } = new LantavoRelativeRectangle(0, 0, 1, 1);
        /// <summary>The area on its page in millimeters.</summary>
        [DataMember] public LantavoMillimeterRectangle AbsoluteRectangle { get; set; } = new LantavoMillimeterRectangle();
        /// <summary>
        /// The Effective values are not copied by CopyContentFrom, so a copied area keeps its own.
        /// </summary>
        [DataMember] public LantavoMillimeterRectangle EffectiveAbsoluteRectangle { get; set; } = new LantavoMillimeterRectangle();
        [DataMember] public LantavoRelativeRectangle EffectiveRectangle { get; set; } = new LantavoRelativeRectangle(0, 0, 1, 1);
        [DataMember] public LantavoScalingPlacementSetting EffectiveScalingPlacement { get => _effectiveScalingPlacement; set => SetField(ref _effectiveScalingPlacement, value); }

        [DataMember] public LantavoPrintQualitySetting PrintQualitySetting { get => _printQualitySetting; set => SetField(ref _printQualitySetting, value); }
        [DataMember] public string PrintQualityPresetUserSid { get; set; }
        [DataMember] public LantavoPrintSetting PrintSetting { get; set; } = new LantavoPrintSetting();
        [DataMember] public LantavoHpglSetting HpglSetting { get; set; }
        [DataMember] public string HpglPresetUserSid { get; set; }
        [DataMember] public LantavoPsSetting PsSetting { get; set; }
        [DataMember] public string PsPresetUserSid { get; set; }
        [DataMember] public string ScalingPlacementPresetUserSid { get; set; }
        [DataMember] public LantavoScalingSetting ScalingSetting { get; set; } = new LantavoScalingSetting();
        [DataMember] public LantavoPlacementSetting PlacementSetting { get; set; } = new LantavoPlacementSetting();
        [DataMember] public LantavoPanelSetting PanelSetting { get; set; } = new LantavoPanelSetting();
        [DataMember] public LantavoStampSetting StampSetting { get; set; }
        [DataMember] public LantavoFinishing Finishing { get; set; }
        [DataMember] public LantavoTechnicalLabel TechnicalLabel { get; set; }
        [DataMember] public string TechnicalLabelPresetUserSid { get; set; }
        [DataMember] public LantavoMediaIdentifier MediaIdentifier { get; set; }
        [DataMember] public LantavoPrintModeIdentifier PrintModeIdentifier { get; set; } = new LantavoPrintModeIdentifier();
        [DataMember] public long TargetId { get => _targetId; set => SetField(ref _targetId, value); }

        /// <summary>The stamp of the area (-1 for none).</summary>
        public int StampId
        {
            // Returns -1 when there is no stamp setting, so reading this property never creates
            // one.
            get => StampSetting?.StampId ?? -1;
            set
            {
                // Because of this early return, setting -1 on an area without a stamp setting
                // creates nothing. Example: with StampSetting null, setting 7 creates a stamp
                // setting with StampId 7 and then raises the change.
                if (StampId == value) return;
                (StampSetting ??= new LantavoStampSetting()).StampId = value;
                OnPropertyChanged(nameof(StampId));
            }
        }

        /// <summary>
        /// After the media infos changed: takes the identifier (current version) the target's media infos
        /// now have for the area's media; unchanged when the media is not (or no longer) known.
        /// </summary>
        public void RestoreMediaIdentifier()
        {
            // Without a current identifier there is no media id to look for, so nothing changes.
            if (MediaIdentifier == null) return;
            // Every step of the chain is null-conditional, so missing providers or an unknown
            // target leave current null. The first subset whose identifier has the same MediaId is
            // taken.
            var current = Providers?.MediaInfoSubsetProvider?.GetMediaInfoSubsetsForTarget(TargetId)?
                .FirstOrDefault(x => x.Identifier != null && x.Identifier.MediaId == MediaIdentifier.MediaId);
            // When the provider already returns this same identifier object, no change is raised.
            if (current == null || ReferenceEquals(current.Identifier, MediaIdentifier)) return;
            MediaIdentifier = current.Identifier;
            // MediaIdentifier is an auto-property, so the change has to be raised here.
            OnPropertyChanged(nameof(MediaIdentifier));
        }
        [DataMember] public int RequestedFeederMediaSizeId { get; set; } = -1;
        [DataMember] public LantavoFeederType RequestedFeederType { get; set; }
        [DataMember] public bool IgnoreWastage { get; set; }

        /// <summary>
        /// The area on its page in millimeters (a new instance on each read, from the page size and
        /// <see cref="Rectangle"/>); empty without page detail.
        /// </summary>
        public LantavoMillimeterRectangle SourceRectangle
        {
            get
            {
                var size = JobPage?.PageDetail?.Size;
                // Without page detail, page size or Rectangle, an empty rectangle is returned.
                if (size == null || Rectangle == null) return new LantavoMillimeterRectangle();
                // Each relative value is scaled by the page size. Example: a page of 210 × 297
                // with Rectangle (0.5, 0, 0.5, 1) gives (105, 0, 105, 297).
                return new LantavoMillimeterRectangle(Rectangle.Left * size.Width, Rectangle.Top * size.Height, Rectangle.Width * size.Width, Rectangle.Height * size.Height);
            }
        }

        /// <summary>
        /// For a single area, the unitary areas are just the area itself.
        /// </summary>
        protected override IEnumerable<LantavoJobArea> UnitaryAreas => new[] { this };

        /// <summary>The effective colour mode of <paramref name="jobPage"/> (see the page extension).</summary>
        public static LantavoColorMode CalculateEffectiveColorMode(LantavoJobPage jobPage)
        {
            var pageDetail = jobPage?.PageDetail;
            var jobType = jobPage?.JobItem?.JobType;
            // Without file detail or job type the result is SameAsInput. Otherwise the page's
            // colour mode is resolved with the file type and with whether the job type includes
            // the Color flag.
            if (pageDetail?.FileDetail == null || jobType == null)
            {
                return LantavoColorMode.SameAsInput;
            }

            return pageDetail.ColorMode.CalculateEffectiveColorMode(pageDetail.FileDetail.FileType, jobType.Value.HasAny(LantavoJobTypes.Color));
        }

        /// <summary>The mirroring of the area (from its scaling).</summary>
        public LantavoMirroring Mirroring => ScalingSetting?.Mirroring ?? LantavoMirroring.None;

        /// <summary>As <see cref="LantavoJobItemHelperStatic.CalculateEffectiveScalingPlacement(LantavoJobArea, bool)"/>.</summary>
        public void CalculateEffectiveScalingPlacement2(bool enforce) => this.CalculateEffectiveScalingPlacement(enforce);

        /// <summary>The target of the area; null when unknown.</summary>
        public ILantavoTarget CalculateUnitaryTarget() => new[] { this }.CalculateUnitaryTarget(Providers?.TargetProvider);

        /// <summary>
        /// The result is materialized with ToList, so panels or objects added later do not appear
        /// in the list returned.
        /// </summary>
        public IEnumerable<LantavoJobObject> AllJobObjects() => JobPanels.SelectMany(p => p.JobObjects).ToList();

        /// <summary>Sets <see cref="Rectangle"/> to a copy of <paramref name="rectangle"/>.</summary>
        public void ApplyRelativeRectangle(LantavoRelativeRectangle rectangle)
        {
            // The rectangle is stored as a new copy, so later changes to the argument do not move
            // this area. Rectangle is an auto-property, so the next line raises the change itself.
            Rectangle = new LantavoRelativeRectangle(rectangle);
            OnPropertyChanged(nameof(Rectangle));
        }

        /// <summary>Copies the area settings of <paramref name="other"/> (not its panels).</summary>
        public void CopyContentFrom(LantavoJobArea other, LantavoCopyContentMode mode = LantavoCopyContentMode.All)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            // A null source setting stays null. Otherwise a copy constructor builds a new setting,
            // and the same applies to each setting below.
            PrintQualitySetting = other.PrintQualitySetting == null ? null : new LantavoPrintQualitySetting(other.PrintQualitySetting);
            PrintQualityPresetUserSid = other.PrintQualityPresetUserSid;
            PrintSetting = other.PrintSetting == null ? null : new LantavoPrintSetting(other.PrintSetting);
            HpglSetting = other.HpglSetting == null ? null : new LantavoHpglSetting(other.HpglSetting);
            HpglPresetUserSid = other.HpglPresetUserSid;
            PsSetting = other.PsSetting == null ? null : new LantavoPsSetting(other.PsSetting);
            PsPresetUserSid = other.PsPresetUserSid;
            ScalingSetting = other.ScalingSetting == null ? null : new LantavoScalingSetting(other.ScalingSetting);
            ScalingPlacementPresetUserSid = other.ScalingPlacementPresetUserSid;
            PlacementSetting = other.PlacementSetting == null ? null : new LantavoPlacementSetting(other.PlacementSetting);
            PanelSetting = other.PanelSetting == null ? null : new LantavoPanelSetting(other.PanelSetting);
            StampSetting = other.StampSetting == null ? null : new LantavoStampSetting(other.StampSetting);
            // These four values and the ids below are assigned directly, without a copy
            // constructor.
            Finishing = other.Finishing;
            TechnicalLabel = other.TechnicalLabel;
            TechnicalLabelPresetUserSid = other.TechnicalLabelPresetUserSid;
            MediaIdentifier = other.MediaIdentifier;
            PrintModeIdentifier = other.PrintModeIdentifier;
            TargetId = other.TargetId;
            RequestedFeederMediaSizeId = other.RequestedFeederMediaSizeId;
            RequestedFeederType = other.RequestedFeederType;
            IgnoreWastage = other.IgnoreWastage;
            // In Template mode the area keeps its own Rectangle, DisplayName and DisplayNumber and
            // takes only the settings. Panels, JobPage and the Effective values are not copied in
            // any mode.
            if (mode != LantavoCopyContentMode.Template)
            {
                Rectangle = new LantavoRelativeRectangle(other.Rectangle);
                DisplayName = other.DisplayName;
                DisplayNumber = other.DisplayNumber;
            }
        }
    }
}
