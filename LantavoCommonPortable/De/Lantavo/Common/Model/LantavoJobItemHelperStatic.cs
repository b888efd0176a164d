using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Provides methods to conveniently manage LantavoJobItem instances.
    /// </summary>
    /// <remarks>
    /// Renamed from LantavoJobItemHelper to LantavoJobItemHelperStatic, because there is already a 
    /// LantavoJobItemHelper (besides GlobalizationResources) in "LantavoPrintService.cs".
    /// </remarks>
    public static partial class LantavoJobItemHelperStatic
    {
        #region Public constants

        /// <summary>
        /// ColorMode that is used by default, when monochrome vector data are prepared.
        /// The ColorMode of the actual target printer is not relevant, because the
        /// generated data get transformed by the pen tables later. Thus the pen tables
        /// implicitly define the ColorMode that is generated.
        /// </summary>
        public const LantavoColorMode ColorModeForMonochromeVector = LantavoColorMode.Grayscale;

        #endregion // Public constants

        #region Public methods

        /// <summary>
        /// Creates an empty LantavoJob instance and fills it with some default values.
        /// </summary>
        /// <returns>new instance</returns>
        public static LantavoJobItem CreateJobItemStructure()
        {
            var result = new LantavoJobItem();

            result.IsVisible = true;
            // SessionId uses a fixed pattern with the invariant culture, so the text looks the
            // same whatever the machine's regional settings are. It holds no year, so it is not
            // unique across days.
            result.SessionId = DateTime.Now.ToString("dd.MM. HH:mm:ss.ffff", 
                                                         CultureInfo.InvariantCulture);
            result.JobTitle = String.Empty;
            result.JobOwner = String.Empty;
            result.DisplayName = String.Empty;
            result.SetCount = 1;
            result.SetCollate = false;
            result.JobPriority = LantavoPendingJobPriority.Normal;
            result.DoPrintJobSeparator = false;
            result.DoPrintSetSeparator = false;
            result.SecurePrintingMode = LantavoSecurePrintingMode.NoSecurePrinting;
            result.SecurePrintingToken = String.Empty;
            result.AccountingSetting = new LantavoAccountingSetting();
            // A UserSid of "-1" is set as the default on every new structure.
            result.AccountingSetting.UserSid = "-1";
            result.JobOrdering = LantavoJobOrdering.FileNameAndPageNumber;
            result.ReverseImportOrder = false;
			result.MediaSizeGroup = LantavoMediaSizeGroup.Standard;
			// PrintSetting is not assigned here, so this line relies on the LantavoJobItem
			// constructor creating it.
			result.PrintSetting.NestingMode = LantavoNestMode.ShapeNestWithRotatedItems;

            return result;
        }

        /// <summary>
        /// Creates a new base for a job structure from an existing previous job.
        /// </summary>
        /// <param name="originalJobItem">previous job</param>
        /// <param name="onlyNotPrintedItems">if true, only a job with printed or cancelled elements is rebuilt</param>
        public static LantavoJobItem CreateJobItemStructureFromExisting(LantavoJobItem originalJobItem, 
                                                                     bool onlyNotPrintedItems)
        {
            if (originalJobItem == null) { throw new ArgumentNullException("originalJobItem"); }
            //
            var newJobItem = CreateJobItemStructure();
            // Content is copied before any files are added, so the new job starts with all
            // job-level settings of the original and an empty file list.
            newJobItem.CopyContentFrom(originalJobItem, LantavoCopyContentMode.All);

            if (onlyNotPrintedItems)
            {
                // The selective rebuild only happens when some part of the job was printed or
                // cancelled. Otherwise the result is just the copied job-level content with no
                // files.
                if ((originalJobItem.GetStatuses() & (LantavoProcessingStatuses.PrintComplete |
                                                      LantavoProcessingStatuses.PrintCancelled)) != 0)
                { 
                    var setCount = 0;
                    foreach (var originalJobFile in originalJobItem.JobFiles)
                    {
                        var newJobFile = CreateJobFileStructure(originalJobFile);
                        newJobItem.JobFiles.Add(newJobFile);

                        if (!newJobItem.SetCollate)
                        {
                            foreach (var originalJobPage in originalJobFile.JobPages)
                            {
                                var originalJobObjects = originalJobPage.AllJobObjects();
                                var numberCompletelyPrintedJobObjects = 
                                    originalJobObjects.Count(jo => jo.Status.HasAny(
                                                          LantavoProcessingStatuses.PrintComplete |
                                                          LantavoProcessingStatuses.PrintCancelled));
                                // divide into sets
                                int numberOfCompletedSets;
                                if (originalJobObjects.Any())
                                {
                                    // A panel with zero copies makes both the modulo and the
                                    // division below throw DivideByZeroException.
                                    var setCountTemplate = originalJobObjects.First().JobPanel.Copies;
                                    // Copies of the first object's panel serve as the objects per
                                    // set, and the set count is rounded up. Example: 7 printed or
                                    // cancelled objects with 3 copies gives 7 / 3 = 2 with
                                    // remainder 1, so 3 sets. A partially printed set counts as a
                                    // completed set.
                                    numberOfCompletedSets =
                                        numberCompletelyPrintedJobObjects % setCountTemplate == 0 
                                        ? numberCompletelyPrintedJobObjects / setCountTemplate
                                        : (numberCompletelyPrintedJobObjects / setCountTemplate) + 1;
                                }
                                else
                                {
                                    numberOfCompletedSets = 0;
                                }
                                // find max value across all pages
                                setCount = Math.Max(setCount, numberOfCompletedSets);

                                // Objects of a page with nothing printed or cancelled are marked
                                // for vector calculation again. Pages are matched by position, so
                                // this relies on the new file having the same page order as the
                                // original.
                                if (numberCompletelyPrintedJobObjects == 0)
                                {
                                    // The page is found by IndexOf on the original list, which
                                    // returns the first equal page. ToList takes a snapshot so the
                                    // status changes do not alter the enumerated sequence.
                                    foreach (var newJobObject in newJobFile.JobPages[originalJobFile.JobPages
                                                                                     .IndexOf(originalJobPage)]
                                                                          .AllJobObjects()
                                                                          .ToList())
                                    {
                                        newJobObject.Status = LantavoProcessingStatuses.PendingVectorCalculation;
                                    }
                                }
                            }
                        }
                    }
                    // directly filling job also fills counters (but not with page/panel/object info)
                    ConsolidateJobObjects(newJobItem, originalJobItem);
                    FillJobItem(newJobItem, originalJobItem, false); 
                    if (!newJobItem.SetCollate)
                    {
                        // With collation off, SetCount is the per-page maximum worked out above.
                        // It is zero when no page has printed or cancelled objects.
                        newJobItem.SetCount = setCount;             
                    }
                    else
                    {
                        // With collation on, SetCount is the number of distinct set numbers among
                        // printed or cancelled objects, counted across the whole job.
                        newJobItem.SetCount = 
                            originalJobItem.AllJobObjects()
                                                .Where(jo => jo.Status.HasAny(LantavoProcessingStatuses.PrintComplete |
                                                                               LantavoProcessingStatuses.PrintCancelled))
                                                .Select(jo => jo.SetNumber)
                                                .Distinct()
                                                .Count();
                    }
                }
            }
            else
            {
                foreach (var originalFile in originalJobItem.JobFiles)
                {
                    var newJobFile = CreateJobFileStructure(originalFile);
                    newJobItem.JobFiles.Add(newJobFile);
                }
                // directly filling job also fills counters (but not with page/panel/object info)
                ConsolidateJobObjects(newJobItem, originalJobItem);
                FillJobItem(newJobItem, originalJobItem, false);
            }

            // Reorder is applied to both branches, so callers get the structure in the job's
            // configured order.
            return newJobItem.Reorder();
        }

        /// <summary>
        /// Creates a new instance of LantavoJobFile and fills it with template information.
        /// </summary>
        /// <param name="jobFile">template</param>
        /// <param name="providers">providers that are set recursively on the new file</param>
        /// <returns></returns>
        public static LantavoJobFile CreateJobFileStructureWithInitialization(LantavoJobFile jobFile, ILantavoProviders providers) 
        {
            if (jobFile == null) { throw new ArgumentNullException("jobFile"); }
            if (providers == null) { throw new ArgumentNullException("providers"); }
            //
            LantavoJobFile lantavoJobFile = CreateJobFileStructure(jobFile.FileDetail, jobFile.OriginalFileName, jobFile);
            // Providers must be set before InitializeManuallyRecursively, which runs on the
            // already attached tree.
            lantavoJobFile.SetProvidersRecursively(providers);
            lantavoJobFile.InitializeManuallyRecursively();
            return lantavoJobFile;
        }

        /// <summary>
        /// Creates a new instance of LantavoJobFile and fills it with template information.
        /// </summary>
        /// <param name="jobFile">template</param>
        public static LantavoJobFile CreateJobFileStructure(LantavoJobFile jobFile)
        {
            if (jobFile == null) { throw new ArgumentNullException("jobFile"); }
            //
            return CreateJobFileStructure(jobFile.FileDetail, jobFile.OriginalFileName, jobFile);
        }

        /// <summary>
        /// Creates a new instance of LantavoJobFile and fills it with template information.
        /// </summary>
        /// <param name="fileDetail">analyzed file details with the pages of the file</param>
        /// <param name="filePath">Provide this here instead of inside the template!</param>
        /// <param name="templateFile">template</param>
        /// <returns></returns>
        public static LantavoJobFile CreateJobFileStructure(LantavoFileDetail fileDetail, string filePath, LantavoJobFile templateFile)
        {
            if (templateFile == null) { throw new ArgumentNullException("templateFile"); }

            LantavoJobFile result = new LantavoJobFile();

            // apply file infos
            if (filePath != null)
            {
                result.OriginalFileName = filePath;
                result.DisplayName = System.IO.Path.GetFileName(filePath);
            }
            else
            {
                // don't overwrite with templates original filePath, 
                // but don't leave as null
                result.DisplayName = string.Empty;
                LantavoTracer.TraceWarning("'filePath' is null. Does not get applied to 'jobFile.OriginalFileName'.");
                // A new LantavoJobFile may already set OriginalFileName in its constructor, so
                // this only replaces a null value.
                if (result.OriginalFileName == null)
                {
                    result.OriginalFileName = string.Empty;
                    LantavoTracer.TraceWarning("'jobFile.OriginalFileName' is null. Set to String.Empty now.");
                }
            }

            // master destination for job page infos...
            FillJobFile(result, templateFile, true);

            if (fileDetail == null)
            {
                result.FileDetail = null;
                result.FileFingerprint = String.Empty;
            }
            else
            {
                // apply an existing/known fileDetail instance
                result.FileDetail = fileDetail;
                result.FileFingerprint = fileDetail.FileFingerprint;

                if (fileDetail.PageDetails != null)
                {
                    // avoid concurrency problems during enumeration, if file gets analyzed while adding
                    lock (fileDetail.PageDetails)
                    {
                        // detect all found pages...
                        var sourcePageIndices = fileDetail.PageDetails.Select(x => x.PageIndex).Distinct().ToList();
                        foreach (int pageIndex in sourcePageIndices)
                        {
                            var sourcePage = fileDetail.PageDetails.First(x => x.PageIndex == pageIndex);
                            // get according template page or the first one we have...
                            LantavoJobPage templatePage = templateFile.JobPages.FirstOrDefault(y => y.PageIndex == pageIndex)
                                                   ?? templateFile.JobPages.First();
                            LantavoJobPage lantavoJobPage = CreateJobPageStructure(sourcePage, templatePage);
                            result.JobPages.Add(lantavoJobPage);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Initializes a new instance of LantavoJobPage with content from LantavoPageDetail.
        /// </summary>
        /// <param name="pageDetail">source page</param>
        /// <param name="templatePage">additional template page with infos </param>
        /// <returns>new filled instance</returns>
        public static LantavoJobPage CreateJobPageStructure(LantavoPageDetail pageDetail, LantavoJobPage templatePage)
        {
            if (pageDetail == null) { throw new ArgumentNullException("pageDetail"); }
            if (templatePage == null) { throw new ArgumentNullException("templatePage"); }
            //
            LantavoJobPage jobPage = new LantavoJobPage { Title = pageDetail.Title, PageIndex = pageDetail.PageIndex };
            // PageIndex is zero based and DisplayNumber is one based: page index 0 shows as "Page
            // 1".
            jobPage.DisplayNumber = jobPage.PageIndex + 1;
            jobPage.DisplayName = "Page {0}".InvariantFormat(jobPage.DisplayNumber);

            jobPage.IsInkedArea = templatePage.IsInkedArea;

            var jobArea = new LantavoJobArea
            {
                HpglSetting = new LantavoHpglSetting(),
                PsSetting = new LantavoPsSetting(),
                PrintQualitySetting = new LantavoPrintQualitySetting()
            };
            // create local custom filters
            jobArea.PrintQualitySetting.CreateFilters();
            jobArea.PrintQualitySetting.ClearCalculatedAdaptiveValues();

            // Only the first area of the template page is used. A template page without areas
            // throws here.
            var templateArea = templatePage.JobAreas.First();

            // add all panel templates
            foreach (LantavoJobPanel templatePanel in templateArea.JobPanels)
            {
                var jobPanel = new LantavoJobPanel();
                jobArea.JobPanels.Add(jobPanel);
                // initialize all job objects for it
                var templateJobObject = ConstructOneJobObject();
                jobPanel.JobObjects.Add(templateJobObject);
            }
            // copy templates as far as available...
            FillJobArea(jobArea, templateArea, true);

            // NOTE:
            // jobArea sizes and position values will be calculated well later, after all sizes are know.
            // fill in high level data
            jobArea.DisplayNumber = 1;
            jobArea.DisplayName = "Area {0}".InvariantFormat(jobArea.DisplayNumber);
            // The area covers the whole page in relative coordinates, from 0,0 with size 1x1.
            jobArea.Rectangle.Position.Left = 0.0;
            jobArea.Rectangle.Position.Top = 0.0;
            jobArea.Rectangle.Size.Width = 1.0;
            jobArea.Rectangle.Size.Height = 1.0;

            // number all panels
            for (int templatePanelId = 0; templatePanelId < jobArea.JobPanels.Count; templatePanelId++)
            {
                var jobPanel = jobArea.JobPanels[templatePanelId];
                jobPanel.DisplayNumber = templatePanelId + 1;
                jobPanel.DisplayName = "Panel {0}".InvariantFormat(jobPanel.DisplayNumber);
            }
            //
            jobPage.JobAreas.Add(jobArea);

            return jobPage;
        }

        /// <summary>
        /// Contructs a job object that is on initial mode.
        /// </summary>
        /// <returns>crated element</returns>
        public static LantavoJobObject ConstructOneJobObject()
        {
            return new LantavoJobObject
            {
                Status = LantavoProcessingStatuses.Initial,
                UsedFeederMediaSizeId = -1,
                CostTrackingData = new LantavoCostTrackingData { LastPrintedAt = DateTime.Now }
            };
        }

        /// <summary>
        /// Update the template with the same settings from a group.
        /// </summary>
        /// <param name="templateJobItem">template</param>
        /// <param name="referenceJobItem">reference job</param>
        /// <param name="referenceJobFile">source file- if null, it is the file of the source page</param>
        /// <param name="referenceJobPage">source page - if null, it is the first page of referenceJobItem</param>
        public static void UpdateJobTemplateFromJobItem(LantavoJobItem templateJobItem,
                        LantavoJobItem referenceJobItem, LantavoJobFile referenceJobFile, LantavoJobPage referenceJobPage)
        {
            // sanity checking
            LantavoJobItem templateJob = templateJobItem;
            if (templateJob == null) { throw new ArgumentNullException("templateJobItem"); }
            //
            LantavoJobFile templateFile = (templateJob.JobFiles.Count == 1)
                                                ? templateJob.JobFiles.First() : null;
            if (templateFile == null) 
            { 
                throw new ArgumentException("No or more than one target JobFile.", "templateJobItem"); 
            }
            //
            LantavoJobPage templatePage = (templateFile.JobPages.Count == 1)
                                                ? templateFile.JobPages.First() : null;
            if (templatePage == null) 
            { 
                throw new ArgumentException("No or more than one target JobPage.", "templateJobItem");
            }
            //
            if (!templateJob.JobType.HasFlag(LantavoJobTypes.Template))
            {
                throw new ArgumentException("Missing Template-flag in target JobItem.", "templateJobItem");
            }
            //
            LantavoJobItem referenceJob = referenceJobItem;
            if (referenceJob == null) { throw new ArgumentNullException("referenceJobItem"); }
            //
            LantavoJobPage referencePage =
                                referenceJobPage ?? referenceJob.JobPages.FirstOrDefault() ??
                                referenceJob.AllJobPages().FirstOrDefault();
            if (referencePage == null) { throw new ArgumentException("No source JobPage.", "referenceJobItem"); }
            //
            LantavoJobFile referenceFile = referenceJobFile ?? referencePage.JobFile;
            if (referenceFile == null) 
            { 
                throw new ArgumentException("No source JobFile.", 
                                        (referenceJobPage != null) ? "referenceJobPage" : "referenceJobItem"); 
            }

            // start with fresh properties
            templateJob.CopyContentFrom(referenceJob, LantavoCopyContentMode.AllExceptAccounting, true);

            // overwrite with device independent scan parameters from reference file
            if (referenceFile.ScanSetting != null)
            {
                // Scan settings are copied into the existing instance when one exists, otherwise
                // into a new one.
                templateFile.ScanSetting = templateFile.ScanSetting ?? new LantavoScanSetting();
                templateFile.ScanSetting.CopyContentFrom(referenceFile.ScanSetting);

                // A non-empty FileNameForTemplate takes precedence over the copied FileName.
                if (!String.IsNullOrEmpty(referenceFile.ScanSetting.FileNameForTemplate))
                {
                    templateFile.ScanSetting.FileName = referenceFile.ScanSetting.FileNameForTemplate;
                }
            }
     
            // use source page for most information
            FillJobPage(templatePage, referencePage, true);

            // Statuses are reset last so the copied statuses from the reference do not survive.
            AdjustStatuses(templateJob);
        }

        /// <summary>
        /// Updates the JobProperties of a LantavoJob with JobTemplates of a template LantavoJob. The method
        /// uses the existing JobFiles, JobPages, JobAreas, JobPanels and JobObjects of the target
        /// and fills each of them from the first element of the template on the same level.
        /// </summary>
        /// <param name="targetJobItem">Job, that receives the template values.</param>
        /// <param name="sourceJobItem">Job template, that contains the template values.</param>
        public static void FillJobItemFromJobTemplate(LantavoJobItem targetJobItem, LantavoJobItem sourceJobItem)
        {
            // sanity checking
            if (targetJobItem == null) { throw new ArgumentNullException("targetJobItem"); }
            if (sourceJobItem == null) { throw new ArgumentNullException("sourceJobItem"); }
            if (!sourceJobItem.JobType.HasFlag(LantavoJobTypes.Template))
            {
                throw new ArgumentException("Missing Template-flag in source JobItem.", "sourceJobItem");
            }
            // Start the optimistic case: all pages will get a job.
            FillJobItem(targetJobItem, sourceJobItem, true);
            // Correct optimism: some pages will be empty.
            AdjustStatuses(targetJobItem);
        }

        #endregion // Public methods

        #region Private methods

        private static void AdjustStatuses(LantavoJobItem targetJobItem)
        {
            // Every status except the two pending ones is set to Initial. Objects already queued
            // for preview or vector calculation keep their state.
            targetJobItem.SetStatuses(LantavoProcessingStatuses.Initial, status =>
                status != LantavoProcessingStatuses.PendingPreviewRenderAvailabilityDefault &&
                status != LantavoProcessingStatuses.PendingVectorCalculation);
        }

        private static void FillJobItem(LantavoJobItem targetJobItem, LantavoJobItem sourceJobItem, bool sourceIsTemplate)
        {
            targetJobItem.CopyContentFrom(sourceJobItem, (sourceIsTemplate) ? LantavoCopyContentMode.Template : LantavoCopyContentMode.All, sourceIsTemplate);
            // copy heriarchically
            FillCollection(targetJobItem.JobFiles, sourceJobItem.JobFiles, sourceIsTemplate, FillJobFile);
        }

        private static void FillJobFile(LantavoJobFile targetJobFile, LantavoJobFile sourceJobFile, bool sourceIsTemplate)
        {
            targetJobFile.CopyContentFrom(sourceJobFile, (sourceIsTemplate) ? LantavoCopyContentMode.Template : LantavoCopyContentMode.All);
            FillCollection(targetJobFile.JobPages, sourceJobFile.JobPages, sourceIsTemplate, FillJobPage);
        }

        private static void FillJobPage(LantavoJobPage targetJobPage, LantavoJobPage sourceJobPage, bool sourceIsTemplate)
        {
            targetJobPage.CopyContentFrom(sourceJobPage, (sourceIsTemplate) ? LantavoCopyContentMode.Template : LantavoCopyContentMode.All);
            FillCollection(targetJobPage.JobAreas, sourceJobPage.JobAreas, sourceIsTemplate, FillJobArea);
        }

        private static void FillJobArea(LantavoJobArea targetJobArea, LantavoJobArea sourceJobArea, bool sourceIsTemplate)
        {
            targetJobArea.CopyContentFrom(sourceJobArea, (sourceIsTemplate) ? LantavoCopyContentMode.Template : LantavoCopyContentMode.All);
            // Absolute and effective geometry is only copied in full mode. A template's geometry
            // is specific to its own page size.
            if (!sourceIsTemplate)
            {
                targetJobArea.AbsoluteRectangle.CopyContent(sourceJobArea.AbsoluteRectangle);
                targetJobArea.EffectiveScalingPlacement.CopyContent(sourceJobArea.EffectiveScalingPlacement);
                targetJobArea.EffectiveAbsoluteRectangle.CopyContent(sourceJobArea.EffectiveAbsoluteRectangle);
            }
            // copy heriarchically
            FillCollection(targetJobArea.JobPanels, sourceJobArea.JobPanels, sourceIsTemplate, FillJobPanel);
        }

        private static void FillJobPanel(LantavoJobPanel targetJobPanel, LantavoJobPanel sourceJobPanel, bool sourceIsTemplate)
        {
            targetJobPanel.CopyContentFrom(sourceJobPanel, (sourceIsTemplate) ? LantavoCopyContentMode.Template : LantavoCopyContentMode.All);
            // copy heriarchically
            FillCollection(targetJobPanel.JobObjects, sourceJobPanel.JobObjects, sourceIsTemplate, FillJobObject);
        }

        private static void FillJobObject(LantavoJobObject targetJobObject, LantavoJobObject sourceJobObject, bool sourceIsTemplate)
        {
            targetJobObject.CopyContentFrom(sourceJobObject, (sourceIsTemplate) ? LantavoCopyContentMode.Template : LantavoCopyContentMode.All);
        }

        private static void FillCollection<T>(LantavoTrackableCollection<T> targetCollection, 
                                               LantavoTrackableCollection<T> sourceCollection, 
                                               bool sourceIsTemplate, Action<T, T, bool> fillElement)
        {
            // In full mode elements are paired by index, and surplus elements on either side are
            // left untouched after the error is logged.
            if (!sourceIsTemplate)
            {
                if (targetCollection.Count != sourceCollection.Count)
                {
                    LantavoTracer.TraceError("There are {1} targets but {2} sources of type {0}.",
                                             typeof(T).Name, targetCollection.Count, sourceCollection.Count);
                }
				// With 3 targets and 2 sources, the first two targets are filled and the third
				// keeps its current content.
				int count = Math.Min(targetCollection.Count, sourceCollection.Count);
				for (int i = 0; i < count; i++)
				{
					fillElement(targetCollection[i], sourceCollection[i], false);
				}
            }
            else
            {
                // In template mode every target is filled from source element 0. An empty source
                // list leaves the targets unchanged.
                if (sourceCollection.Any())
                {
                    foreach (T target in targetCollection) { fillElement(target, sourceCollection[0], true); }
                }
                else
                {
                    LantavoTracer.TraceError("There is no template of type {0}.", typeof(T).Name);
                }
            }
        }

        /// <summary>
        /// Create new jobObjects from sample, with specifically selected set and copy count.
        /// </summary>
        /// <param name="sampleJobObject">element to clone</param>
        /// <param name="copyCount">number of copies to fill in</param>
        /// <param name="setCount">number of sets to fill in</param>
        /// <returns>new list of job objects</returns>
        public static List<LantavoJobObject> CreateNewJobObjects(LantavoJobObject sampleJobObject, int copyCount, int setCount) 
        {
            if (sampleJobObject == null) { throw new ArgumentNullException("sampleJobObject"); }
            // A callback that always returns true creates every pair: copyCount times setCount
            // objects, numbered from 0.
            return CreateNewJobObjects(sampleJobObject, copyCount, setCount, (copyNumber, setNumber) => true);
        }

        /// <summary>
        /// Control the details of the panels definition following the settings of an LantavoJob.
        /// </summary>
        /// <param name="jobItem">Add panels for this item and all hierarchically depening elements.</param>
        /// <param name="targetProvider">Printer, receiving the job.</param>
        /// <param name="callInitializeManually">If true InitializeManually is called for every created JobPanel (inside ConsolidateJobPanels). LantavoClient should call this initially with 'true'.</param>
        public static void ConsolidateJobPanels(LantavoJobItem jobItem, ILantavoTargetProvider targetProvider, bool callInitializeManually)
        {
            if (jobItem == null) { return; }
            foreach (LantavoJobFile jobFile in jobItem.JobFiles) 
            { 
                ConsolidateJobPanels(jobFile, targetProvider, callInitializeManually); 
            }
        }

        /// <summary>
        /// Control the details of the panels definition following the settings of an LantavoJob.
        /// </summary>
        /// <param name="jobFile">Add panels for this file and all hierarchically depening elements.</param>
        /// <param name="targetProvider">Printer, receiving the job.</param>
        /// <param name="callInitializeManually">If true InitializeManually is called for every created JobPanel (inside ConsolidateJobPanels). LantavoClient should call this initially with 'true'.</param>
        public static void ConsolidateJobPanels(LantavoJobFile jobFile, ILantavoTargetProvider targetProvider, bool callInitializeManually)
        {
            if (jobFile == null) { return; }
            foreach (LantavoJobPage jobPage in jobFile.JobPages) 
            { 
                ConsolidateJobPanels(jobPage, targetProvider, callInitializeManually); 
            }
        }

        /// <summary>
        /// Control the details of the panels definition following the settings of an LantavoJob.
        /// </summary>
        /// <param name="jobPage">Add panels for this page and all hierarchically depening elements.</param>
        /// <param name="targetProvider">Printer, receiving the job.</param>
        /// <param name="callInitializeManually">If true InitializeManually is called for every created JobPanel (inside ConsolidateJobPanels). LantavoClient should call this initially with 'true'.</param>
        public static void ConsolidateJobPanels(LantavoJobPage jobPage, ILantavoTargetProvider targetProvider, bool callInitializeManually)
        {
            if (jobPage == null) { return; }
            foreach (LantavoJobArea jobArea in jobPage.JobAreas)
            {
                ConsolidateJobPanels(jobArea, targetProvider, callInitializeManually);
            }
        }

        /// <summary>
        /// Control the details of the panels definition following the settings of an LantavoJob.
        /// </summary>
        /// <param name="jobArea">Add panels for this area.</param>
        /// <param name="targetProvider">Printer, receiving the job.</param>
        /// <param name="callInitializeManually">If true InitializeManually is called for every created JobPanel (inside ConsolidateJobPanels). LantavoClient should call this initially with 'true'.</param>
        public static void ConsolidateJobPanels(LantavoJobArea jobArea, ILantavoTargetProvider targetProvider, bool callInitializeManually)
        {
            if (jobArea == null) { return; }

            // detect parent providers, but take Printer as base substitute...
            targetProvider = jobArea.Providers?.TargetProvider ?? targetProvider;

            var sizeToCut = jobArea.EffectiveScalingPlacement.OutputImageSize;
            // A zero area, from either zero width or zero height, skips panel calculation and
            // leaves the panels as they are.
            if (sizeToCut.Area == 0)
            {
                LantavoTracer.TraceDebug("Job area {0} has zero sized effective rectangle!", jobArea.Id);
                return;
            }
            
            // always need some template because at least some new panel must be added
            var templatePanel = jobArea.JobPanels.FirstOrDefault();
            var templateJobObject = templatePanel?.JobObjects.FirstOrDefault();
            if (templatePanel == null)
            {
                LantavoTracer.TraceError("JobArea without JobPanel!");
            }
            else if (templateJobObject == null)
            {
                LantavoTracer.TraceError("JobArea with JobPanel without JobObject!");
            }

            // can't do position calculation if target printer isn't available
            var maximumTargetSize = targetProvider != null 
                                     ? targetProvider.GetMaximumSize(jobArea.TargetId,
                                                                     jobArea.MediaIdentifier,
                                                                     jobArea.RequestedFeederMediaSizeId,
                                                                     jobArea.RequestedFeederType,
                                                                     jobArea.PlacementSetting.DoCropOnPrinterMargins) 
                                    : null;

            // When no target is known, a default LantavoMillimeterSize is used so
            // EffectivePanelSetting still gets a non-null size.
            maximumTargetSize = maximumTargetSize ?? new LantavoMillimeterSize();

            // ATTENTION: Because of odd source aspect ratio maximumTarget- and sizeToCut- aspect ratio 
            // can be opposite, from what could be expected.
            
            // non scaled rectangle at origin
            var sourceRect = new LantavoMillimeterRectangle(0, 0, sizeToCut.Width, sizeToCut.Height);

            try
            {
                var resultPanels = jobArea.PanelSetting
                                    .EffectivePanelSetting(maximumTargetSize, sourceRect.Size)
                                    .CalculatePanels(sourceRect);
                // An empty result leaves the existing panels as they are.
                if (resultPanels.Any())
                {
                    // create extra panels - the easy way
                    for (int addAtId = jobArea.JobPanels.Count; addAtId < resultPanels.Count; addAtId++)
                    {
                        LantavoJobPanel newPanel = new LantavoJobPanel();
                        if (templatePanel != null && templateJobObject != null)
                        {
                            var newJobObject = CloneOneJobObject(templateJobObject);
                            // Providers are copied separately from the cloned content so the new
                            // panel and object share the template's providers.
                            newJobObject.Providers = templateJobObject.Providers;
                            newPanel.CopyContentFrom(templatePanel);
                            newPanel.Providers = templatePanel.Providers;
                            newPanel.JobObjects.Add(newJobObject);
                        }

                        newPanel.DisplayNumber = addAtId + 1;
                        newPanel.DisplayName = "Panel {0}".InvariantFormat(newPanel.DisplayNumber);
                        if (callInitializeManually)
                        {
                            newPanel.InitializeManuallyRecursively();
                        }
                        jobArea.JobPanels.Add(newPanel);
                    }
                    for (int extendOrModifyAtId = 0; extendOrModifyAtId < resultPanels.Count; extendOrModifyAtId++)
                    {
                        // modify panel #n
                        var jobPanel = jobArea.JobPanels[extendOrModifyAtId];
                        // cut off all parts that oversize the target printer boundaries
                        var intersectedResultPanel = resultPanels[extendOrModifyAtId];
                        // Clipping to the source keeps an edge panel from reaching past the image.
                        // It changes the result element in place.
                        intersectedResultPanel.Intersect(sourceRect);
                        // convert to relative coordiantes
                        LantavoRelativeRectangle resultPanel = LantavoMillimeterRectangle.CreateRelativeRectangle(sourceRect, intersectedResultPanel);
                        // NOTE:
                        // The algorithm above is derived from the panel profile with absolute measures where no output size
                        // with respect to rotation is known, and the output size is only determined now, based on the
                        // separated processing. Therefore the initial profile does not care about final rotation, because it
                        // is not known. Now, filling in the data into the further processing steps, the profile is known
                        // and must receive the final special rotation in regard to final printing outcome.
                        var rotation = jobArea.EffectiveScalingPlacement.OutputRotation;
                        // For 90 or 270 degrees the relative rectangle is rotated so it matches
                        // the rotated output.
                        var rotatedYesNo = rotation == LantavoRotation.Rotate90Degrees || rotation == LantavoRotation.Rotate270Degrees;
                        if (rotatedYesNo)
                        {
                            resultPanel.SimpleRotate();
                        }
                        // apply calculated result
                        jobPanel.Rectangle.CopyContentFrom(resultPanel);
                        // log results of intersection clipping and less rigouros than target printer detection
                        LantavoTracer.TraceInfo("Calculated panel #{0}: {1}x{2} mm at offset x={3}, y={4}",
                            extendOrModifyAtId, intersectedResultPanel.Size.Width, intersectedResultPanel.Size.Height,
                                intersectedResultPanel.Position.Left, intersectedResultPanel.Position.Top);
                    }
                    // remove unnecessary panels - the easy way
                    for (int removeAtId = jobArea.JobPanels.Count - 1; removeAtId >= resultPanels.Count; removeAtId--)
                    {
                        jobArea.JobPanels.RemoveAt(removeAtId);
                    }
                }
            }
            catch (ArgumentException)
            {
                LantavoTracer.TraceError("Panel calculation failed due to invalid EffectiveAbsoluteRectangle");
            }
            catch (InvalidOperationException)
            {
                LantavoTracer.TraceError("Panel calculation failed due to invalid panel settings");
            }
        }

        /// <summary>
        /// Control the amout of needed jobObjects in every panel respecting settings of its job.
        /// </summary>
        /// <param name="jobItem"></param>
        public static void ConsolidateJobObjects(LantavoJobItem jobItem)
        {
            if (jobItem == null) { return; }
            int setCount = jobItem.SetCount;
            foreach (LantavoJobPanel jobPanel in jobItem.AllJobPanels()) 
            { 
                ConsolidateJobObjects(jobPanel, setCount); 
            } 
        }

        /// <summary>
        /// Control the amout of needed jobObjects in every panel respecting settings of its job.
        /// </summary>
        /// <param name="jobItem"></param>
        /// <param name="referenceJobItem"></param>
        public static void ConsolidateJobObjects(LantavoJobItem jobItem, LantavoJobItem referenceJobItem)
        {
            if (jobItem == null) { return; }
            ConsolidateJobObjects(jobItem, referenceJobItem, jobItem.SetCount);
        }

        private static void ConsolidateJobObjects(LantavoJobItem jobItem, LantavoJobItem referenceJobItem, int setCount)
        {
            // The job's SetCount is written first, so the value used below is also stored on the
            // job.
            jobItem.SetCount = setCount;
            // could be wrong when referenceJob is really different...
            ConsolidateJobObjects(jobItem.JobFiles, referenceJobItem?.JobFiles, 
                                  setCount, ConsolidateJobObjects);
        }

        private static void ConsolidateJobObjects(LantavoJobFile jobFile, LantavoJobFile referenceJobFile, int setCount)
        {
            // could be wrong when referenceJob is really different...
            ConsolidateJobObjects(jobFile.JobPages, referenceJobFile?.JobPages, 
                                  setCount, ConsolidateJobObjects);
        }

        private static void ConsolidateJobObjects(LantavoJobPage jobPage, LantavoJobPage referenceJobPage, int setCount)
        {
            // could be wrong when referenceJob is really different...
            ConsolidateJobObjects(jobPage.JobAreas, referenceJobPage?.JobAreas, 
                                  setCount, ConsolidateJobObjects);
        }

        private static void ConsolidateJobObjects(LantavoJobArea jobArea, LantavoJobArea referenceJobArea, int setCount)
        {
            // could be wrong when referenceJob is really different...
            ConsolidateJobObjects(jobArea.JobPanels, referenceJobArea?.JobPanels, 
                                  setCount, ConsolidateJobObjects);
        }

        private static void ConsolidateJobObjects(LantavoJobPanel jobPanel, LantavoJobPanel referenceJobPanel, int setCount)
        {
            if (referenceJobPanel != null) 
            { 
                // The reference panel's copy count replaces the panel's own value before objects
                // are added or removed.
                jobPanel.Copies = referenceJobPanel.Copies; 
            }
            ConsolidateJobObjects(jobPanel, setCount);
        }

        private static void ConsolidateJobObjects(LantavoJobPanel jobPanel, int setCount)
        {
            int copyCount = jobPanel.Copies;

            // keep the first jobObject is there is one, else create one with default values
            var jobObject = jobPanel.JobObjects.FirstOrDefault();
            if (jobObject == null)
            {
                LantavoTracer.TraceError("JobPanel without JobObjects! (=> constructing one JobObject)");
                jobObject = ConstructOneJobObject();
                jobObject.SetNumber = 0;
                jobObject.CopyNumber = 0;
                jobPanel.JobObjects.Add(jobObject);
            }

            // remove excessive job objects
            ReduceJobObjects(jobPanel, jobO => jobO.SetNumber > setCount - 1);
            ReduceJobObjects(jobPanel, jobO => jobO.CopyNumber > copyCount - 1);

            // create the missing job objects
            foreach (var jobObjectToAdd in CreateNewJobObjects(jobObject, copyCount, setCount,
                    (copyNumber, setNumber) => !jobPanel.JobObjects.Any(jobO => jobO.CopyNumber == copyNumber && 
                                                                               jobO.SetNumber == setNumber)))
            {
                jobPanel.JobObjects.Add(jobObjectToAdd);
            }
        }
        
        /// <summary>
        /// Create new jobObjects from sample, with specifically selected set and copy count.
        /// </summary>
        /// <param name="sampleJobObject">element to clone</param>
        /// <param name="copyCount">number of copies to fill in</param>
        /// <param name="setCount">number of sets to fill in</param>
        /// <param name="doCreate">callback to tell if this item should be created (copyNumber, setNumber) => doCreate</param>
        /// <returns>new list of job objects</returns>
        private static List<LantavoJobObject> CreateNewJobObjects(LantavoJobObject sampleJobObject, int copyCount, int setCount,
                                                             Func<int, int, bool> doCreate )
        {
            List<LantavoJobObject> resultList = new List<LantavoJobObject>();
            // Objects are ordered by set first and copy second.
            for (int setIndex = 0; setIndex <= setCount - 1; setIndex++)
            {
                for (int copyIndex = 0; copyIndex <= copyCount - 1; copyIndex++)
                {
                    if (doCreate(copyIndex, setIndex))
                    {
                        // clone for new elements
                        LantavoJobObject newJobObject = CloneOneJobObject(sampleJobObject);
                        newJobObject.SetNumber = setIndex;
                        newJobObject.CopyNumber = copyIndex;
                        resultList.Add(newJobObject);
                    }
                }
            }
            return resultList;
        }

        private static void ConsolidateJobObjects<T>(LantavoTrackableCollection<T> collection, 
                                        LantavoTrackableCollection<T> referenceCollection,
                                        int setCount,
                                        Action<T, T, int> consolidateElement)
            where T : class
        {
            if (referenceCollection == null)
            {
                // consolidate to empty template
                foreach (var element in collection) { consolidateElement(element, null, setCount); }
            }
            else
            {
                // any misalignment inside a job/file/page masks all elements, that are mssing/left behind
                if (collection.Count != referenceCollection.Count)
                {
                    LantavoTracer.TraceWarning("There are {1} job elements but {2} references of type {0}.",
                        typeof(T).Name, collection.Count, referenceCollection.Count);
                }
                // Pairing is by index. Elements past the end of the reference list are
                // consolidated with no reference so they keep their own copy count.
                int count = Math.Min(collection.Count, referenceCollection.Count);
                // reference template - for a file that is too small we
                // can fill in the other files/pages
                for (int i = 0; i < count; i++)
                {
                    consolidateElement(collection[i], referenceCollection[i], setCount);
                }
                // consolidate to empty template - for file that sticks out we do not lose the others!
                for (int i = count; i < collection.Count; i++)
                {
                    consolidateElement(collection[i], null, setCount);
                }
            }
        }
        
        private static void ReduceJobObjects(LantavoJobPanel jobPanel, Func<LantavoJobObject, bool> predicate)
        {
            // ToList takes a snapshot so removing items does not change the sequence while it is
            // enumerated.
            foreach (var jobObject in jobPanel.JobObjects.Where(jobO => predicate(jobO)).ToList())
            {
                jobPanel.JobObjects.Remove(jobObject);
            }
        }

        private static LantavoJobObject CloneOneJobObject(LantavoJobObject originalJobObject)
        {
            // The clone keeps only the status and LastPrintedAt. Set and copy numbers, providers
            // and the feeder id are not carried over.
            var result = new LantavoJobObject { Status = originalJobObject.Status, CostTrackingData = new LantavoCostTrackingData() };
            if (originalJobObject.CostTrackingData != null)
            {
                result.CostTrackingData.LastPrintedAt = originalJobObject.CostTrackingData.LastPrintedAt;
            }
            return result;
        }

        #endregion // Private methods
    }
}
