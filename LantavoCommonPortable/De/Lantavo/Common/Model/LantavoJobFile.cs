using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>A file of a job, holding its pages.</summary>
    [DataContract(IsReference = true)]
    public class LantavoJobFile : LantavoUnitaryJobPropertiesBase
    {
        private LantavoTrackableCollection<LantavoJobPage> _jobPages;
        private LantavoJobItem _jobItem;
        private LantavoFileDetail _fileDetail;

        [DataMember] public LantavoTrackableCollection<LantavoJobPage> JobPages
        {
            get => _jobPages ??= CreateChildren<LantavoJobPage>(p => p.JobFile = this);
            set { _jobPages = value; OnPropertyChanged(nameof(JobPages)); }
        }

        [DataMember] public LantavoJobItem JobItem
        {
            get => _jobItem;
            set
            {
                if (!SetField(ref _jobItem, value) || value == null) return;
                foreach (var jobPage in JobPages.Where(p => !value.JobPages.Contains(p)).ToList())
                {
                    value.JobPages.Add(jobPage);
                }
            }
        }

        private int _fileIndex;
        private LantavoPreparationStatuses _preparationStatus;
        private int _preparationProgress;

        /// <summary>The index of the file within its job (order of adding, renumbered before submission).</summary>
        [DataMember] public int FileIndex { get => _fileIndex; set => SetField(ref _fileIndex, value); }

        public LantavoPreparationStatuses PreparationStatus
        {
            get => _preparationStatus;
            set { if (SetField(ref _preparationStatus, value)) JobItem?.RaisePreparationStatusChanged(); }
        }

        /// <summary>Preparation progress in percent.</summary>
        public int PreparationProgress { get => _preparationProgress; set => SetField(ref _preparationProgress, value); }

        /// <summary>
        /// Marks the preparation finished (progress 100); false, and nothing changes, when the file
        /// failed (corrupt).
        /// </summary>
        public bool SetPreparationStatusFinished()
        {
            if (PreparationStatus.HasFlag(LantavoPreparationStatuses.Error_FileCorrupt)) return false;
            PreparationProgress = 100;
            PreparationStatus = LantavoPreparationStatuses.Finished;
            return true;
        }

        /// <summary>Sets the preparation from the file detail: finished when it is known, else none.</summary>
        public void AdjustPreparationProgressRelatedPropertiesFromFileDetail()
        {
            if (FileDetail != null)
            {
                SetPreparationStatusFinished();
            }
            else
            {
                PreparationProgress = 0;
                PreparationStatus = LantavoPreparationStatuses.None;
            }
        }

        /// <summary>
        /// Makes the placeholder page <paramref name="jobPage"/> a page of this file (at the page index of
        /// <paramref name="pageDetail"/> when given); it stays at its place in the job's page list.
        /// </summary>
        public void MergeJobPageIntoJobFile(LantavoJobPage jobPage, LantavoPageDetail pageDetail)
        {
            if (jobPage == null) throw new ArgumentNullException(nameof(jobPage));
            if (pageDetail != null) jobPage.PageIndex = pageDetail.PageIndex;
            jobPage.PlaceholderSetting = null;
            if (jobPage.JobFile != null && jobPage.JobFile != this) jobPage.JobFile.JobPages.Remove(jobPage);
            if (!JobPages.Contains(jobPage)) JobPages.Add(jobPage);
            jobPage.RefreshPageDetail();
        }

        /// <summary>
        /// Takes file name, fingerprint, detail and preparation of <paramref name="jobFile"/> (the file as prepared);
        /// its pages, when they are all the pages of its file detail (none for a file that cannot be read), take the
        /// place of this file's pages (the placeholder) in the job's page list.
        /// </summary>
        public void MergeJobFileIntoJobFile(LantavoJobFile jobFile)
        {
            if (jobFile == null) throw new ArgumentNullException(nameof(jobFile));
            OriginalFileName = jobFile.OriginalFileName ?? OriginalFileName;
            FileFingerprint = jobFile.FileFingerprint ?? FileFingerprint;
            FileDetail = jobFile.FileDetail ?? FileDetail;
            ScanSetting = jobFile.ScanSetting ?? ScanSetting;
            if (!string.IsNullOrEmpty(jobFile.DisplayName)) DisplayName = jobFile.DisplayName;
            if (jobFile.JobPages.Count == jobFile.FileDetail?.TotalNumberOfPages)
            {
                var place = JobItem?.JobPages.IndexOf(JobPages.FirstOrDefault()) ?? -1;
                foreach (var jobPage in JobPages.ToList())
                {
                    JobPages.Remove(jobPage);
                    JobItem?.JobPages.Remove(jobPage);
                }
                foreach (var jobPage in jobFile.JobPages.ToList())
                {
                    // In reverse import order each page goes before the one merged before it, as the placeholders do.
                    if (place >= 0) JobItem.JobPages.Insert(JobItem.ReverseImportOrder ? place : place++, jobPage);
                    MergeJobPageIntoJobFile(jobPage, null);
                }
            }
            foreach (var jobPage in JobPages)
            {
                jobPage.RefreshPageDetail();
            }
        }

        public override ILantavoJobCreationListItem Parent => JobItem;
        public override IEnumerable<ILantavoJobCreationListItem> Children => JobPages;

        [DataMember] public string OriginalFileName { get; set; }
        [DataMember] public string FileFingerprint { get; set; }
        [DataMember] public LantavoFileDetail FileDetail { get => _fileDetail; set => SetField(ref _fileDetail, value); }
        [DataMember] public LantavoScanSetting ScanSetting { get; set; }

        protected override IEnumerable<LantavoJobArea> UnitaryAreas => AllJobAreas();

        public IEnumerable<LantavoJobArea> AllJobAreas() => JobPages.SelectMany(p => p.JobAreas).ToList();
        public IEnumerable<LantavoJobPanel> AllJobPanels() => JobPages.SelectMany(p => p.AllJobPanels()).ToList();
        public IEnumerable<LantavoJobObject> AllJobObjects() => JobPages.SelectMany(p => p.AllJobObjects()).ToList();

        /// <summary>Copies the file-level settings of <paramref name="other"/> (not its pages).</summary>
        public void CopyContentFrom(LantavoJobFile other, LantavoCopyContentMode mode = LantavoCopyContentMode.All)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            if (other.ScanSetting != null)
            {
                ScanSetting ??= new LantavoScanSetting();
                ScanSetting.CopyContentFrom(other.ScanSetting);
            }
            if (mode != LantavoCopyContentMode.Template)
            {
                OriginalFileName = other.OriginalFileName;
                FileFingerprint = other.FileFingerprint;
                FileDetail = other.FileDetail;
                DisplayName = other.DisplayName;
            }
        }
    }
}
