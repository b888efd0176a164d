using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>A panel (tile) of a job area, holding the job objects (one per copy).</summary>
    [DataContract(IsReference = true)]
    public class LantavoJobPanel : LantavoUnitaryJobPropertiesBase
    {
        private LantavoTrackableCollection<LantavoJobObject> _jobObjects;
        private LantavoJobArea _jobArea;
        private int _copies = 1;

        [DataMember] public LantavoTrackableCollection<LantavoJobObject> JobObjects
        {
            get => _jobObjects ??= CreateChildren<LantavoJobObject>(o => o.JobPanel = this);
            set { _jobObjects = value; OnPropertyChanged(nameof(JobObjects)); }
        }

        [DataMember] public LantavoJobArea JobArea { get => _jobArea; set => SetField(ref _jobArea, value); }

        public override ILantavoJobCreationListItem Parent => JobArea;
        public override IEnumerable<ILantavoJobCreationListItem> Children => JobObjects;

        /// <summary>The panel relative to its area.</summary>
        [DataMember] public LantavoRelativeRectangle Rectangle { get; set; } = new LantavoRelativeRectangle(0, 0, 1, 1);
        /// <summary>The panel on the page in millimeters, after scaling.</summary>
        [DataMember] public LantavoMillimeterRectangle ScaledAbsoluteRectangle { get; set; } = new LantavoMillimeterRectangle();
        [DataMember] public int Copies { get => _copies; set => SetField(ref _copies, value); }

        protected override IEnumerable<LantavoJobArea> UnitaryAreas => JobArea == null ? Array.Empty<LantavoJobArea>() : new[] { JobArea };

        /// <summary>The panel as printed (after scaling and rotation) in millimeters.</summary>
        public LantavoMillimeterRectangle ScaledAbsoluteOutputRectangle
        {
            get
            {
                var rotation = JobArea?.EffectiveScalingPlacement?.OutputRotation ?? LantavoRotation.Rotation0;
                var quarterTurn = rotation == LantavoRotation.Rotation90 || rotation == LantavoRotation.Rotation270;
                var rectangle = ScaledAbsoluteRectangle;
                return quarterTurn
                    ? new LantavoMillimeterRectangle(rectangle.Top, rectangle.Left, rectangle.Height, rectangle.Width)
                    : new LantavoMillimeterRectangle(rectangle);
            }
        }

        /// <summary>
        /// Whether the host printer prints the panel whole: its output length (along the feed) is not
        /// beyond the maximum image length of the setting; true when there is no limit.
        /// </summary>
        public bool IsPrintable(LantavoHostPrinterSetting hostPrinterSetting)
        {
            var maximumLength = hostPrinterSetting?.MaximumImageLength ?? 0;
            return maximumLength <= 0 || ScaledAbsoluteOutputRectangle.Height <= maximumLength;
        }

        public void CopyContentFrom(LantavoJobPanel other, LantavoCopyContentMode mode = LantavoCopyContentMode.All)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            Copies = other.Copies;
            if (mode != LantavoCopyContentMode.Template)
            {
                Rectangle = new LantavoRelativeRectangle(other.Rectangle);
                DisplayName = other.DisplayName;
                DisplayNumber = other.DisplayNumber;
            }
        }
    }
}
