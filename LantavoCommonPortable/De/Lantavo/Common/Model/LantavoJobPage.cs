using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>A page of a job file, holding its areas.</summary>
    [DataContract(IsReference = true)]
    public class LantavoJobPage : LantavoUnitaryJobPropertiesBase
    {
        private LantavoTrackableCollection<LantavoJobArea> _jobAreas;
        private LantavoJobFile _jobFile;
        private bool _isInkedArea;

        [DataMember] public LantavoTrackableCollection<LantavoJobArea> JobAreas
        {
            get => _jobAreas ??= CreateChildren<LantavoJobArea>(a => a.JobPage = this);
            set { _jobAreas = value; OnPropertyChanged(nameof(JobAreas)); }
        }

        [DataMember] public LantavoJobFile JobFile
        {
            get => _jobFile;
            set
            {
                if (!SetField(ref _jobFile, value)) return;
                OnPropertyChanged(nameof(JobItem));
                RefreshPageDetail();
                var jobItem = value?.JobItem;
                if (jobItem != null && !jobItem.JobPages.Contains(this)) jobItem.JobPages.Add(this);
            }
        }

        private int _orderIndex = -1;
        private LantavoJobPagePlaceholderSetting _placeholderSetting;

        /// <summary>Position of the page in the job's page list; -1 for a page not yet ordered.</summary>
        [DataMember] public int OrderIndex { get => _orderIndex; set => SetField(ref _orderIndex, value); }

        /// <summary>Set while the page stands for a file that is still being prepared.</summary>
        [DataMember] public LantavoJobPagePlaceholderSetting PlaceholderSetting
        {
            get => _placeholderSetting;
            set { if (SetField(ref _placeholderSetting, value)) OnPropertyChanged(nameof(IsPlaceholderItem)); }
        }

        public bool IsPlaceholderItem => PlaceholderSetting != null;

        /// <summary>Tells listeners that <see cref="PageDetail"/> may have changed (file detail arrived).</summary>
        public void RefreshPageDetail()
        {
            OnPropertyChanged(nameof(PageDetail));
            OnPropertyChanged(nameof(Dimension));
        }

        /// <summary>Takes the page settings of the template file's first page (areas by position).</summary>
        public void ApplyTemplateContentFrom(LantavoJobFile templateFile)
        {
            var templatePage = templateFile?.JobPages.FirstOrDefault();
            if (templatePage == null) return;
            CopyContentFrom(templatePage, LantavoCopyContentMode.Template);
            var templateArea = templatePage.JobAreas.FirstOrDefault();
            if (templateArea == null) return;
            foreach (var jobArea in JobAreas)
            {
                jobArea.CopyContentFrom(templateArea, LantavoCopyContentMode.Template);
            }
        }

        /// <summary>
        /// A page standing for the file at <paramref name="filePath"/> until it is prepared: one area with
        /// one panel and one object, named after the file.
        /// </summary>
        public static LantavoJobPage CreatePlaceholderJobPage(string filePath, PagePrefix pagePrefix, bool includeFilePlaceholderSetting, ILantavoProviders providers)
        {
            var jobPage = new LantavoJobPage
            {
                DisplayName = System.IO.Path.GetFileName(filePath ?? string.Empty),
                Title = pagePrefix + ":" + filePath,
                PlaceholderSetting = new LantavoJobPagePlaceholderSetting { FilePath = includeFilePlaceholderSetting ? filePath : null },
            };
            var jobArea = new LantavoJobArea { PrintQualitySetting = new LantavoPrintQualitySetting(), HpglSetting = new LantavoHpglSetting(), PsSetting = new LantavoPsSetting() };
            var jobPanel = new LantavoJobPanel();
            jobPanel.JobObjects.Add(LantavoJobItemHelperStatic.ConstructOneJobObject());
            jobArea.JobPanels.Add(jobPanel);
            jobPage.JobAreas.Add(jobArea);
            jobPage.SetProvidersRecursively(providers);
            return jobPage;
        }

        public LantavoJobItem JobItem => JobFile?.JobItem;

        public override ILantavoJobCreationListItem Parent => JobFile;
        public override IEnumerable<ILantavoJobCreationListItem> Children => JobAreas;

        [DataMember] public string Title { get; set; }
        [DataMember] public int PageIndex { get; set; }
        [DataMember] public bool IsInkedArea { get => _isInkedArea; set => SetField(ref _isInkedArea, value); }

        /// <summary>The detail of this page in the file detail of its file.</summary>
        public LantavoPageDetail PageDetail => JobFile?.FileDetail?.GetPageDetailByIndex(PageIndex);

        protected override IEnumerable<LantavoJobArea> UnitaryAreas => JobAreas;

        private string _missingLocalFonts;
        private bool _missingLocalFontsSeen;
        private string _simplePreviewPath;
        private string _thumbnailPath;

        /// <summary>Fonts of the page missing on this computer (names, comma separated); empty when none.</summary>
        public string MissingLocalFonts { get => _missingLocalFonts; set => SetField(ref _missingLocalFonts, value); }
        /// <summary>Whether the user has seen the missing-fonts warning.</summary>
        public bool MissingLocalFontsSeen { get => _missingLocalFontsSeen; set => SetField(ref _missingLocalFontsSeen, value); }
        /// <summary>Local path of the simple preview image; null while there is none.</summary>
        public string SimplePreviewPath
        {
            get => _simplePreviewPath;
            set { if (SetField(ref _simplePreviewPath, value)) OnPropertyChanged(nameof(IsSimplePreviewAvailable)); }
        }
        public bool IsSimplePreviewAvailable => !string.IsNullOrEmpty(SimplePreviewPath);
        public string ThumbnailPath { get => _thumbnailPath; set => SetField(ref _thumbnailPath, value); }
        /// <summary>The page size (from the page detail); null while unknown.</summary>
        public LantavoMillimeterSize Dimension => PageDetail?.Size;

        public IEnumerable<LantavoJobPanel> AllJobPanels() => JobAreas.SelectMany(a => a.JobPanels).ToList();
        public IEnumerable<LantavoJobObject> AllJobObjects() => JobAreas.SelectMany(a => a.AllJobObjects()).ToList();

        public void CopyContentFrom(LantavoJobPage other, LantavoCopyContentMode mode)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            IsInkedArea = other.IsInkedArea;
            if (mode != LantavoCopyContentMode.Template)
            {
                Title = other.Title;
                PageIndex = other.PageIndex;
                DisplayName = other.DisplayName;
                DisplayNumber = other.DisplayNumber;
            }
        }
    }
}
