using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>A job: the root of the job tree, holding its files.</summary>
    [DataContract(IsReference = true)]
    public class LantavoJobItem : LantavoUnitaryJobPropertiesBase
    {
        private LantavoTrackableCollection<LantavoJobFile> _jobFiles;
        private LantavoPrintSetting _printSetting = new LantavoPrintSetting();
        private LantavoJobTypes _jobType;
        private string _jobTitle;
        private int _setCount = 1;

        [DataMember] public LantavoTrackableCollection<LantavoJobFile> JobFiles
        {
            get => _jobFiles ??= CreateChildren<LantavoJobFile>(f => f.JobItem = this);
            set { _jobFiles = value; OnPropertyChanged(nameof(JobFiles)); }
        }

        public override ILantavoJobCreationListItem Parent => null;
        public override IEnumerable<ILantavoJobCreationListItem> Children => JobFiles;

        [DataMember] public Guid JobKey { get; set; }
        [DataMember] public LantavoJobTypes JobType { get => _jobType; set => SetField(ref _jobType, value); }
        [DataMember] public bool IsVisible { get; set; }
        [DataMember] public string SessionId { get; set; }
        [DataMember] public string JobTitle { get => _jobTitle; set => SetField(ref _jobTitle, value); }
        [DataMember] public string JobOwner { get; set; }
        [DataMember] public int SetCount { get => _setCount; set => SetField(ref _setCount, value); }
        [DataMember] public bool SetCollate { get; set; }
        [DataMember] public LantavoPendingJobPriority JobPriority { get; set; }
        [DataMember] public bool DoPrintJobSeparator { get; set; }
        [DataMember] public bool DoPrintSetSeparator { get; set; }
        [DataMember] public LantavoSecurePrintingMode SecurePrintingMode { get; set; }
        [DataMember] public string SecurePrintingToken { get; set; }
        [DataMember] public LantavoAccountingSetting AccountingSetting { get; set; }
        [DataMember] public LantavoJobOrdering JobOrdering { get; set; }
        [DataMember] public bool ReverseImportOrder { get; set; }
        [DataMember] public LantavoMediaSizeGroup MediaSizeGroup { get; set; }
        [DataMember] public LantavoPrintSetting PrintSetting { get => _printSetting; set => SetField(ref _printSetting, value); }
        [DataMember] public LantavoCostTrackingData CostTrackingData { get; set; }
        [DataMember] public DateTime CreationTime { get; set; }
        [DataMember] public DateTime LastSubmittedAt { get; set; }
        /// <summary>The kind of client that created the job.</summary>
        [DataMember] public LantavoClientTypes JobCreatorType { get; set; }

        private LantavoTrackableCollection<LantavoJobPage> _jobPages;
        private int _excludedCount;

        /// <summary>
        /// All pages of the job in display order: the pages of its files and the placeholder pages of
        /// files still being prepared.
        /// </summary>
        [DataMember] public LantavoTrackableCollection<LantavoJobPage> JobPages
        {
            get => _jobPages ??= new LantavoTrackableCollection<LantavoJobPage>();
            set { _jobPages = value; OnPropertyChanged(nameof(JobPages)); }
        }

        /// <summary>Files left out when adding (filtered), counted over all calls.</summary>
        public int ExcludedCount { get => _excludedCount; set => SetField(ref _excludedCount, value); }

        /// <summary>The preparation of all files, combined.</summary>
        public LantavoPreparationStatuses PreparationStatus => JobFiles.Aggregate(LantavoPreparationStatuses.None, (s, f) => s | f.PreparationStatus);

        internal void RaisePreparationStatusChanged()
        {
            OnPropertyChanged(nameof(PreparationStatus));
            OnPropertyChanged(nameof(PreparationCount));
        }

        /// <summary>Sets <see cref="LantavoJobPage.OrderIndex"/> to the position of each page in <see cref="JobPages"/>.</summary>
        public void AdjustOrderIndexes()
        {
            for (var i = 0; i < JobPages.Count; i++)
            {
                JobPages[i].OrderIndex = i;
            }
        }

        /// <summary>Numbers files, pages, areas and panels from 1 in their order.</summary>
        public void AdjustDisplayNumbers()
        {
            var fileNumber = 0;
            foreach (var jobFile in JobFiles)
            {
                jobFile.DisplayNumber = ++fileNumber;
                var pageNumber = 0;
                foreach (var jobPage in jobFile.JobPages)
                {
                    jobPage.DisplayNumber = ++pageNumber;
                    var areaNumber = 0;
                    foreach (var jobArea in jobPage.JobAreas)
                    {
                        jobArea.DisplayNumber = ++areaNumber;
                        var panelNumber = 0;
                        foreach (var jobPanel in jobArea.JobPanels)
                        {
                            jobPanel.DisplayNumber = ++panelNumber;
                        }
                    }
                }
            }
        }

        /// <summary>Sets a job title when there is none: the display name of the first file.</summary>
        public void CalculateDefaultJobTitle()
        {
            if (string.IsNullOrWhiteSpace(JobTitle))
            {
                JobTitle = JobFiles.FirstOrDefault()?.DisplayName ?? string.Empty;
            }
        }

        protected override IEnumerable<LantavoJobArea> UnitaryAreas => AllJobAreas();

        /// <summary>Prepared files and all files, e.g. (3, 5).</summary>
        public Tuple<int, int> PreparationCount =>
            Tuple.Create(JobFiles.Count(f => f.PreparationStatus.HasFlag(LantavoPreparationStatuses.Finished)), JobFiles.Count);

        /// <summary>The validation checks of the job's pages (set by the job creator).</summary>
        public LantavoSimpleCheckCollection JobValidations { get; set; }

        /// <summary>Sets <see cref="ReverseImportOrder"/> and orders files and pages again.</summary>
        public void SetReverseJobOrder(bool reversed)
        {
            if (ReverseImportOrder == reversed) return;
            ReverseImportOrder = reversed;
            JobPages.ReverseCollection(true);
            Reorder();
            AdjustOrderIndexes();
        }

        public IEnumerable<LantavoJobPage> AllJobPages() => JobFiles.SelectMany(f => f.JobPages).ToList();
        public IEnumerable<LantavoJobArea> AllJobAreas() => JobFiles.SelectMany(f => f.AllJobAreas()).ToList();
        public IEnumerable<LantavoJobPanel> AllJobPanels() => JobFiles.SelectMany(f => f.AllJobPanels()).ToList();
        public IEnumerable<LantavoJobObject> AllJobObjects() => JobFiles.SelectMany(f => f.AllJobObjects()).ToList();

        /// <summary>
        /// Copies the job-level settings of <paramref name="other"/> (not its files). Accounting is
        /// skipped for <see cref="LantavoCopyContentMode.AllExceptAccounting"/>; the job type is kept
        /// when <paramref name="keepJobType"/> is set.
        /// </summary>
        public void CopyContentFrom(LantavoJobItem other)
            => CopyContentFrom(other, LantavoCopyContentMode.All);

        /// <summary>
        /// As <see cref="CopyContentFrom(LantavoJobItem, LantavoCopyContentMode, bool)"/>; with
        /// <paramref name="copyCreationTimestamp"/> the creation time is taken too, and a secure printing
        /// mode not among <paramref name="includedSecurePrintingModes"/> (when given) is not taken.
        /// </summary>
        public void CopyContentFrom(LantavoJobItem other, LantavoCopyContentMode mode, bool copyCreationTimestamp, IEnumerable<LantavoSecurePrintingMode> includedSecurePrintingModes = null)
        {
            var securePrintingMode = SecurePrintingMode;
            CopyContentFrom(other, mode);
            if (copyCreationTimestamp) CreationTime = other.CreationTime;
            if (includedSecurePrintingModes != null && !includedSecurePrintingModes.Contains(other.SecurePrintingMode))
            {
                SecurePrintingMode = securePrintingMode;
            }
        }

        public void CopyContentFrom(LantavoJobItem other, LantavoCopyContentMode mode, bool keepJobType = false)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            if (!keepJobType) JobType = other.JobType;
            if (mode != LantavoCopyContentMode.Template)
            {
                JobTitle = other.JobTitle;
                JobOwner = other.JobOwner;
                DisplayName = other.DisplayName;
            }
            IsVisible = other.IsVisible;
            SetCount = other.SetCount;
            SetCollate = other.SetCollate;
            JobPriority = other.JobPriority;
            DoPrintJobSeparator = other.DoPrintJobSeparator;
            DoPrintSetSeparator = other.DoPrintSetSeparator;
            SecurePrintingMode = other.SecurePrintingMode;
            SecurePrintingToken = other.SecurePrintingToken;
            JobOrdering = other.JobOrdering;
            ReverseImportOrder = other.ReverseImportOrder;
            MediaSizeGroup = other.MediaSizeGroup;
            if (other.PrintSetting != null) PrintSetting = new LantavoPrintSetting(other.PrintSetting);
            if (mode != LantavoCopyContentMode.AllExceptAccounting && other.AccountingSetting != null)
            {
                AccountingSetting = other.AccountingSetting;
            }
        }

        /// <summary>
        /// Orders the files as <see cref="JobOrdering"/> and <see cref="ReverseImportOrder"/> say and
        /// returns this job.
        /// </summary>
        public LantavoJobItem Reorder()
        {
            IEnumerable<LantavoJobFile> ordered = JobFiles.ToList();
            if (JobOrdering == LantavoJobOrdering.FileNameAndPageNumber)
            {
                ordered = ordered.OrderBy(f => f.DisplayName ?? string.Empty, StringComparer.OrdinalIgnoreCase);
            }
            if (ReverseImportOrder) ordered = ordered.Reverse();
            var list = ordered.ToList();
            for (var i = 0; i < list.Count; i++)
            {
                var current = JobFiles.IndexOf(list[i]);
                if (current != i) JobFiles.Move(current, i);
            }
            return this;
        }
    }
}
