/*
 * Models the job tree that job monitors list, as a chain of nodes from job through file, page,
 * area and panel down to object leaves, all sharing one base class. Status, waiting reason,
 * completed count and progress are not stored. They are computed on each read by walking down to
 * the object leaves, and listeners hear of them only when RefreshUnitaryProperties is called.
 * After deserialization or a content copy, InitializeUnitaryProperties must run on each level to
 * set the child-to-parent references, because each level only sets its direct children. Template
 * list entries have their own id comparer and copy method.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Base of the job subsets: the reduced copy of a job tree that job monitors list (pending,
    /// history, stored jobs).
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class LantavoUnitaryJobSubsetPropertiesBase : LantavoParentChildrenBase<ILantavoJobMonitorListItem, ILantavoJobMonitorListItem>, ILantavoJobMonitorListItem
    {
        private string _displayName;

        /// <summary>
        /// Not a data member, so serialization does not carry it; it has to be set on the receiving
        /// side, for example through SetProvidersRecursively.
        /// </summary>
        public ILantavoProviders Providers { get; set; }

        [DataMember] public string DisplayName { get => _displayName; set => SetField(ref _displayName, value); }

        /// <summary>The statuses of all objects below this node, combined.</summary>
        public virtual LantavoProcessingStatuses UnitaryStatus =>
            Children.OfType<LantavoUnitaryJobSubsetPropertiesBase>().Aggregate(LantavoProcessingStatuses.Zero, (s, c) => s | c.UnitaryStatus);

        /// <summary>
        /// Builds on the bitwise OR of the child statuses above. For example, one object with
        /// PrintComplete and another with PrintCancelled give their panel a status with both flags
        /// set, and that combined value is passed to DisplayStatus.
        /// </summary>
        public LantavoProcessingStatuses UnitaryDisplayStatus => UnitaryStatus.DisplayStatus();

        /// <summary>The waiting reasons of all objects below this node, combined.</summary>
        public virtual LantavoWaitingReasons UnitaryWaitingReason =>
            Children.OfType<LantavoUnitaryJobSubsetPropertiesBase>().Aggregate(LantavoWaitingReasons.None, (s, c) => s | c.UnitaryWaitingReason);

        /// <summary>The objects below this node (itself for an object).</summary>
        public IEnumerable<LantavoJobObjectSubset> AllJobObjectSubsets() =>
            this is LantavoJobObjectSubset self
                ? new[] { self }
                : Children.OfType<LantavoUnitaryJobSubsetPropertiesBase>().SelectMany(c => c.AllJobObjectSubsets()).ToList();

        /// <summary>Completed (printed or cancelled) of all objects below; null without objects.</summary>
        public LantavoCompletedObjects UnitaryCompletedObjects
        {
            get
            {
                // Materialized once, so the two counts below come from a single walk of the tree.
                var objects = AllJobObjectSubsets().ToList();
                // An object counts as completed when its Status has any of the two flags. For
                // example, 4 objects of which 2 are PrintComplete and 1 is PrintCancelled give (3,
                // 4); a node without objects gives null instead of a zero count.
                return objects.Count == 0
                    ? null
                    : new LantavoCompletedObjects(objects.Count(o => o.Status.HasAny(LantavoProcessingStatuses.PrintComplete | LantavoProcessingStatuses.PrintCancelled)), objects.Count);
            }
        }

        /// <summary>Share of completed objects in percent; null without objects.</summary>
        public double? UnitaryOverallProgress
        {
            get
            {
                var completed = UnitaryCompletedObjects;
                // The 100.0 factor makes the division floating point. A non-null value is only
                // built when at least one object exists, so with 3 of 4 completed this yields
                // 75.0.
                return completed == null ? (double?)null : 100.0 * completed.Completed / completed.Total;
            }
        }

        /// <summary>
        /// Unlike DisplayName, these are plain auto-properties and raise no PropertyChanged when
        /// set.
        /// </summary>
        [DataMember] public LantavoMediaInfoSubset UnitaryMediaInfoSubset { get; set; }
        [DataMember] public LantavoMillimeterSize UnitaryNeededMediaSize { get; set; }
        [DataMember] public LantavoMillimeterSize UnitaryUsedMediaSize { get; set; }

        public void SetProvidersRecursively(ILantavoProviders providers) => LantavoJobDefinitionExtensions.SetProvidersRecursively(this, providers);

        /// <summary>Hooks the node to its children after it arrived (deserialized): sets their parent.</summary>
        public virtual void InitializeUnitaryProperties()
        {
        }

        /// <summary>Tells listeners that the unitary values (status, progress, …) may have changed.</summary>
        public void RefreshUnitaryProperties()
        {
            // The unitary values have no setters, so nothing else announces their changes. Only
            // this node is notified; parents and children have to be refreshed on their own.
            OnPropertyChanged(nameof(UnitaryStatus));
            OnPropertyChanged(nameof(UnitaryDisplayStatus));
            OnPropertyChanged(nameof(UnitaryWaitingReason));
            OnPropertyChanged(nameof(UnitaryCompletedObjects));
            OnPropertyChanged(nameof(UnitaryOverallProgress));
        }

        public void InitializeManuallyRecursively()
        {
            foreach (var child in Children.OfType<LantavoUnitaryJobSubsetPropertiesBase>())
            {
                child.InitializeManuallyRecursively();
            }
        }

        /// <summary>
        /// Gives the base class the names of the Parent and Children properties.
        /// </summary>
        protected override string ActualParentPropertyName => nameof(Parent);
        protected override string ActualChildrenPropertyName => nameof(Children);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the null-conditional call does nothing.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // An equal value leaves the field alone and raises no event; the return value tells
            // the caller whether anything changed.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Falls back to the runtime type name while DisplayName is null.
        /// </summary>
        public override string ToString() => DisplayName ?? GetType().Name;
    }

    /// <summary>A job as listed in the job monitors.</summary>
    [DataContract(IsReference = true)]
    public class LantavoJobItemSubset : LantavoUnitaryJobSubsetPropertiesBase
    {
        /// <summary>
        /// Compares jobs through their Id, so two separate instances that describe the same job
        /// match.
        /// </summary>
        public static readonly IEqualityComparer<LantavoJobItemSubset> IdComparer = new LantavoTransformationComparer<LantavoJobItemSubset, long>(x => x.Id);

        [DataMember] public long Id { get; set; }
        [DataMember] public Guid JobKey { get; set; }
        [DataMember] public LantavoJobTypes JobType { get; set; }
        [DataMember] public string JobTitle { get; set; }
        [DataMember] public string JobOwner { get; set; }
        [DataMember] public string UserSid { get; set; }
        [DataMember] public string AccountingProject { get; set; }
        [DataMember] public string AccountingDepartment { get; set; }
        [DataMember] public LantavoSecurePrintingMode SecurePrintingMode { get; set; }
        [DataMember] public int SetCount { get; set; }
        [DataMember] public DateTime CreationTime { get; set; }
        [DataMember] public DateTime? FinishedAt { get; set; }
        [DataMember] public long TargetId { get; set; }
        [DataMember] public LantavoClientTypes JobCreatorType { get; set; }

        /// <summary>The target of the job (resolved with the providers); null when unknown.</summary>
        public ILantavoTarget UnitaryTarget => Providers?.TargetProvider?.GetTargetById(TargetId);
        /// <summary>
        /// The initializer only applies to items created with new. DataContractSerializer creates
        /// objects without running constructors, so a deserialized item holds whatever the data
        /// contains.
        /// </summary>
        [DataMember] public ObservableCollection<LantavoJobFileSubset> JobFileSubsets { get; set; } = new ObservableCollection<LantavoJobFileSubset>();

        /// <summary>
        /// The job is the root of the tree and has no parent.
        /// </summary>
        public override ILantavoJobMonitorListItem Parent => null;
        public override IEnumerable<ILantavoJobMonitorListItem> Children => JobFileSubsets;

        /// <summary>
        /// At job level the status comes from GetStatuses, not from the child aggregation of the
        /// base class.
        /// </summary>
        public override LantavoProcessingStatuses UnitaryStatus => this.GetStatuses();

        /// <summary>Takes the content of <paramref name="other"/> when its state (status, progress, …) differs.</summary>
        public static void UpdaterIfNecessary(LantavoJobItemSubset current, LantavoJobItemSubset other)
        {
            // A missing side is ignored silently.
            if (current == null || other == null) return;
            // The order inside the callback matters: copy the content first, then point the copied
            // files back to this item, then notify listeners, so that handlers read a linked tree.
            current.UpdateIfNecessaryFrom(other, (c, o) =>
            {
                c.CopyContentFrom(o);
                c.InitializeUnitaryProperties();
                c.RefreshUnitaryProperties();
            });
        }

        public override void InitializeUnitaryProperties()
        {
            // Only the direct files are linked here; their pages and lower levels keep the
            // references they already have.
            foreach (var jobFile in JobFileSubsets) jobFile.JobItemSubset = this;
        }

        public void CopyContentFrom(LantavoJobItemSubset other)
        {
            // Unlike UpdaterIfNecessary, a null source throws here.
            if (other == null) throw new ArgumentNullException(nameof(other));
            Id = other.Id;
            JobKey = other.JobKey;
            JobType = other.JobType;
            JobTitle = other.JobTitle;
            JobOwner = other.JobOwner;
            UserSid = other.UserSid;
            AccountingProject = other.AccountingProject;
            AccountingDepartment = other.AccountingDepartment;
            SecurePrintingMode = other.SecurePrintingMode;
            SetCount = other.SetCount;
            CreationTime = other.CreationTime;
            FinishedAt = other.FinishedAt;
            TargetId = other.TargetId;
            JobCreatorType = other.JobCreatorType;
            DisplayName = other.DisplayName;
            // This assigns the reference, so both items now share one collection. The
            // InitializeUnitaryProperties call that follows in UpdaterIfNecessary re-points those
            // files to this item.
            JobFileSubsets = other.JobFileSubsets;
            // The collection reference was replaced, so Children is announced by hand; the
            // auto-properties above raise nothing.
            OnPropertyChanged(nameof(Children));
        }
    }

    [DataContract(IsReference = true)]
    public class LantavoJobFileSubset : LantavoUnitaryJobSubsetPropertiesBase
    {
        /// <summary>
        /// The back-reference to the parent job, set by the job's InitializeUnitaryProperties.
        /// </summary>
        [DataMember] public LantavoJobItemSubset JobItemSubset { get; set; }
        [DataMember] public LantavoProcessingStatuses ScanStatus { get; set; }
        [DataMember] public string OriginalFileName { get; set; }
        [DataMember] public ObservableCollection<LantavoJobPageSubset> JobPageSubsets { get; set; } = new ObservableCollection<LantavoJobPageSubset>();

        public override ILantavoJobMonitorListItem Parent => JobItemSubset;
        public override IEnumerable<ILantavoJobMonitorListItem> Children => JobPageSubsets;

        public override void InitializeUnitaryProperties()
        {
            // Links only the direct pages, in the same pattern as every level of the tree.
            foreach (var child in JobPageSubsets) child.JobFileSubset = this;
        }
    }

    [DataContract(IsReference = true)]
    public class LantavoJobPageSubset : LantavoUnitaryJobSubsetPropertiesBase
    {
        [DataMember] public LantavoJobFileSubset JobFileSubset { get; set; }
        [DataMember] public int PageIndex { get; set; }
        [DataMember] public ObservableCollection<LantavoJobAreaSubset> JobAreaSubsets { get; set; } = new ObservableCollection<LantavoJobAreaSubset>();

        public override ILantavoJobMonitorListItem Parent => JobFileSubset;
        public override IEnumerable<ILantavoJobMonitorListItem> Children => JobAreaSubsets;

        public override void InitializeUnitaryProperties()
        {
            foreach (var child in JobAreaSubsets) child.JobPageSubset = this;
        }
    }

    [DataContract(IsReference = true)]
    public class LantavoJobAreaSubset : LantavoUnitaryJobSubsetPropertiesBase
    {
        [DataMember] public LantavoJobPageSubset JobPageSubset { get; set; }
        [DataMember] public ObservableCollection<LantavoJobPanelSubset> JobPanelSubsets { get; set; } = new ObservableCollection<LantavoJobPanelSubset>();

        public override ILantavoJobMonitorListItem Parent => JobPageSubset;
        public override IEnumerable<ILantavoJobMonitorListItem> Children => JobPanelSubsets;

        public override void InitializeUnitaryProperties()
        {
            foreach (var child in JobPanelSubsets) child.JobAreaSubset = this;
        }
    }

    [DataContract(IsReference = true)]
    public class LantavoJobPanelSubset : LantavoUnitaryJobSubsetPropertiesBase
    {
        [DataMember] public LantavoJobAreaSubset JobAreaSubset { get; set; }
        [DataMember] public ObservableCollection<LantavoJobObjectSubset> JobObjectSubsets { get; set; } = new ObservableCollection<LantavoJobObjectSubset>();

        public override ILantavoJobMonitorListItem Parent => JobAreaSubset;
        public override IEnumerable<ILantavoJobMonitorListItem> Children => JobObjectSubsets;

        public override void InitializeUnitaryProperties()
        {
            foreach (var child in JobObjectSubsets) child.JobPanelSubset = this;
        }
    }

    [DataContract(IsReference = true)]
    public class LantavoJobObjectSubset : LantavoUnitaryJobSubsetPropertiesBase
    {
        /// <summary>
        /// The back-reference to the panel, set by
        /// LantavoJobPanelSubset.InitializeUnitaryProperties.
        /// </summary>
        [DataMember] public LantavoJobPanelSubset JobPanelSubset { get; set; }
        [DataMember] public LantavoProcessingStatuses Status { get; set; }
        [DataMember] public LantavoWaitingReasons WaitingReason { get; set; }

        public override ILantavoJobMonitorListItem Parent => JobPanelSubset;
        /// <summary>
        /// The leaf of the tree. With no children, the base class aggregation would give Zero and
        /// None, so the two overrides below return this object's own values.
        /// </summary>
        public override IEnumerable<ILantavoJobMonitorListItem> Children => Enumerable.Empty<ILantavoJobMonitorListItem>();

        public override LantavoProcessingStatuses UnitaryStatus => Status;
        public override LantavoWaitingReasons UnitaryWaitingReason => WaitingReason;
    }

    /// <summary>A job template: a job item flagged as template.</summary>
    [DataContract(IsReference = true)]
    public class LantavoJobTemplate
    {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public LantavoJobItem JobItem { get; set; }

        /// <summary>
        /// A template without a job item reports None.
        /// </summary>
        public LantavoJobTypes JobType => JobItem?.JobType ?? LantavoJobTypes.None;
    }

    /// <summary>A job template as listed for choosing.</summary>
    [DataContract(IsReference = true)]
    public class LantavoJobTemplateSubset : INotifyPropertyChanged
    {
        /// <summary>
        /// Compares template entries through their Guid Id.
        /// </summary>
        public static readonly IEqualityComparer<LantavoJobTemplateSubset> IdComparer = new LantavoTransformationComparer<LantavoJobTemplateSubset, Guid>(x => x.Id);

        private string _displayName;

        public LantavoJobTemplateSubset() { }

        public LantavoJobTemplateSubset(Guid id, string userSid, string displayName, LantavoTemplateType templateType)
        {
            Id = id;
            UserSid = userSid;
            // Assigned to the field directly, so construction raises no PropertyChanged.
            _displayName = displayName;
            TemplateType = templateType;
        }

        [DataMember] public LantavoTemplateType TemplateType { get; set; }
        [DataMember] public Guid Id { get; set; }
        /// <summary>
        /// The string != operator compares ordinally, and the event is raised only when the value
        /// really changes.
        /// </summary>
        [DataMember] public string DisplayName { get => _displayName; set { if (_displayName != value) { _displayName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayName))); } } }
        [DataMember] public LantavoJobTypes JobType { get; set; }
        [DataMember] public string UserSid { get; set; }

        /// <summary>A template of one user (not public).</summary>
        public bool IsPrivate => !string.IsNullOrEmpty(UserSid);

        /// <summary>
        /// Of the copied values only DisplayName raises PropertyChanged, and only when it differs;
        /// the other properties are plain auto-properties.
        /// </summary>
        public void CopyContentFrom(LantavoJobTemplateSubset other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            Id = other.Id;
            DisplayName = other.DisplayName;
            JobType = other.JobType;
            UserSid = other.UserSid;
            TemplateType = other.TemplateType;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString() => DisplayName;
    }
}
