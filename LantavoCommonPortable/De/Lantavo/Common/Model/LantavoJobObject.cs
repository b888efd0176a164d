/*
 * Models one printed copy of a panel and the state of its processing: status, waiting reason, set
 * and copy numbers, feeder media, cost data, rotation and finish time. It is a leaf of the job
 * tree, with its panel as parent and no children, and it reaches its unitary area through that
 * panel. CopyContentFrom transfers this per-copy state from another object, except in template
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>One print of a panel (a copy in a set), with its processing status.</summary>
    [DataContract(IsReference = true)]
    public class LantavoJobObject : LantavoUnitaryJobPropertiesBase
    {
        private LantavoJobPanel _jobPanel;
        private LantavoProcessingStatuses _status;
        private LantavoWaitingReasons _waitingReason;

        [DataMember] public LantavoJobPanel JobPanel { get => _jobPanel; set => SetField(ref _jobPanel, value); }

        public override ILantavoJobCreationListItem Parent => JobPanel;
        public override IEnumerable<ILantavoJobCreationListItem> Children => Enumerable.Empty<ILantavoJobCreationListItem>();

        [DataMember] public LantavoProcessingStatuses Status { get => _status; set => SetField(ref _status, value); }
        [DataMember] public LantavoWaitingReasons WaitingReason { get => _waitingReason; set => SetField(ref _waitingReason, value); }
        [DataMember] public int SetNumber { get; set; }
        [DataMember] public int CopyNumber { get; set; }
        [DataMember] public int UsedFeederMediaSizeId { get; set; } = -1;
        [DataMember] public LantavoCostTrackingData CostTrackingData { get; set; }
        [DataMember] public LantavoRotation EffectiveRotation { get; set; } = LantavoRotation.Rotation0;
        [DataMember] public DateTime? FinishedAt { get; set; }

        /// <summary>
        /// Yields at most one area, the panel's own. A missing panel, or a panel without an area,
        /// gives an empty sequence rather than a null entry.
        /// </summary>
        protected override IEnumerable<LantavoJobArea> UnitaryAreas => JobPanel?.JobArea == null ? Array.Empty<LantavoJobArea>() : new[] { JobPanel.JobArea };

        public void CopyContentFrom(LantavoJobObject other, LantavoCopyContentMode mode)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            // The null check runs first, so a null source throws even in template mode. A template
            // copy then returns with every field of this object left as it was.
            if (mode == LantavoCopyContentMode.Template) return;
            Status = other.Status;
            WaitingReason = other.WaitingReason;
            SetNumber = other.SetNumber;
            CopyNumber = other.CopyNumber;
            UsedFeederMediaSizeId = other.UsedFeederMediaSizeId;
            // The cost data instance is assigned, not duplicated, so afterwards both objects refer
            // to the same LantavoCostTrackingData.
            CostTrackingData = other.CostTrackingData;
            EffectiveRotation = other.EffectiveRotation;
            FinishedAt = other.FinishedAt;
        }
    }
}
