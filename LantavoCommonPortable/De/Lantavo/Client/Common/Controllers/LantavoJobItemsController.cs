/*
 * Keeps the client-side catalog of open jobs, each under a job key chosen by the caller, and fills
 * it through a remote service. A job request first places an empty job info, tagged with a fresh
 * custom id, into the catalog and sends the request. The service's reply through
 * ServiceCallbackHandleJobItemResult then attaches the job item, template id and working template.
 * Adding files needs that job item: each file gets a placeholder page and an interaction card, and
 * the card's numbered subprocesses apply upload, detection and page results in order.
 * _jobInfoCatalog and _jobItemCatalog hold the same keys and change together under
 * _jobCatalogLock. When the host printer changes or the user logs off, transferable jobs are saved
 * to the job transfer manager's backup and later rebuilt from it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using PrivoZo;

namespace De.Lantavo.Client.Common.Controllers
{
    public partial class LantavoJobItemsController : LantavoController, ILantavoJobItemsController
    {
        /// <summary>
        /// Set only when the constructor gets a non-null controller; its PropertyChanged event
        /// re-reads GraphicsEngineProvider so the provider subscriptions follow the controller's
        /// current engine.
        /// </summary>
        private readonly ILantavoGraphicsEngineController _graphicsEngineController;

        private readonly ILantavoFileTransferController _fileTransferController;

        private readonly ILantavoUserAccountingController _userAccountingController;

        private readonly ILantavoSettingController _settingController;

        private readonly ILantavoFileSystemFactory _fileSystemFactory;

        private readonly ILantavoTargetController _targetController;

        /// <summary>
        /// May be null, since the constructor stores a null argument as is; the paths that touch
        /// backups or transfers check it for null first or run only from code that did.
        /// </summary>
        private readonly ILantavoJobTransferManager _jobTransferManager;

        /// <summary>
        /// When true, file results are merged page by page as each page detail arrives
        /// (subprocesses 4 + page index). When false, all pages are merged at once when the file
        /// detail is finished.
        /// </summary>
        private readonly bool _addPagesSuccessively;

        /// <summary>
        /// Last host printer seen by TargetController_PropertyChanged. It is read before being
        /// replaced, so jobs of the previous printer can be backed up; it also gives the default
        /// job type when adding files to a missing job.
        /// </summary>
        private LantavoInstalledPrinter? _hostPrinter;

        /// <summary>
        /// Job key to job info. It holds the same keys as _jobItemCatalog; inserts and removals of
        /// both happen under _jobCatalogLock, and any mismatch found there is traced.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoJobItemsControllerJobInfo> _jobInfoCatalog;

        /// <summary>
        /// Accounting settings saved after a successful submit, by job key, when
        /// _accountingStorageKey is JobKey; read back by ApplyAccountingSetting for the next job
        /// with that key.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoAccountingSetting> _accountingSettingCatalogByKey;

        /// <summary>
        /// Accounting settings saved by job type with the Duplex flag removed, used when
        /// _accountingStorageKey is JobType, so Printing and Printing|Duplex share one entry.
        /// </summary>
        private readonly ConcurrentDictionary<LantavoJobTypes, LantavoAccountingSetting> _accountingSettingCatalogByType;

        /// <summary>
        /// Job key to job item, exposed read-only as JobItems. A value can be null while the job
        /// info still waits for the service's reply.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoJobItem> _jobItemCatalog;

        /// <summary>
        /// Interaction id to interaction card. A card leaves the catalog when its synchronizer
        /// completes, when its upload is cancelled, or when its file is removed from a job.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoJobItemsControllerInteractionCard> _interactionCatalog;

        /// <summary>
        /// Most recently started file-adding run; TriggerAddFilesToJobItemAsync chains a new run
        /// behind the task stored here when one exists.
        /// </summary>
        private Task? _filesAddingTask;

        /// <summary>
        /// Guards reading and replacing _filesAddingTask when a new run is started or chained.
        /// </summary>
        private readonly object _filesAddingTaskLock;

        /// <summary>
        /// Guards combined updates of both job catalogs, the accounting catalogs and reads that
        /// must see a consistent job info. Monitor locks are re-entrant, so RemoveJobInfo can be
        /// called while it is already held.
        /// </summary>
        private readonly object _jobCatalogLock;

        /// <summary>
        /// Guards the ordered insertion of a constructed job file into its job item's JobFiles
        /// list.
        /// </summary>
        private readonly object _jobFilesIndexLock;

        /// <summary>
        /// Runs UpdateTemplatesViaExecutionHelperAsync; the constructor maps it to the
        /// JobTemplateChanged change.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdateTemplateSubsets;

        private readonly ILantavoMediaInfoController _mediaInfoController;

        private readonly ILantavoScanAccountingController _scanAccountingController;

        /// <summary>
        /// Chooses which accounting catalog, if any, StoreAccountingSetting writes and
        /// ApplyAccountingSetting reads.
        /// </summary>
        private readonly LantavoAccountingStorageKey _accountingStorageKey;

        /// <summary>
        /// Job types saved for transfer when jobs are backed up, provided the job has files and all
        /// its areas target the printer being left.
        /// </summary>
        private const LantavoJobTypes _jobTypesForTransfer = LantavoJobTypes.Printing | LantavoJobTypes.ColorPrinting | LantavoJobTypes.Copying | LantavoJobTypes.ColorCopying;

        /// <summary>
        /// Scan job types. They are kept when job infos are cleared without a backup, are rebuilt
        /// by ReconstructJobInfosForScan, and skip the active check in UpdateIsSubmittable.
        /// </summary>
        private const LantavoJobTypes _jobTypesForScan = LantavoJobTypes.Scanning | LantavoJobTypes.ColorScanning;

        /// <summary>
        /// Copy job types. They trigger scan accounting on submit, and without child jobs their
        /// working template is saved for transfer.
        /// </summary>
        private const LantavoJobTypes _jobTypesForCopy = LantavoJobTypes.Copying | LantavoJobTypes.ColorCopying;

        /// <summary>
        /// Template settings of the current connection setting. Only Add changes are handled, and
        /// the subscription is moved whenever UpdateTemplateSettings rebinds this field.
        /// </summary>
        private ObservableCollection<LantavoClientTemplateSetting>? _templateSettings;

        /// <summary>
        /// Optional; when given, its ModelChanged event triggers a submittability check for the
        /// affected job.
        /// </summary>
        private readonly ILantavoModelMonitor _modelMonitor;

        public event EventHandler<LantavoJobInfoChangedEventArgs>? JobInfoChanged;

        public event EventHandler<LantavoJobItemChangedEventArgs>? JobItemChanged;

        public event EventHandler<EventArgs>? JobTemplateSubsetsChanged;

        protected ILantavoProviders Providers { get; }

        private ILantavoGraphicsEngineProvider? _graphicsEngineProvider;

        /// <summary>
        /// The setter moves the three detail event handlers from the old provider to the new one,
        /// so only the current provider raises into this controller. Setting the same instance
        /// again unsubscribes and resubscribes it, which leaves exactly one subscription.
        /// </summary>
        protected ILantavoGraphicsEngineProvider? GraphicsEngineProvider
        {
            get
            {
                return _graphicsEngineProvider;
            }
            private set
            {
                if (_graphicsEngineProvider != null)
                {
                    _graphicsEngineProvider.FileDetailsDone -= GraphicsEngineProvider_FileDetailsDone;

                    _graphicsEngineProvider.FileDetailsInitialized -= GraphicsEngineProvider_FileDetailsInitialized;

                    _graphicsEngineProvider.PageDetailAvailable -= GraphicsEngineProvider_PageDetailAvailable;
                }

                _graphicsEngineProvider = value;

                if (_graphicsEngineProvider != null)
                {
                    _graphicsEngineProvider.FileDetailsDone += GraphicsEngineProvider_FileDetailsDone;

                    _graphicsEngineProvider.FileDetailsInitialized += GraphicsEngineProvider_FileDetailsInitialized;

                    _graphicsEngineProvider.PageDetailAvailable += GraphicsEngineProvider_PageDetailAvailable;
                }
            }
        }

        /// <summary>
        /// A ReadOnlyDictionary wrapper over _jobItemCatalog, not a copy, so readers see later
        /// additions and removals.
        /// </summary>
        public IReadOnlyDictionary<Guid, LantavoJobItem> JobItems { get; }

        /// <summary>
        /// Updated on the dispatcher by MergeJobTemplateSubsetList; clearing it when no templates
        /// could be read means a logged-off user sees none.
        /// </summary>
        public ObservableCollection<LantavoJobTemplateSubset> JobTemplateSubsets { get; }

        /// <summary>
        /// Most dependencies must be non-null and throw ArgumentNullException otherwise. The
        /// graphics engine controller, the job transfer manager and the model monitor are optional
        /// and only subscribed when present.
        /// </summary>
        public LantavoJobItemsController(
            ILantavoCommunicationContext communicationContext,
            ILantavoChangesManager changesManager,
            ILantavoConnectionController connectionController,
            ILantavoSettingController settingController,
            ILantavoTargetController targetController,
            ILantavoFileTransferController fileTransferController,
            ILantavoUserAccountingController userAccountingController,
            ILantavoMediaInfoController mediaInfoController,
            ILantavoFileSystemFactory fileSystemFactory,
            ILantavoGraphicsEngineController? graphicsEngineController,
            ILantavoJobTransferManager? jobTransferManager,
            ILantavoScanAccountingController scanAccountingController,
            bool addPagesSuccessively,
            LantavoAccountingStorageKey accountingStorageKey,
            ILantavoProviders providers,
            ILantavoModelMonitor? modelMonitor)
            : base(communicationContext, changesManager, connectionController)
        {
            _settingController = settingController ?? throw new ArgumentNullException(nameof(settingController));

            _targetController = targetController ?? throw new ArgumentNullException(nameof(targetController));

            _fileTransferController = fileTransferController ?? throw new ArgumentNullException(nameof(fileTransferController));

            _userAccountingController = userAccountingController ?? throw new ArgumentNullException(nameof(userAccountingController));

            _fileSystemFactory = fileSystemFactory ?? throw new ArgumentNullException(nameof(fileSystemFactory));

            _addPagesSuccessively = addPagesSuccessively;

            _mediaInfoController = mediaInfoController ?? throw new ArgumentNullException(nameof(mediaInfoController));

            _jobTransferManager = jobTransferManager;

            _scanAccountingController = scanAccountingController ?? throw new ArgumentNullException(nameof(scanAccountingController));

            _hostPrinter = null;

            _accountingStorageKey = accountingStorageKey;

            _jobInfoCatalog = new ConcurrentDictionary<Guid, LantavoJobItemsControllerJobInfo>();

            _accountingSettingCatalogByKey = new ConcurrentDictionary<Guid, LantavoAccountingSetting>();

            _accountingSettingCatalogByType = new ConcurrentDictionary<LantavoJobTypes, LantavoAccountingSetting>();

            _interactionCatalog = new ConcurrentDictionary<Guid, LantavoJobItemsControllerInteractionCard>();

            _filesAddingTask = null;

            _filesAddingTaskLock = new object();

            _jobCatalogLock = new object();

            _jobFilesIndexLock = new object();

            _jobItemCatalog = new ConcurrentDictionary<Guid, LantavoJobItem>();

            JobItems = new ReadOnlyDictionary<Guid, LantavoJobItem>(_jobItemCatalog);

            JobTemplateSubsets = new ObservableCollection<LantavoJobTemplateSubset>();

            // Upload progress events move a file's preparation status through Uploading and
            // Converting; each event is tied to its interaction card by the upload id.
            _fileTransferController.FileInteractionReplyProcessed += FileTransferController_FileInteractionReplyProcessed;

            _fileTransferController.FileUploadSenderEvents.FileTransferInitiated += FileUploadSenderEvents_FileTransferInitiated;

            _fileTransferController.FileUploadSenderEvents.FileTransferBegun += FileUploadSenderEvents_FileTransferBegun;

            _fileTransferController.FileUploadSenderEvents.FileTransferEnded += FileUploadSenderEvents_FileTransferEnded;

            _fileTransferController.FileUploadSenderEvents.FileTransferProgressChanged += FileUploadSenderEvents_FileTransferProgressChanged;

            _targetController.HostPrinterChanged += TargetController_HostPrinterChanged;

            _targetController.PropertyChanged += TargetController_PropertyChanged;

            ConnectionController.PropertyChanged += ConnectionController_PropertyChanged;

            // Lets HandleLogOffPendingAsync back up and clear jobs before the connection logs off.
            ConnectionController.RegisterPreviewLogOffCallback(HandleLogOffPendingAsync);

            _templateSettings = null;

            // At construction the job catalog is still empty, so HandleNewTemplateSettings finds
            // no jobs to update; this call only binds the collection's change event.
            UpdateTemplateSettings();

            _mediaInfoController.MediaInfoSubsetsForTargetChanged += MediaInfoController_MediaInfoSubsetsForTargetChanged;

            _userAccountingController.AccountingFields.CollectionChanged += AccountingFields_CollectionChanged;

            _userAccountingController.PropertyChanged += UserAccountingController_PropertyChanged;

            Providers = providers ?? throw new ArgumentNullException(nameof(providers));

            // Registers this controller as the providers' file details provider; the same
            // providers are later pushed into job files, pages and areas received from the
            // service.
            Providers.FileDetailsProvider = this;

            // The worker reloads template subsets; the change dictionary passed to
            // FinalizeConstructor below ties it to the JobTemplateChanged change.
            _executorUpdateTemplateSubsets = new LantavoTaskExecutionHelper("JobItemsController-UpdateTemplateSubsets")
                .SetWorker(UpdateTemplatesViaExecutionHelperAsync);

            if (graphicsEngineController != null)
            {
                _graphicsEngineController = graphicsEngineController;

                _graphicsEngineController.PropertyChanged += GraphicsEngineController_PropertyChanged;

                // Going through the property setter subscribes the detail events of the engine
                // provider that exists at construction.
                GraphicsEngineProvider = _graphicsEngineController.GraphicsEngineProvider;
            }

            if (modelMonitor != null)
            {
                _modelMonitor = modelMonitor;

                _modelMonitor.ModelChanged += ModelMonitor_ModelChanged;
            }

            // Registers the template-subset executor for the JobTemplateChanged change as the last
            // step, after every field it may use has been set.
            this.FinalizeConstructor(null, new ChangeDictionary { { LantavoChanges.JobTemplateChanged, _executorUpdateTemplateSubsets } });
        }

        private void OnJobInfoChanged(LantavoJobInfoChangedEventArgs e)
        {
            JobInfoChanged?.Raise(this, e);
        }

        private void OnJobItemChanged(LantavoJobItemChangedEventArgs e)
        {
            JobItemChanged?.Raise(this, e);
        }

        private void OnJobTemplateSubsetsChanged()
        {
            JobTemplateSubsetsChanged?.Raise(this, new EventArgs());
        }

        /// <summary>
        /// Returns null for an unknown key; a known key whose job item has not arrived yet still
        /// returns its job info.
        /// </summary>
        public ILantavoClientJobInfoReadOnly? GetJobInfoOrNullByKey(Guid jobKey)
        {
            if (!_jobInfoCatalog.TryGetValue(jobKey, out LantavoJobItemsControllerJobInfo? jobInfo))
            {
                return null;
            }

            return jobInfo;
        }

        /// <summary>
        /// Returns null both for an unknown key and for a job whose item is still pending, so
        /// callers cannot tell the two apart.
        /// </summary>
        public LantavoJobItem? GetJobItemOrNullByKey(Guid jobKey)
        {
            if (!_jobInfoCatalog.TryGetValue(jobKey, out LantavoJobItemsControllerJobInfo? jobInfo))
            {
                return null;
            }

            return jobInfo.JobItem;
        }

        /// <summary>
        /// Uses the waiting overload: the request is sent, then the catalog is polled for up to 30
        /// s until the item and a template id are present. Null comes back on timeout, when logged
        /// off or on a communication error.
        /// </summary>
        public Task<LantavoJobItem?> ConstructNewJobItemAsync(Guid jobKey, LantavoJobTypes jobType)
        {
            return RequestJobItemAsync(jobKey, jobType, null, null, LantavoTemplateType.None, Guid.Empty, string.Empty);
        }

        /// <summary>
        /// Sends the request and returns at once; the job item arrives later through
        /// ServiceCallbackHandleJobItemResult and is announced by JobItemChanged.
        /// </summary>
        public void ConstructNewJobItem(Guid jobKey, LantavoJobTypes jobType, bool doColorDetection, bool ignoreFileExtensionCheck)
        {
            RequestJobItem(jobKey, jobType, null, null, LantavoTemplateType.None, Guid.Empty, string.Empty, doColorDetection, ignoreFileExtensionCheck);
        }

        /// <summary>
        /// A non-null onlyNotPrintedItems makes RequestJobItemPost call
        /// ServiceConstructNewJobItemFromExisting. getLastJobTemplate becomes template type Job,
        /// and that is passed on as the service's last boolean.
        /// </summary>
        public void ConstructNewJobItemFromExisting(Guid jobKey, long jobItemId, bool onlyNotPrintedItems, string securityToken, bool getLastJobTemplate)
        {
            RequestJobItem(jobKey, LantavoJobTypes.Printing, jobItemId, onlyNotPrintedItems, getLastJobTemplate ? LantavoTemplateType.Job : LantavoTemplateType.None, Guid.Empty, securityToken, false, false);
        }

        /// <summary>
        /// Passing null for onlyNotPrintedItems sends RequestJobItemPost to its ServiceOpenJobItem
        /// branch, which reopens the stored job.
        /// </summary>
        public void OpenJobItem(Guid jobKey, long jobItemId, string securityToken)
        {
            RequestJobItem(jobKey, LantavoJobTypes.Printing, jobItemId, null, LantavoTemplateType.None, Guid.Empty, securityToken, false, false);
        }

        /// <summary>
        /// With no template id the request forces the General template; with an id it forces that
        /// Private template. Either way this overrides the template chosen from the connection's
        /// template settings.
        /// </summary>
        public void ResetJobItem(Guid jobKey, LantavoJobTypes jobType, Guid? templateId)
        {
            LantavoTemplateType templateType = LantavoTemplateType.General;

            Guid templateId2 = Guid.Empty;

            if (templateId.HasValue)
            {
                templateType = LantavoTemplateType.Private;

                templateId2 = templateId.Value;
            }

            RequestJobItem(jobKey, jobType, null, null, templateType, templateId2, string.Empty, false, false);
        }

        /// <summary>
        /// Removes the job's backup as well and undoes the open on the server if the job was
        /// reopened.
        /// </summary>
        public void RemoveJobItemByKey(Guid jobKey)
        {
            RemoveJobInfo(jobKey, true, true);
        }

        /// <summary>
        /// Stores the target on the job info, so files added later get it through
        /// SetTargetToJobAreas, and rewrites every existing area. The working template's areas are
        /// only rewritten when a job item exists.
        /// </summary>
        public void SetTargetForJobItemByKey(Guid jobKey, long targetId)
        {
            if (_jobInfoCatalog.TryGetValue(jobKey, out LantavoJobItemsControllerJobInfo? jobInfo))
            {
                jobInfo.TargetId = targetId;

                if (jobInfo.JobItem != null)
                {
                    foreach (LantavoJobArea jobArea in jobInfo.JobItem.AllJobAreas())
                    {
                        jobArea.TargetId = targetId;
                    }

                    if (jobInfo.WorkingTemplate != null)
                    {
                        foreach (LantavoJobArea jobArea in jobInfo.WorkingTemplate.AllJobAreas())
                        {
                            jobArea.TargetId = targetId;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refuses Store while secure file shredding is on and refuses jobs without pages or files.
        /// On success it saves the accounting setting before the job info is removed, because the
        /// removal drops the item.
        /// </summary>
        public bool SubmitJobItem(Guid jobKey, LantavoSubmissionMode submissionMode, Guid authenticationToken)
        {
            bool success = false;

            if (submissionMode == LantavoSubmissionMode.Store
                && _settingController.Setting.HistoryQueueSetting.SecureFileShredding)
            {
                LantavoTracer.TraceWarning("Trying to store job while secure file shredding is active");

                return false;
            }

            // False for an unknown key as well as for a key whose item is still pending.
            if (TryGetJobItemNotNull(jobKey, out LantavoJobItem jobItem))
            {
                if (jobItem.JobPages.Any() && jobItem.JobFiles.Any())
                {
                    success = SubmitJobItem(jobItem, submissionMode, authenticationToken);

                    if (success)
                    {
                        StoreAccountingSetting(jobKey, jobItem);

                        // Removes the backup but does not undo the open of a reopened job, since
                        // the job was just submitted.
                        RemoveJobInfo(jobKey, true, false);
                    }

                    LantavoTracer.TraceInfo("SubmitJob={0}, submitted={1}.", jobItem, success);
                }
                else
                {
                    LantavoTracer.TraceWarning("SubmitJob={0}, submitted={1}. (no JobPages/JobFiles)", jobItem, success);
                }
            }
            else
            {
                // jobItem is null on this path, so the trace shows it empty next to the key.
                LantavoTracer.TraceWarning("SubmitJob={0}, submitted={1}. (no JobItem for JobKey={2})", jobItem, success, jobKey);
            }

            return success;
        }

        /// <summary>
        /// Creates a job when the key has none, filters excluded extensions, queues the files for
        /// adding and returns how many of them count as added. The count is computed before any
        /// file is actually processed.
        /// </summary>
        public async Task<int> TriggerAddFilesToJobItemAsync(
            Guid jobKey,
            LantavoJobTypes jobType,
            IEnumerable<ILantavoFileInfoBasic> fileInfos,
            LantavoJobPage? neighborJobPage,
            bool? ignoreFileExtensionCheckOption)
        {
            int result = 0;

            if (!TryGetJobItemNotNull(jobKey, out LantavoJobItem? jobItem))
            {
                LantavoTracer.TraceWarning("JobItem not found, using new Print-job instead. JobKey = {0}", jobKey);

                // A missing job type is taken from the host printer: ColorPrinting if it supports
                // color, Printing if not, and None when there is no host printer.
                if (jobType == LantavoJobTypes.None)
                {
                    jobType = _hostPrinter == null
                        ? LantavoJobTypes.None
                        : _hostPrinter.PrinterDescription.SupportsColor
                            ? LantavoJobTypes.ColorPrinting
                            : LantavoJobTypes.Printing;

                    LantavoTracer.TraceWarning("the job type of the new job was not specified. Derived type {0} from the host printer color capabilities. This selection might not reflect the restrictions set by RBAC!", jobType);
                }

                // Blocks this async flow for up to 30 s while the new job item is awaited; jobItem
                // stays null on timeout, and the files are then queued only if a job info exists
                // by the time they run.
                jobItem = await ConstructNewJobItemAsync(jobKey, jobType)
                    .ConfigureAwait(true);
            }

            if (fileInfos != null)
            {
                // Only print jobs without a title take the first file's display name; copy and
                // scan jobs keep their title.
                if (jobItem != null
                    && string.IsNullOrEmpty(jobItem.JobTitle)
                    && fileInfos.Any()
                    && jobItem.JobType.HasAny(LantavoJobTypes.Printing | LantavoJobTypes.ColorPrinting))
                {
                    jobItem.JobTitle = fileInfos.First()?.DisplayName ?? string.Empty;
                }

                // An explicit option wins; otherwise the job info's flag is used, and with no job
                // info the check is not skipped.
                var ignoreFileExtensionCheck = ignoreFileExtensionCheckOption
                    ?? (_jobInfoCatalog.TryGetValue(jobKey, out var x) && x.IgnoreFileExtensionCheck);

                // The excluded extensions are one ';'-separated setting; empty entries from
                // doubled or trailing separators are dropped before filtering.
                var filteredFileInfos = ignoreFileExtensionCheck
                    ? fileInfos
                    : LantavoSettingController.FilterAccordingFileExclusions(
                        _settingController.Setting.FileFormatSetting.ExcludedFileExtensions.Split(';', StringSplitOptions.RemoveEmptyEntries),
                        fileInfos,
                        f => f.FullPath,
                        false);

                // Nothing is queued when every file was excluded, though the exclusion count below
                // is still updated.
                if (filteredFileInfos.Any())
                {
                    Guid templateId;

                    if (_jobInfoCatalog.TryGetValue(jobKey, out LantavoJobItemsControllerJobInfo? x2))
                    {
                        templateId = x2.TemplateId;
                    }
                    else
                    {
                        // Guid.Empty is still passed on; InitiateFileAdding only traces it as an
                        // error.
                        templateId = Guid.Empty;

                        LantavoTracer.TraceWarning("TemplateId not found, using {1} instead. JobKey = {0}", jobKey, templateId);
                    }

                    // The first call starts a run directly. A later call continues after the task
                    // stored at that moment and replaces the stored task when that continuation
                    // starts.
                    lock (_filesAddingTaskLock)
                    {
                        if (_filesAddingTask == null)
                        {
                            _filesAddingTask = InitiateFilesAddingAsync(jobKey, filteredFileInfos, templateId, neighborJobPage);
                        }
                        else
                        {
                            _ = _filesAddingTask.ContinueWith(
                                completedTask =>
                                    {
                                        _filesAddingTask = InitiateFilesAddingAsync(jobKey, filteredFileInfos, templateId, neighborJobPage);
                                    },
                                TaskScheduler.Current);
                        }
                    }
                }
                
                if (jobItem != null)
                {
                    // ExcludedCount accumulates over all calls for this job item, and the result
                    // subtracts that running total from this call's count. For example, 5 files
                    // with 2 excluded on a fresh item give ExcludedCount 2 and a result of 3.
                    jobItem.ExcludedCount += fileInfos.Count() - filteredFileInfos.Count();

                    result = fileInfos.Count() - jobItem.ExcludedCount;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true whenever the key is known, even without a job item or file list. Only files
        /// belonging to this item are detached, each under a lock on the file, the same lock the
        /// detection subprocesses take.
        /// </summary>
        public bool DeleteJobFilesFromJobItem(Guid jobKey, IEnumerable<LantavoJobFile> jobFiles)
        {
            if (_jobInfoCatalog.TryGetValue(jobKey, out LantavoJobItemsControllerJobInfo? jobInfo))
            {
                LantavoJobItem? jobItem = jobInfo.JobItem;

                if (jobItem != null && jobFiles != null)
                {
                    foreach (LantavoJobFile jobFile in jobFiles.Where(jf => jf != null && ((jf.JobItem != null) && (jf.JobItem.Id == jobItem.Id))))
                    {
                        lock (jobFile)
                        {
                            jobFile.JobItem = null;
                        }
                    }

                    // Receives the whole list, not only the detached files, and cancels previews,
                    // detections and interaction cards for all of them.
                    HandleJobFilesRemoval(jobFiles);
                }

                // Queued on the dispatcher; the job's IsSubmittable changes after this method
                // returns.
                jobInfo.UpdateIsSubmittable();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles the service's reply to a job request sent with a custom id. It finds the job
        /// info carrying that id, prepares the item, and hands item, template and result to
        /// AddOrUpdateJobInfo. The work runs on the dispatcher and is not awaited.
        /// </summary>
        public void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem? jobItem, Guid templateId, LantavoJobItem? templateJob)
        {
            // A missing template id and a template without exactly one file are only traced; the
            // reply is still applied.
            if (templateId == Guid.Empty)
            {
                LantavoTracer.TraceError(
                    "The templateId of the requested job with the customId {0} is Guid.Empty.", customId);
            }

            if (templateJob != null)
            {
                if (templateJob.JobFiles == null || templateJob.JobFiles.Count != 1)
                {
                    LantavoTracer.TraceError(
                        "A template must have exactly one file but has {0}.", templateJob.JobFiles?.Count ?? 0);
                }
            }

            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                lock (_jobCatalogLock)
                {
                    // Several infos could carry the same custom id; all are collected so each has
                    // its id cleared below.
                    IReadOnlyList<Guid> jobIds = _jobInfoCatalog.GetKeys(x => x.CustomId == customId);

                    foreach (Guid jobId in jobIds)
                    {
                        // Clearing the id means a second reply with the same custom id matches no
                        // job and is ignored.
                        _jobInfoCatalog[jobId].CustomId = null;
                    }

                    int jobCount = jobIds.Count;

                    if (jobCount > 0)
                    {
                        if (jobCount > 1)
                        {
                            LantavoTracer.TraceThisCannotHappen("{1} jobs found for CustomId '{0}'. (Taking first.)", customId, jobCount);
                        }

                        Guid jobKey = jobIds[0];

                        // Stored accounting data is applied only to an item without pages, a new
                        // job, so a reopened job keeps its own accounting. The template then
                        // copies the item's accounting setting.
                        if (jobItem != null && !jobItem.JobPages.Any())
                        {
                            ApplyAccountingSetting(jobKey, jobItem);

                            if (templateJob != null)
                            {
                                if (jobItem.AccountingSetting != null)
                                {
                                    ApplyAccountingSetting(jobItem.AccountingSetting, templateJob);

                                    jobItem.AccountingSetting.Refresh();
                                }
                            }
                        }

                        // While secure printing is enforced, None is raised to RetrievalKey on
                        // both the item and its template; any other mode is kept.
                        if (_userAccountingController.EnforceSecuredPrint)
                        {
                            if (jobItem != null && jobItem.SecurePrintingMode == LantavoSecurePrintingMode.None)
                            {
                                jobItem.SecurePrintingMode = LantavoSecurePrintingMode.RetrievalKey;
                            }

                            if (templateJob != null && templateJob.SecurePrintingMode == LantavoSecurePrintingMode.None)
                            {
                                templateJob.SecurePrintingMode = LantavoSecurePrintingMode.RetrievalKey;
                            }
                        }

                        // The false flags only matter for a new key; for the existing job info
                        // they are ignored, so its color and extension flags stay as set by the
                        // request.
                        AddOrUpdateJobInfo(jobKey, jobItem, templateId, templateJob, result, false, false);

                        if (jobItem != null)
                        {
                            // Files delivered with the reply are complete, so they go straight to
                            // Finished before display numbers are recalculated.
                            foreach (LantavoJobFile jobFile in jobItem.JobFiles)
                            {
                                jobFile.SetPreparationStatusFinished();
                            }

                            jobItem.AdjustDisplayNumbers();
                        }
                    }
                }
            })
            .WaitNot(nameof(LantavoJobItemsController), nameof(ServiceCallbackHandleJobItemResult));
        }

        /// <summary>
        /// Handles a job file the service built for a file interaction. Subprocess 1 of the
        /// interaction card numbers the file, applies any backup, inserts it into the job in
        /// FileIndex order and swaps it for its placeholder page. It returns early, with a trace,
        /// when either argument is null.
        /// </summary>
        public void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile? jobFile)
        {
            // Each null argument adds one line. With the interpolated string, the doubled braces
            // leave a literal {0} placeholder that Format then fills with the parameter name.
            string errorText = string.Empty
                + (customId.HasValue ? string.Empty : LantavoTracer.Format($"'{{0}}' is null.\n", nameof(customId)))
                + (jobFile != null ? string.Empty : LantavoTracer.Format($"'{{0}}' is null.\n", nameof(jobFile)));

            if (!string.IsNullOrEmpty(errorText))
            {
                LantavoTracer.TraceThisCannotHappen(
                    errorText.FlatLine());

                return;
            }

            var jobKey = customId.Value;

            // The card keeps only the first file it receives; later subprocesses run on that file
            // and are skipped while none is set.
            SetJobFileForFileInteraction(interactionId, jobFile);

            // Order number 1 is the first subprocess of a file interaction; fi is the file index
            // the card was created with.
            AddSubProcessForFileInteraction(interactionId, false, 1, (jf, fi) =>
            {
                jf.FileIndex = (short)fi;
                jf.PreparationProgress = 0;
                jf.PreparationStatus = LantavoPreparationStatuses.Downloading;

                if (TryGetJobItemNotNull(jobKey, out LantavoJobItem? ji))
                {
                    bool gotBackup = CopyContentFromBackup(
                        jobKey,
                        fi,
                        jf,
                        null);

                    // New areas get the job info's current target, so files added after
                    // SetTargetForJobItemByKey follow the chosen printer.
                    SetTargetToJobAreas(jobKey, jf.AllJobAreas());

                    lock (_jobFilesIndexLock)
                    {
                        // Inserts before the first file with a higher index. With files at indices
                        // 0 and 2, a new file 1 goes to position 1, and a new file 3 is appended.
                        var nextJobFile = ji.JobFiles.FirstOrDefault(x => x.FileIndex > jf.FileIndex);

                        if (nextJobFile != null)
                        {
                            var index = ji.JobFiles.IndexOf(nextJobFile);

                            ji.JobFiles.Insert(index, jf);
                        }
                        else
                        {
                            ji.JobFiles.Add(jf);
                        }
                    }

                    ReorderDuringReconstruction(jf.JobItem, gotBackup);
                    
                    lock (jf)
                    {
                        // The placeholder page carrying this file's index is merged into the file.
                        // If none is left, the file is detached, and later subprocesses see a null
                        // JobItem and take their else paths.
                        if (jf.JobItem != null && jf.JobItem.JobPages != null)
                        {
                            var placeholderJobPage = jf.JobItem.JobPages.FirstOrDefault(x =>
                                x.PlaceholderSetting != null && x.PlaceholderSetting.FileIndex == jf.FileIndex);

                            if (placeholderJobPage != null)
                            {
                                jf.MergeJobPageIntoJobFile(placeholderJobPage, null);
                            }
                            else
                            {
                                jf.JobItem = null;
                            }
                        }
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo("Couldn't find the JobItem for job key {0}", jobKey);
                }
            });
        }

        // this method is called, when the client has a notified engine (i.e. it can do the file detection by itself)
        public void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile? jobFile)
        {
            string errorText = string.Empty
                + (customId.HasValue ? string.Empty : LantavoTracer.Format("'{0}' is null.\n", nameof(customId)))
                + (jobFile != null ? string.Empty : LantavoTracer.Format("'{0}' is null.\n", nameof(jobFile)));

            if (!string.IsNullOrEmpty(errorText))
            {
                LantavoTracer.TraceThisCannotHappen(
                    errorText.FlatLine());

                return;
            }

            var jobKey = customId.Value;

            if (_addPagesSuccessively)
            {
                AddSubProcessForFileInteraction(interactionId, false, 3, (jf, fi) =>
                {
                    lock (jf)
                    {
                        if (jf.JobItem != null)
                        {
                            // Backup values are copied into the incoming file and its pages before
                            // the merge, so they reach the client's file through
                            // MergeJobFileIntoJobFile.
                            bool gotBackup = CopyContentFromBackup(
                            jobKey,
                            fi,
                            jobFile,
                            jobFile.JobPages);

                            SetTargetToJobAreas(jobKey, jobFile.AllJobAreas());

                            jf.MergeJobFileIntoJobFile(jobFile);

                            ReorderDuringReconstruction(jf.JobItem, gotBackup);
                        }
                    }
                });

                // Assumes the incoming file has a file detail; the page count sets how many order
                // numbers are reserved.
                for (int i = 0; i < jobFile.FileDetail!.PageDetails.Count; i++)
                {
                    AddSubProcessForFileInteraction(interactionId, false, 4 + i, (jf, fi) => { });
                }
            }
        }

        /// <summary>
        /// Handles the finished file detail with the final subprocess of the interaction. Pages
        /// added one by one only need their file-level detail replaced; otherwise every page is
        /// merged here. Exceptions are only traced.
        /// </summary>
        public void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile? jobFile)
        {
            try
            {
                string errorText = string.Empty
                    + (customId.HasValue ? string.Empty : LantavoTracer.Format($"'{{0}}' is null.\n", nameof(customId)))
                    + (jobFile != null ? string.Empty : LantavoTracer.Format($"'{{0}}' is null.\n", nameof(jobFile)));

                if (!string.IsNullOrEmpty(errorText))
                {
                    LantavoTracer.TraceThisCannotHappen(
                        errorText.FlatLine());

                    return;
                }

                var jobKey = customId.Value;

                // Targets are set on the incoming areas before the branch, so both merge paths
                // take the job's target.
                SetTargetToJobAreas(jobKey, jobFile.AllJobAreas());

                if (_addPagesSuccessively)
                {
                    // The final order number is 4 + total pages, after subprocess 3 and one
                    // subprocess for each page from ServiceCallbackHandlePageDetailFinished.
                    AddSubProcessForFileInteraction(interactionId, true, 4 + jobFile.FileDetail.TotalNumberOfPages, (jf, fi) =>
                    {
                        lock (jf)
                        {
                            if (jf.JobItem != null)
                            {
                                // Copies from the client's file into the incoming detail (target,
                                // then source), so the original file name, download path, inked
                                // areas and legend positions already held locally survive the
                                // replacement below.
                                CopyFileDetailPropertiesForJobReconstruction(jobFile, jf);

                                jf.FileDetail = jobFile.FileDetail;

                                foreach (LantavoJobPage page in jf.JobPages)
                                {
                                    page.RefreshPageDetail();
                                }

                                // set providers for job areas
                                foreach (var ja in jf.AllJobAreas())
                                {
                                    ja.Providers = Providers;
                                }

                                if (!jf.SetPreparationStatusFinished())
                                {
                                    LantavoTracer.TraceThisCannotHappen(
                                        "PreparationStatus cannot be set to {0} from {1}/{2}. file: {3}",
                                        LantavoPreparationStatuses.Finished,
                                        jf.PreparationStatus,
                                        jf.PreparationProgress,
                                        jf);
                                }

                                // A page with an inked area of zero needs more detail, so an
                                // extended detection is requested for the file.
                                if (jf.JobPages.Any(x => x.IsInkedArea && x.PageDetail.InkedArea.Area == 0))
                                {
                                    RequestExtendedFileSizeDetection(jf);
                                }
                            }
                            else
                            {
                                // A detached file still gets providers and initialization, so it
                                // stays usable even though it joins no job.
                                jf.SetProvidersRecursively(Providers);

                                jf.InitializeManuallyRecursively();
                            }
                        }

                        // A placeholder file type means the content could not be turned into
                        // pages. The matching placeholder page is marked unresolved and the file
                        // gets status Error_FileCorrupt; without such a page the file is detached.
                        if ((jf.FileDetail is not null) && (jf.FileDetail.FileType == LantavoFileType.Placeholder))
                        {
                            lock (jf)
                            {
                                var jobPage = jf.JobItem.JobPages.FirstOrDefault(x => x.PlaceholderSetting != null && x.PlaceholderSetting.FileIndex == jf.FileIndex);

                                if (jobPage == null)
                                {
                                    jf.JobItem = null;
                                }
                                else
                                {
                                    jobPage.PlaceholderSetting.SetStatus(LantavoPlaceholderState.Unresolved, LantavoPlaceholderError.ConvertSuccess, string.Empty);

                                    jf.PreparationStatus = LantavoPreparationStatuses.Error_FileCorrupt;
                                }
                            }
                        }
                    }
                );
                }
                else
                {
                    // Without page-by-page adding, order 3 is both the merge step and the final
                    // subprocess.
                    AddSubProcessForFileInteraction(interactionId, true, 3, (jf, fi) =>
                    {
                        lock (jf)
                        {
                            if (jf.JobItem != null)
                            {
                                // Only pages receive backup content here; the null file argument
                                // skips the file-level copy.
                                bool gotBackup = CopyContentFromBackup(
                                jobKey,
                                fi,
                                null,
                                jobFile.JobPages);

                                SetTargetToJobAreas(jobKey, jobFile.AllJobAreas());

                                jf.MergeJobFileIntoJobFile(jobFile);

                                // The merged pages come from the server without providers.
                                jf.SetProvidersRecursively(Providers);

                                ReorderDuringReconstruction(jf.JobItem, gotBackup);

                                if (!jf.SetPreparationStatusFinished())
                                {
                                    LantavoTracer.TraceThisCannotHappen(
                                        "PreparationStatus cannot be set to {0} from {1}/{2}. file: {3}",
                                        LantavoPreparationStatuses.Finished,
                                        jf.PreparationStatus,
                                        jf.PreparationProgress,
                                        jf);
                                }

                                // Placeholder files never request an extended detection, even with
                                // empty inked areas.
                                if ((jf.FileDetail.FileType != LantavoFileType.Placeholder)
                                    && jf.JobPages.Any(x => x.IsInkedArea && x.PageDetail.InkedArea.Area == 0))
                                {
                                    RequestExtendedFileSizeDetection(jf);
                                }
                            }
                            else
                            {
                                jf.SetProvidersRecursively(Providers);

                                jf.InitializeManuallyRecursively();
                            }
                        }
                    }
                );
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Handles one page detail when pages are added one by one; it is ignored otherwise.
        /// Subprocess 4 + indexWithinPageDetails merges the page, applies its backup, sets targets,
        /// reorders and recalculates the page's scaling and placement.
        /// </summary>
        public void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage? jobPage, LantavoPageDetail? pageDetail, int indexWithinPageDetails)
        {
            try
            {
                string errorText = string.Empty
                    + (customId.HasValue ? string.Empty : LantavoTracer.Format($"'{{0}}' is null.\n", nameof(customId)))
                    + (jobPage != null ? string.Empty : LantavoTracer.Format($"'{{0}}' is null.\n", nameof(jobPage)))
                    + (pageDetail != null ? string.Empty : LantavoTracer.Format($"'{{0}}' is null.\n", nameof(pageDetail)));

                if (!string.IsNullOrEmpty(errorText))
                {
                    LantavoTracer.TraceThisCannotHappen(
                        errorText.FlatLine());

                    return;
                }

                if (_addPagesSuccessively)
                {
                    AddSubProcessForFileInteraction(interactionId, false, 4 + indexWithinPageDetails, (jf, fi) =>
                    {
                        // Providers are set before the page is merged so its initialization can
                        // use them.
                        if (jobPage != null)
                        {
                            jobPage.SetProvidersRecursively(Providers);

                            jobPage.InitializeManuallyRecursively();
                        }

                        lock (jf)
                        {
                            if (jf.JobItem != null)
                            {
                                jf.MergeJobPageIntoJobFile(jobPage!, pageDetail);

                                jobPage!.RefreshPageDetail();

                                // Only this page receives backup content; the null file argument
                                // skips the file-level copy.
                                bool gotBackup = CopyContentFromBackup(
                                customId!.Value,
                                    fi,
                                    null,
                                    new[] { jobPage! });

                                SetTargetToJobAreas(customId!.Value, jobPage!.JobAreas);

                                ReorderDuringReconstruction(jf.JobItem, gotBackup);

                                foreach (var ja in jobPage.JobAreas)
                                {
                                    ja.CalculateEffectiveScalingPlacement(false);
                                }
                            }
                        }
                    });
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        // this method is called, when the client has no notified engine (i.e. it has no ability to calculate file details by itself)
        public void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, ILantavoFileInfoBasic? fileInfoBasic, bool isExtended, bool detectColor)
        {
            try
            {
                string errorText = string.Empty
                    + (customId.HasValue ? string.Empty : LantavoTracer.Format($"'{{0}}' is null.\n", nameof(customId)))
                    + (fileInfoBasic != null ? string.Empty : LantavoTracer.Format($"'{{0}}' is null.\n", nameof(fileInfoBasic)));

                if (!string.IsNullOrEmpty(errorText))
                {
                    LantavoTracer.TraceThisCannotHappen(
                        errorText.FlatLine());

                    return;
                }

                // The thrown exception is caught and traced below, so a missing engine turns the
                // request into a no-op.
                if (GraphicsEngineProvider == null)
                {
                    throw new InvalidOperationException("Graphics engine provider is null");
                }

                GraphicsEngineProvider.CalculateFileDetails(interactionId, customId!.Value, fileInfoBasic!, isExtended, detectColor);
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// A null or empty id list does nothing, but a missing engine provider is still traced as
        /// an exception.
        /// </summary>
        public void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid>? interactionIds)
        {
            try
            {
                if (GraphicsEngineProvider == null)
                {
                    throw new InvalidOperationException("Graphics engine provider is null");
                }

                if (interactionIds != null && interactionIds.Any())
                {
                    GraphicsEngineProvider.CancelFileDetailCalculation(interactionIds);
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Blocks on the service call. A returned subset gets providers and initialization before
        /// use; null means the job was not found.
        /// </summary>
        public LantavoJobItemSubset? GetJobItemSubset(long jobId)
        {
            return CommunicationContext.Execute(service =>
            {
                var result = service.ServiceGetJobItemSubset(jobId);

                if (result != null)
                {
                    if (Providers != null)
                    {
                        result.SetProvidersRecursively(Providers);

                        result.InitializeManuallyRecursively();
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Providers are not set!");
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo("Job not found.");
                }

                return result;
            },
            "service.ServiceGetJobItemSubset(jobId)",
            nameof(GetJobItemSubset));
        }

        /// <summary>
        /// Returns the service's answer; the controller's catalogs are not changed.
        /// </summary>
        public bool UpdateTemplate(Guid templateId, LantavoJobItem? templateJob)
        {
            return CommunicationContext.Execute(service =>
            {
                return service.ServiceUpdateTemplate(templateId, templateJob);
            },
            "service.ServiceUpdateTemplate(templateId, jobTemplate)",
            nameof(UpdateTemplate));
        }

        /// <summary>
        /// The reference page is sent by position; -1 means no page was given or the page is not in
        /// this job. Guid.Empty comes back when there is no job item or the service call fails.
        /// </summary>
        public Guid CreateTemplateFromJob(Guid jobKey, string displayName, LantavoJobPage? referencePage, string userSid, bool isPrivate)
        {
            var templateId = Guid.Empty;

            if (TryGetJobItemNotNull(jobKey, out LantavoJobItem? jobItem))
            {
                try
                {
                    var pageIndex = -1;

                    if (referencePage != null)
                    {
                        pageIndex = jobItem.JobPages.IndexOf(referencePage);
                    }

                    templateId = CommunicationContext.ExecuteNoCatch(service =>
                    {
                        return service.ServiceCreateTemplate(jobItem, pageIndex, displayName, userSid, isPrivate);
                    },
                    "service.ServiceCreateTemplate(jobItem, pageIndex, displayName, userSid, isPrivate)",
                    nameof(CreateTemplateFromJob));
                }
                catch (CommunicationException exc)
                {
                    // A communication failure is only traced; the caller gets Guid.Empty.
                    LantavoTracer.TraceException(exc, "THIS CATCH IS A TEMPORARY FIX ONLY.");
                }
            }

            return templateId;
        }

        /// <summary>
        /// The job's settings, without pages, are first copied into the working template, so the
        /// new template reflects the job as it is now. Guid.Empty is returned when there is no
        /// working template.
        /// </summary>
        public Guid CreateTemplateFromWorkingTemplate(Guid jobKey, string displayName, string userSid, bool isPrivate)
        {
            var templateId = Guid.Empty;

            if (_jobInfoCatalog.TryGetValue(jobKey, out LantavoJobItemsControllerJobInfo? jobInfo)
                && jobInfo.WorkingTemplate != null)
            {
                jobInfo.WorkingTemplate.CopyContentFrom(jobInfo.JobItem, LantavoCopyContentMode.WithoutJobPages, copyCreationTimestamp: true);

                try
                {
                    templateId = CommunicationContext.ExecuteNoCatch(service =>
                    {
                        return service.ServiceCreateTemplate(jobInfo.WorkingTemplate, -1, displayName, userSid, isPrivate);
                    },
                    "service.ServiceCreateTemplate(catalogJobInfo.WorkingTemplate, -1, displayName, userSid, isPrivate)",
                    nameof(CreateTemplateFromWorkingTemplate));
                }
                catch (CommunicationException exc)
                {
                    // A communication failure is only traced; the caller gets Guid.Empty.
                    LantavoTracer.TraceException(exc, "THIS CATCH IS A TEMPORARY FIX ONLY.");
                }
            }

            return templateId;
        }

        /// <summary>
        /// Has no exception handling, so anything ExecuteNoCatch throws reaches the caller; the
        /// same holds for RenameTemplate and SetTemplatePrivacy.
        /// </summary>
        public void DeleteTemplate(Guid templateId)
        {
            CommunicationContext.ExecuteNoCatch(service =>
            {
                service.ServiceDeleteTemplate(templateId);
            },
            "service.ServiceDeleteTemplate(templateId)",
            nameof(DeleteTemplate));
        }

        public void RenameTemplate(Guid templateId, string newName)
        {
            CommunicationContext.ExecuteNoCatch(service =>
            {
                service.ServiceRenameTemplate(templateId, newName);
            },
            "service.ServiceRenameTemplate(templateId, newName)",
            nameof(RenameTemplate));
        }

        public void SetTemplatePrivacy(Guid templateId, bool isPrivate)
        {
            CommunicationContext.ExecuteNoCatch(service =>
            {
                service.ServiceSetTemplatePrivacy(templateId, isPrivate);
            },
            "service.ServiceSetTemplatePrivacy(templateId, isPrivate)",
            nameof(SetTemplatePrivacy));
        }

        /// <summary>
        /// Public entry point that checks the argument; RequestExtendedFileSizeDetection does the
        /// work.
        /// </summary>
        public void RequestExtendedFileDetails(LantavoJobFile jobFile)
        {
            if (jobFile == null)
            {
                throw new ArgumentNullException(nameof(jobFile));
            }

            RequestExtendedFileSizeDetection(jobFile);
        }

        /// <summary>
        /// A page without a file has nothing to inspect, so it is rejected before the owning file
        /// is passed on.
        /// </summary>
        public void RequestExtendedFileDetails(LantavoJobPage jobPage)
        {
            if (jobPage == null)
            {
                throw new ArgumentNullException(nameof(jobPage));
            }

            if (jobPage.JobFile == null)
            {
                throw new ArgumentException($"{nameof(LantavoJobPage.JobFile)} cannot be null.", nameof(jobPage));
            }

            RequestExtendedFileSizeDetection(jobPage.JobFile);
        }

        /// <summary>
        /// With modifyExistingPages every page of the job is changed. Otherwise the list is empty,
        /// and only the job's settings and the working template take the template. Modifying pages
        /// assumes a job item is present.
        /// </summary>
        public void ApplyTemplate(Guid jobKey, Guid templateId, bool modifyExistingPages, bool createWorkingTemplate)
        {
            bool result;

            LantavoJobItemsControllerJobInfo jobInfo;

            lock (_jobCatalogLock)
            {
                result = _jobInfoCatalog.TryGetValue(jobKey, out jobInfo);
            }

            if (result)
            {
                List<LantavoJobPage> pagesToModify = new List<LantavoJobPage>();

                if (modifyExistingPages)
                {
                    pagesToModify.AddRange(jobInfo.JobItem!.AllJobPages());
                }

                ApplyTemplate(jobKey, templateId, pagesToModify, createWorkingTemplate);
            }
        }

        /// <summary>
        /// Loads the template, retires the old working template on the server, records the new
        /// template id, and copies the template into the chosen pages, the job item and the working
        /// template. Only InvalidOperationException is caught.
        /// </summary>
        public void ApplyTemplate(Guid jobKey, Guid templateId, IEnumerable<LantavoJobPage> pagesToModify, bool createWorkingTemplate)
        {
            if (pagesToModify == null)
            {
                throw new ArgumentNullException(nameof(pagesToModify));
            }

            bool result;

            LantavoJobItemsControllerJobInfo jobInfo;

            lock (_jobCatalogLock)
            {
                result = _jobInfoCatalog.TryGetValue(jobKey, out jobInfo);
            }

            if (result)
            {
                try
                {
                    // Asks the service for the template, creating a working template when
                    // requested. The received item gets providers and initialization before use.
                    LantavoJobTemplate? template = CommunicationContext.Execute(service =>
                    {
                        var tmpResult = service.ServiceGetTemplate(templateId, createWorkingTemplate);

                        if (Providers != null && tmpResult != null && tmpResult.JobItem != null)
                        {
                            tmpResult.JobItem.SetProvidersRecursively(Providers);

                            tmpResult.JobItem.InitializeManuallyRecursively();
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Providers are not set!");
                        }

                        return tmpResult;
                    },
                    "service.ServiceGetTemplate(templateId, createWorkingTemplate)",
                    nameof(ApplyTemplate));

                    // The old id must be retired before the next line overwrites it, or it would
                    // be lost.
                    CommunicationContext.Execute(service =>
                    {
                        service.ServiceRetireWorkingTemplate(jobInfo.TemplateId);
                    },
                    "service.ServiceRetireWorkingTemplate(catalogJobInfo.TemplateId)",
                    nameof(ApplyTemplate));

                    jobInfo.TemplateId = template!.Id;

                    // Templates carry one file (see the check in
                    // ServiceCallbackHandleJobItemResult); its content is applied to every page.
                    LantavoJobFile template_jobFile = template.JobItem!.JobFiles.First();

                    foreach (LantavoJobPage page in pagesToModify)
                    {
                        page.ApplyTemplateContentFrom(template_jobFile);

                        foreach (LantavoJobArea jobArea in page.JobAreas)
                        {
                            // Adaptive print quality values were calculated for the old settings,
                            // so they are cleared for recalculation.
                            jobArea.PrintQualitySetting.ClearCalculatedAdaptiveValues();
                        }
                    }

                    // The job type is saved and restored around the copy, so a template cannot
                    // turn a print job into another type.
                    var jobType = jobInfo.JobItem!.JobType;

                    // Secure printing modes from the template are limited to those the user
                    // accounting allows.
                    jobInfo.JobItem.CopyContentFrom(template.JobItem, LantavoCopyContentMode.WithoutJobPages, copyCreationTimestamp: true, includedSecurePrintingModes: _userAccountingController.AllowedSecurePrintingModes);

                    jobInfo.JobItem.JobType = jobType;

                    // Assumes the job has a working template. It receives the full template, pages
                    // included, and then the scan settings and page content of the template's
                    // file.
                    jobInfo.WorkingTemplate!.CopyContentFrom(template.JobItem, LantavoCopyContentMode.WithJobPages, copyCreationTimestamp: true, includedSecurePrintingModes: _userAccountingController.AllowedSecurePrintingModes);

                    foreach (var wt_jobFile in jobInfo.WorkingTemplate.JobFiles)
                    {
                        if ((wt_jobFile.ScanSetting != null) && (template_jobFile.ScanSetting != null))
                        {
                            wt_jobFile.ScanSetting.CopyContentFromForTemplate(template_jobFile.ScanSetting);

                            wt_jobFile.ScanSetting.ClearCalculatedAdaptiveValues();
                        }

                        foreach (var wt_jp in wt_jobFile.JobPages)
                        {
                            wt_jp.ApplyTemplateContentFrom(template_jobFile);
                        }

                        foreach (LantavoJobArea jobArea in wt_jobFile.AllJobAreas())
                        {
                            jobArea.PrintQualitySetting.ClearCalculatedAdaptiveValues();
                        }
                    }
                }
                catch (InvalidOperationException exc)
                {
                    LantavoTracer.TraceException(exc);
                }
            }
        }

        /// <summary>
        /// Clears both catalogs whichever storage key is in use, so no stored accounting data
        /// survives.
        /// </summary>
        public void ResetAccountingSetting()
        {
            lock (_jobCatalogLock)
            {
                _accountingSettingCatalogByKey.Clear();

                _accountingSettingCatalogByType.Clear();
            }
        }

        /// <summary>
        /// Copies reconstruction data from source to target when both exist. A null original name
        /// on the source keeps the target's, turning null into empty. Download path and source file
        /// are copied even when null, and page details are matched by PageIndex.
        /// </summary>
        private static void CopyFileDetailPropertiesForJobReconstruction(LantavoJobFile target, LantavoJobFile source)
        {
            if (source is not null && target is not null)
            {
                var sourceFileDetail = source.FileDetail;

                var targetFileDetail = target.FileDetail;

                if (sourceFileDetail is not null && targetFileDetail is not null)
                {
                    var originalFileName = sourceFileDetail.OriginalFileName;

                    if (originalFileName is not null)
                    {
                        targetFileDetail.OriginalFileName = originalFileName;
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("'sourceFileDetail.OriginalFileName' is null. Does not get applied to 'targetFileDetail.OriginalFileName'.");

                        if (targetFileDetail.OriginalFileName is null)
                        {
                            targetFileDetail.OriginalFileName = string.Empty;

                            LantavoTracer.TraceWarning("'targetFileDetail.OriginalFileName' is null. Set to String.Empty now.");
                        }
                    }

                    targetFileDetail.DownloadFilePath = sourceFileDetail.DownloadFilePath;

                    targetFileDetail.DownloadingSourceFile = sourceFileDetail.DownloadingSourceFile;

                    foreach (var targetPage in targetFileDetail.PageDetails)
                    {
                        var sourcePage = sourceFileDetail.PageDetails.FirstOrDefault(x => x.PageIndex == targetPage.PageIndex);

                        // A target page with no source page of the same index gets null, which the
                        // page helper ignores.
                        CopyPageDetailPropertiesForJobReconstruction(targetPage, sourcePage);
                    }
                }

                target.OriginalFileName = source.OriginalFileName;
            }
        }

        /// <summary>
        /// Copies only meaningful values: an inked area larger than zero and a legend location
        /// other than None. Empty source values never overwrite the target's.
        /// </summary>
        private static void CopyPageDetailPropertiesForJobReconstruction(LantavoPageDetail target, LantavoPageDetail source)
        {
            if (source is not null && target is not null)
            {
                if (source.InkedArea.Area > 0)
                {
                    target.InkedArea.CopyContent(source.InkedArea);
                }

                if (source.LegendLocation != LantavoCorner.None)
                {
                    target.LegendLocation = source.LegendLocation;
                }
            }
        }

        /// <summary>
        /// Returns true whenever the transfer manager holds a backup for the key, even if no backup
        /// file has this index. The file and pages are then left as they are and only traced.
        /// </summary>
        private bool CopyContentFromBackup(Guid jobKey, int fileIndex, LantavoJobFile? jobFile, IEnumerable<LantavoJobPage>? jobPages)
        {
            bool result;

            LantavoJobItem? backupJob = null;

            result = _jobTransferManager is not null && _jobTransferManager.TryGetJobForBackup(jobKey, out backupJob);

            if (result)
            {
                LantavoJobFile? backupFile = backupJob!.JobFiles
                        .SingleOrFirstOrDefault(f => f.FileIndex == fileIndex,
                        f => LantavoTracer.TraceThisCannotHappen("More than one file has {0}.", f.GetMemberNameAndValue(x => x.FileIndex)));

                if (backupFile == null)
                {
                    LantavoTracer.TraceThisCannotHappen("No file has FileIndex {0}.", fileIndex);
                }
                else
                {
                    if (jobFile != null)
                    {
                        jobFile.CopyContentFrom(backupFile, LantavoCopyContentMode.Full);

                        // File-based backups skip the file detail copy, so only backups of other
                        // job types restore detail fields here.
                        if (!backupJob.JobType.HasFlag(LantavoJobTypes.File))
                        {
                            CopyFileDetailPropertiesForJobReconstruction(jobFile, backupFile);
                        }
                    }

                    if (jobPages != null)
                    {
                        foreach (LantavoJobPage jobPage in jobPages)
                        {
                            LantavoJobPage? backupPage = backupFile.JobPages
                                .SingleOrFirstOrDefault(p => p.PageIndex == jobPage.PageIndex,
                                p => LantavoTracer.TraceThisCannotHappen("More than one page has {0}.", p.GetMemberNameAndValue(x => x.PageIndex)));

                            if (backupPage != null)
                            {
                                // Copies the first area, panel and object of each matching page.
                                // Both the page and its backup must have at least one of each, or
                                // the indexing throws.
                                LantavoJobArea ja = jobPage.JobAreas[0];

                                LantavoJobArea backupJa = backupPage.JobAreas[0];

                                LantavoJobPanel jp = ja.JobPanels[0];

                                LantavoJobPanel backupJp = backupJa.JobPanels[0];

                                LantavoJobObject jo = jp.JobObjects[0];

                                LantavoJobObject backupJo = backupJp.JobObjects[0];

                                jobPage.CopyContentFrom(backupPage, LantavoCopyContentMode.Full);

                                CopyPageDetailPropertiesForJobReconstruction(jobPage.PageDetail, backupPage.PageDetail);

                                ja.CopyContentFrom(backupJa, LantavoCopyContentMode.Full);

                                jp.CopyContentFrom(backupJp, LantavoCopyContentMode.Full);

                                jo.CopyContentFrom(backupJo, LantavoCopyContentMode.Full);

                                // Finally the selected area fields are copied, such as media,
                                // print mode, stamp, feeder request, folding and exit tray.
                                CopyContentFromBackup(ja, backupJa);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Copies only these area fields. Media and print mode identifiers are updated in place
        /// rather than replaced.
        /// </summary>
        private static void CopyContentFromBackup(LantavoJobArea jobArea, LantavoJobArea backupJobArea)
        {
            jobArea.MediaIdentifier.UpdateComplexFrom(backupJobArea.MediaIdentifier);

            jobArea.PrintModeIdentifier.UpdateComplexFrom(backupJobArea.PrintModeIdentifier);

            jobArea.StampId = backupJobArea.StampId;

            jobArea.RequestedFeederMediaSizeId = backupJobArea.RequestedFeederMediaSizeId;

            jobArea.RequestedFeederType = backupJobArea.RequestedFeederType;

            jobArea.Finishing.FoldingId = backupJobArea.Finishing.FoldingId;

            jobArea.Finishing.ExitTray = backupJobArea.Finishing.ExitTray;
        }

        /// <summary>
        /// Does nothing for an unknown key, so areas keep whatever target they came with.
        /// </summary>
        private void SetTargetToJobAreas(Guid jobKey, IEnumerable<LantavoJobArea> jobAreas)
        {
            if (_jobInfoCatalog.TryGetValue(jobKey, out LantavoJobItemsControllerJobInfo? jobInfo))
            {
                foreach (LantavoJobArea jobArea in jobAreas)
                {
                    jobArea.TargetId = jobInfo.TargetId;
                }
            }
        }

        /// <summary>
        /// Fills in a default title and renumbers files 0, 1, 2… in list order, so indices 0, 3 and
        /// 5 become 0, 1 and 2, then hands the job to DoSubmitJob.
        /// </summary>
        private bool SubmitJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, Guid authenticationToken)
        {
            if (jobItem != null)
            {
                jobItem.CalculateDefaultJobTitle();

                var jobFiles = jobItem.JobFiles.ToArray();

                for (short i = 0; i < jobFiles.Length; i++)
                {
                    jobFiles[i].FileIndex = i;
                }

                return DoSubmitJob(jobItem, submissionMode, authenticationToken);
            }

            LantavoTracer.TraceWarning("Could not submit the job, because the job item was null.");

            return false;
        }

        /// <summary>
        /// Copy jobs are charged for scanning before the job is sent. The method returns false only
        /// on a CommunicationException; other exceptions reach the caller.
        /// </summary>
        protected virtual bool DoSubmitJob(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, Guid authenticationToken)
        {
            if (jobItem != null)
            {
                if (jobItem != null && jobItem.JobType.HasAny(_jobTypesForCopy))
                {
                    _scanAccountingController.DoScanAccounting(jobItem);
                }

                try
                {
                    CommunicationContext.ExecuteNoCatch(service =>
                    {
                        service.ServiceSubmitJobItem(jobItem, submissionMode, authenticationToken);
                    },
                    "service.ServiceSubmitJobItem(jobItem, submissionMode, authenticationToken)",
                    nameof(DoSubmitJob));

                    LantavoTracer.TraceInfo("Successfully submitted the job \"{0}\" with id {1} ({2} pages).", jobItem.JobTitle, jobItem.Id, jobItem.JobPages.Count);
                }
                catch (CommunicationException exc)
                {
                    LantavoTracer.TraceException(exc, "THIS CATCH IS A TEMPORARY FIX ONLY.");

                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Asks the server to undo the reopening of a job; false on a communication failure.
        /// </summary>
        private bool CloseJobItem(LantavoJobItem jobItem)
        {
            if (jobItem != null)
            {
                try
                {
                    CommunicationContext.ExecuteNoCatch(service =>
                    {
                        service.ServiceUndoOpenJobItem(jobItem.Id);
                    },
                    "service.ServiceUndoOpenJobItem(jobItem.Id)",
                    nameof(CloseJobItem));
                }
                catch (CommunicationException exc)
                {
                    LantavoTracer.TraceException(exc, "THIS CATCH IS A TEMPORARY FIX ONLY.");

                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a new custom id, queues the catalog update that stores it on the job info, and
        /// sends the request right away. The dispatcher action is not awaited here, unlike in the
        /// async overload below.
        /// </summary>
        private bool RequestJobItem(Guid jobKey, LantavoJobTypes jobType, long? jobItemId, bool? onlyNotPrintedItems, LantavoTemplateType overrideTemplateType, Guid overrideTemplateId, string securityToken, bool doColorDetection, bool ignoreFileExtensionCheck)
        {
            var newCustomId = Guid.NewGuid();

            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                lock (_jobCatalogLock)
                {
                    // Passing a null item keeps an existing job info's item, but clears its
                    // template id and working template until the service replies.
                    AddOrUpdateJobInfo(jobKey, null, Guid.Empty, null, LantavoJobItemResult.None, doColorDetection, ignoreFileExtensionCheck);

                    _jobInfoCatalog[jobKey].CustomId = newCustomId;
                }
            });

            return RequestJobItemPost(jobType, jobItemId, onlyNotPrintedItems, overrideTemplateType, overrideTemplateId, securityToken, newCustomId);
        }

        /// <summary>
        /// Same as RequestJobItem, but the request is sent only after the dispatcher has stored the
        /// custom id on the job info.
        /// </summary>
        private async Task<bool> RequestJobItemAsync(Guid jobKey, LantavoJobTypes jobType, long? jobItemId, bool? onlyNotPrintedItems, LantavoTemplateType overrideTemplateType, Guid overrideTemplateId, string securityToken, bool doColorDetection, bool ignoreFileExtensionCheck)
        {
            var newCustomId = Guid.NewGuid();

            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                lock (_jobCatalogLock)
                {
                    AddOrUpdateJobInfo(jobKey, null, Guid.Empty, null, LantavoJobItemResult.None, doColorDetection, ignoreFileExtensionCheck);

                    _jobInfoCatalog[jobKey].CustomId = newCustomId;
                }
            })
            .ConfigureAwait(false);

            return RequestJobItemPost(jobType, jobItemId, onlyNotPrintedItems, overrideTemplateType, overrideTemplateId, securityToken, newCustomId);
        }

        /// <summary>
        /// Sends one of three service requests and returns true when it was sent; false when logged
        /// off or on a communication failure. A new job is built when no job item id is given or
        /// the type lacks the Printing flag.
        /// </summary>
        private bool RequestJobItemPost(LantavoJobTypes jobType, long? jobItemId, bool? onlyNotPrintedItems, LantavoTemplateType overrideTemplateType, Guid overrideTemplateId, string securityToken, Guid newCustomId)
        {
            bool success;

            if (ConnectionController.IsLoggedOn)
            {
                try
                {
                    if (jobItemId == null || !jobType.HasFlag(LantavoJobTypes.Printing))
                    {
                        LantavoTemplateRequestOption templateOptions = new LantavoTemplateRequestOption();

                        // Picks the first template setting whose job type mask contains all flags
                        // of jobType. With jobType ColorCopying, a setting for
                        // Copying|ColorCopying matches. A missing setting or one of type None
                        // falls back to General.
                        var templateSetting = _templateSettings?.FirstOrDefault(x => x.JobTypes.HasFlag(jobType));

                        if (templateSetting == null)
                        {
                            templateOptions.RequestedTemplateType = LantavoTemplateType.General;
                        }
                        else
                        {
                            templateOptions.RequestedTemplateType = templateSetting.NewJobTemplateType;

                            if (templateOptions.RequestedTemplateType == LantavoTemplateType.None)
                            {
                                templateOptions.RequestedTemplateType = LantavoTemplateType.General;
                            }

                            templateOptions.TemplateId = templateSetting.NewJobTemplateId;
                        }

                        // An explicit template type such as ResetJobItem's wins over the template
                        // settings and brings its own template id.
                        if (overrideTemplateType != LantavoTemplateType.None)
                        {
                            templateOptions.RequestedTemplateType = overrideTemplateType;

                            templateOptions.TemplateId = overrideTemplateId;
                        }

                        templateOptions.JobType = jobType;

                        templateOptions.CreateWorkingTemplate = true;

                        CommunicationContext.ExecuteNoCatch(service =>
                        {
                            service.ServiceConstructNewJobItem(newCustomId, templateOptions);
                        },
                        "service.ServiceConstructNewJobItem(newCustomId, templateOptions)",
                        nameof(RequestJobItemPost));

                        success = true;
                    }
                    else if (onlyNotPrintedItems.HasValue)
                    {
                        CommunicationContext.ExecuteNoCatch(service =>
                        {
                            service.ServiceConstructNewJobItemFromExisting(newCustomId, jobItemId.Value, onlyNotPrintedItems.Value, true, securityToken, overrideTemplateType == LantavoTemplateType.Job);
                        },
                        "service.ServiceConstructNewJobItemFromExisting(newCustomId, jobItemId.Value, onlyNotPrintedItems.Value, true, securityToken, templateOptions)",
                        nameof(RequestJobItemPost));

                        success = true;
                    }
                    else
                    {
                        CommunicationContext.ExecuteNoCatch(service =>
                        {
                            service.ServiceOpenJobItem(newCustomId, jobItemId.Value, true, securityToken);
                        },
                        "service.ServiceOpenJobItem(newCustomId, jobItemId.Value, true, securityToken)",
                        nameof(RequestJobItemPost)
                        );

                        success = true;
                    }
                }
                catch (CommunicationException exc)
                {
                    LantavoTracer.TraceException(exc, "THIS CATCH IS A TEMPORARY FIX ONLY.");

                    success = false;
                }
            }
            else
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Sends the request on a pool thread and polls the catalogs every 100 ms. It waits until
        /// both hold the key, the two entries are the same non-null item and a template id is set.
        /// It returns null after 30 s or when the request was not sent.
        /// </summary>
        private Task<LantavoJobItem?> RequestJobItemAsync(Guid jobKey, LantavoJobTypes jobType, long? jobItemId, bool? onlyNotPrintedItems, LantavoTemplateType overrideTemplateType, Guid overrideTemplateId, string securityToken)
        {
            return Task.Run(async () =>
            {
                LantavoJobItem? result;

                if (await RequestJobItemAsync(jobKey, jobType, jobItemId, onlyNotPrintedItems, overrideTemplateType, overrideTemplateId, securityToken, false, false).ConfigureAwait(false))
                {
                    LantavoTracer.TraceInfo("waiting for JobItem ...");

                    // 30000 ms, measured from startTime on each failed poll.
                    double timeOut = 30000;

                    double waitingMilliseconds = 0;

                    DateTime startTime = DateTime.Now;

                    bool jobKeyFound;
                    bool hasJobItem;
                    bool hasTemplateId;
                    bool isOk;

                    do
                    {
                        LantavoJobItemsControllerJobInfo? jobInfo;

                        bool keyFoundInJobInfos = _jobInfoCatalog.TryGetValue(jobKey, out jobInfo);

                        bool keyFoundInJobItems = JobItems.TryGetValue(jobKey, out result);

                        jobKeyFound = keyFoundInJobInfos && keyFoundInJobItems;

                        // Comparing the info's item with the catalog entry guards against reading
                        // one catalog before the other has been updated.
                        hasJobItem = jobKeyFound && jobInfo != null && jobInfo.JobItem == result && result != null;

                        hasTemplateId = jobKeyFound && jobInfo != null && jobInfo.TemplateId != Guid.Empty;

                        LantavoTracer.TraceDebug($"waiting for JobItem ... {nameof(waitingMilliseconds)}={{0}}, {nameof(jobKeyFound)}={{1}}, {nameof(hasJobItem)}={{2}}, {nameof(hasTemplateId)}={{3}}", waitingMilliseconds, jobKeyFound, hasJobItem, hasTemplateId);

                        isOk = hasJobItem && hasTemplateId;

                        if (!isOk)
                        {
                            // Blocks the pool thread between polls instead of awaiting.
                            Task.Delay(100).Wait();

                            waitingMilliseconds = (DateTime.Now - startTime).TotalMilliseconds;
                        }
                    }
                    while ((waitingMilliseconds < timeOut) && !isOk);

                    if (isOk)
                    {
                        LantavoTracer.TraceInfo("JobItem available [ms]: {0}", waitingMilliseconds);
                    }
                    else
                    {
                        LantavoTracer.TraceError("TimeOut while waiting! (TimeOut [ms]: {0}, JobItemsController)", timeOut);

                        result = null;
                    }
                }
                else
                {
                    result = null;
                }
                return result;
            });
        }

        /// <summary>
        /// Sets jobItem to null and returns false for an unknown key or a pending item; callers use
        /// it only when it returns true.
        /// </summary>
        private bool TryGetJobItemNotNull(Guid jobKey, out LantavoJobItem jobItem)
        {
            bool result;

            if (_jobInfoCatalog.TryGetValue(jobKey, out LantavoJobItemsControllerJobInfo? jobInfo))
            {
                jobItem = jobInfo.JobItem!;

                result = jobItem != null;
            }
            else
            {
                jobItem = null!;

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Creates or updates the job info for a key and keeps the item catalog in step. It closes
        /// a reopened job whose item is replaced, drops infos whose request failed, and raises Add
        /// or Replace events after the lock is released.
        /// </summary>
        private void AddOrUpdateJobInfo(Guid jobKey, LantavoJobItem? jobItem, Guid templateId, LantavoJobItem? workingTemplate, LantavoJobItemResult result, bool doColorDetection, bool ignoreFileExtensionCheck)
        {
            bool keyFoundInJobInfos;

            bool keyFoundInJobItems;

            LantavoJobItemsControllerJobInfo jobInfo;

            LantavoJobItem oldJobItem;

            // Checked before taking the lock; the result becomes the job info's RequiresValidation
            // flag.
            var hasBackup = _jobTransferManager != null && _jobTransferManager.ContainsBackupJob(jobKey);

            lock (_jobCatalogLock)
            {
                keyFoundInJobInfos = _jobInfoCatalog.TryGetValue(jobKey, out jobInfo);
                keyFoundInJobItems = _jobItemCatalog.TryGetValue(jobKey, out oldJobItem);

                if (keyFoundInJobInfos != keyFoundInJobItems)
                {
                    LantavoTracer.TraceThisCannotHappen(
                        "JobKey key '{0}' was found {1}in JobInfos but {2}in JobItems.",
                        jobKey,
                        keyFoundInJobInfos ? "" : "not ",
                        keyFoundInJobInfos ? "not " : "");
                }

                if (!keyFoundInJobInfos)
                {
                    // The color and extension flags are set only when the info is created; later
                    // updates leave them as they are.
                    jobInfo = new LantavoJobItemsControllerJobInfo(jobKey, Providers.SecurePrintingValidationProvider)
                    {
                        DoColorDetection = doColorDetection,
                        IgnoreFileExtensionCheck = ignoreFileExtensionCheck
                    };

                    try
                    {
                        _ = _jobInfoCatalog.TryAdd(jobKey, jobInfo);
                    }
                    catch (OverflowException)
                    {
                        // ConcurrentDictionary.TryAdd throws OverflowException when the dictionary
                        // is full; it is rethrown unchanged.
                        throw;
                    }
                }
                else
                {
                    // A different item replaces the current one: a reopened old item is closed on
                    // the server, and its files' pending work is cancelled.
                    if (jobInfo.JobItem != jobItem)
                    {
                        if (jobInfo.WasReopened)
                        {
                            var jobClosed = CloseJobItem(jobInfo.JobItem);

                            LantavoTracer.TraceInfo("CloseJob={0}, closed={1}.", jobInfo.JobItem, jobClosed);
                        }

                        if (jobInfo.JobItem != null)
                        {
                            HandleJobFilesRemoval(jobInfo.JobItem.JobFiles);
                        }
                    }
                    else if (jobItem == null && jobInfo.JobItem == null)
                    {
                        // A cancelled or failed request that never produced an item removes the
                        // job entirely. The early return skips the Add and Replace events, and
                        // RemoveJobInfo raises Remove events instead.
                        if (result == LantavoJobItemResult.Cancelled || result == LantavoJobItemResult.Error)
                        {
                            RemoveJobInfo(jobKey, true, true);

                            return;
                        }
                    }
                }

                if (workingTemplate != null && workingTemplate.JobFiles.Any())
                {
                    try
                    {
                        // The target comes from the first area of the working template's first
                        // page. Any missing level throws a NullReferenceException, which sets -1.
                        jobInfo.TargetId = workingTemplate.JobFiles.FirstOrDefault()!.JobPages.FirstOrDefault()!.JobAreas.FirstOrDefault()!.TargetId;
                    }
                    catch (NullReferenceException)
                    {
                        jobInfo.TargetId = -1;
                    }
                }

                // Preparation statuses are recalculated from file details only for a newly
                // attached item, not when the same item is passed again.
                if (jobItem != null && (jobInfo.JobItem != jobItem))
                {
                    // update accounting related PreparationStatuses
                    foreach (LantavoJobFile jf in jobItem.JobFiles)
                    {
                        jf.AdjustPreparationProgressRelatedPropertiesFromFileDetail();
                    }
                }

                if (workingTemplate != null)
                {
                    // update accounting related PreparationStatuses
                    foreach (LantavoJobFile jf in workingTemplate.JobFiles)
                    {
                        jf.AdjustPreparationProgressRelatedPropertiesFromFileDetail();
                    }
                }

                if (jobItem?.AccountingSetting != null)
                {
                    jobItem.AccountingSetting.Providers = Providers;
                }

                // This first write puts the info's current item, which is null for a new key, into
                // the item catalog before the new item is assigned below.
                _jobItemCatalog[jobKey] = jobInfo.JobItem!;

                jobInfo.Result = result;

                jobInfo.TemplateId = templateId;

                jobInfo.WorkingTemplate = workingTemplate;

                // The JobItem setter moves event subscriptions and recalculates WasReopened,
                // NextFileIndex and IsSubmittable.
                jobInfo.JobItem = jobItem;

                jobInfo.RequiresValidation = hasBackup;

                // Certain actions (like Merge) may remove the JobItem from the JobItems container
                _jobItemCatalog[jobKey] = jobInfo.JobItem!;
            }

            // A new key raises Add for both the info and the item. An existing key raises Replace
            // only when the item changed or a result other than None arrived.
            if (!keyFoundInJobInfos)
            {
                OnJobInfoChanged(new LantavoJobInfoChangedEventArgs(LantavoJobInfoChangedAction.Add, jobKey, jobInfo));
                OnJobItemChanged(new LantavoJobItemChangedEventArgs(LantavoJobItemChangedAction.Add, jobKey, jobInfo.JobItem, result));
            }
            else
            {
                if (oldJobItem != jobInfo.JobItem || result != LantavoJobItemResult.None)
                {
                    OnJobItemChanged(new LantavoJobItemChangedEventArgs(LantavoJobItemChangedAction.Replace, jobKey, oldJobItem, jobInfo.JobItem, result));
                }
            }
        }

        /// <summary>
        /// Removes a job info and its item, unsubscribes the info, retires its working template on
        /// the server when logged on, optionally closes a reopened job and removes the backup, and
        /// cancels work on its files. Remove events are raised after the lock is released.
        /// </summary>
        private void RemoveJobInfo(Guid jobKey, bool removeBackup, bool closeJobItemIfReopened)
        {
            bool keyFoundInJobInfos;

            bool keyFoundInJobItems;

            LantavoJobItemsControllerJobInfo removedJobInfo;

            LantavoJobItem removedJobItem = null!;

            lock (_jobCatalogLock)
            {
                keyFoundInJobInfos = _jobInfoCatalog.TryRemove(jobKey, out removedJobInfo);

                if (keyFoundInJobInfos)
                {
                    removedJobInfo.Retire();

                    if (ConnectionController.IsLoggedOn)
                    {
                        try
                        {
                            // A failure to retire the template is only traced, so the local
                            // removal still completes.
                            CommunicationContext.Execute(service =>
                            {
                                service.ServiceRetireWorkingTemplate(removedJobInfo.TemplateId);
                            },
                            "service.ServiceRetireWorkingTemplate(removedJobInfo.TemplateId)",
                            nameof(RemoveJobInfo));
                        }
                        catch (Exception exc)
                        {
                            LantavoTracer.TraceException(exc);
                        }
                    }

                    if (closeJobItemIfReopened && removedJobInfo.WasReopened)
                    {
                        var jobClosed = CloseJobItem(removedJobInfo.JobItem);

                        LantavoTracer.TraceInfo("CloseJob={0}, closed={1}.", removedJobInfo.JobItem, jobClosed);
                    }

                    if (removedJobInfo.JobItem != null)
                    {
                        HandleJobFilesRemoval(removedJobInfo.JobItem.JobFiles);
                    }
                }

                // The item is removed even when the info was missing, so a stray item entry does
                // not outlive its info.
                keyFoundInJobItems = _jobItemCatalog.TryRemove(jobKey, out removedJobItem);

                if (keyFoundInJobInfos != keyFoundInJobItems)
                {
                    LantavoTracer.TraceThisCannotHappen(
                        "JobKey key '{0}' was removed {1}from JobInfos but {2}from JobItems.",
                        jobKey,
                        keyFoundInJobInfos ? "" : "not ",
                        keyFoundInJobInfos ? "not " : "");
                }

                // The backup is removed only when an info was actually found; removedJobItem can
                // be null here, and then only the backup entry is dropped.
                if (keyFoundInJobInfos && removeBackup && _jobTransferManager != null)
                {
                    RemoveJobFromBackup(jobKey, removedJobItem);
                }
            }

            if (keyFoundInJobInfos)
            {
                OnJobInfoChanged(new LantavoJobInfoChangedEventArgs(LantavoJobInfoChangedAction.Remove, jobKey, removedJobInfo));
                OnJobItemChanged(new LantavoJobItemChangedEventArgs(LantavoJobItemChangedAction.Remove, jobKey, removedJobItem, LantavoJobItemResult.None));
            }
        }

        /// <summary>
        /// Drops the job from the backup and, when an item is given, clears its stored files;
        /// callers must have checked that the transfer manager exists.
        /// </summary>
        private void RemoveJobFromBackup(Guid jobKey, LantavoJobItem jobItem)
        {
            _jobTransferManager!.TryRemoveJobFromBackup(jobKey);

            if (jobItem != null)
            {
                _jobTransferManager.ClearBackupStorage(jobItem);
            }
        }

        /// <summary>
        /// Asks the service to stop file size detection for the given fingerprints. Subclasses may
        /// override it; a null list throws.
        /// </summary>
        protected virtual void CancelFileSizeDetections(IEnumerable<string> fileIdentifiers)
        {
            if (fileIdentifiers == null)
            {
                throw new ArgumentNullException(nameof(fileIdentifiers));
            }

            CommunicationContext.Execute(service =>
            {
                service.ServiceCancelFileSizeDetections(fileIdentifiers);
            },
            "service.ServiceCancelFileSizeDetections(fileIdentifiersPendingDetection)",
            nameof(CancelFileSizeDetections));
        }

        /// <summary>
        /// Cancels everything pending for removed files: previews of finished files, detections of
        /// unfinished ones, and their interaction cards. An empty or null list only writes a debug
        /// trace.
        /// </summary>
        private void HandleJobFilesRemoval(IEnumerable<LantavoJobFile> removedJobFiles)
        {
            var interactionCardsRemoved = 0;

            var interactionCardsTotal = 0;

            if (removedJobFiles != null && removedJobFiles.Any())
            {
                // cancel any pending preview requests for this job file
                if (Providers?.PreviewProvider != null)
                {
                    // The query is built lazily, so the fingerprints are read when the preview
                    // provider enumerates them. Duplicates from files sharing content are removed.
                    var fileIdentifiersPendingPreview = removedJobFiles
                        .Where(x => x.FileDetail != null && x.PreparationStatus.HasFlag(LantavoPreparationStatuses.Finished))
                        .Select(x => x.FileDetail!.FileFingerprint)
                        .Distinct();

                    Providers.PreviewProvider.CancelPreviewRequest(fileIdentifiersPendingPreview);
                }

                var fileIdentifiersPendingDetection = removedJobFiles
                    .Where(x => !x.PreparationStatus.HasFlag(LantavoPreparationStatuses.Finished))
                    .Select(x => x.FileFingerprint)
                    .Distinct();

                try
                {
                    // Detection cancellation can fail on the service side; the failure is traced
                    // so the interaction cards below are still removed.
                    CancelFileSizeDetections(fileIdentifiersPendingDetection);
                }
                catch (Exception exc)
                {
                    LantavoTracer.TraceException(exc);
                }

                List<LantavoJobItemsControllerInteractionCard> cancellableInteractions = GetInteractionCards(c => removedJobFiles.Contains(c.JobFile)).ToList();

                interactionCardsTotal = cancellableInteractions.Count;

                foreach (var interaction in cancellableInteractions)
                {
                    // Removing a card also removes it as a blocker from every other card; only
                    // successful removals are counted.
                    if (RemoveInteractionCard(interaction.InteractionId))
                    {
                        LantavoTracer.TraceInfo("Removed InteractionCard with Id {0} (File: {1}) from catalog.", interaction.InteractionId, interaction.JobFile);

                        interactionCardsRemoved++;
                    }
                }

                LantavoTracer.TraceInfo("Removed {0} out of {1} InteractionCards from catalog.", interactionCardsRemoved, interactionCardsTotal);
            }
            else
            {
                LantavoTracer.TraceDebug("Requested removal of 0 files");
            }
        }

        private void RemoveAllScanJobInfos()
        {
            lock (_jobCatalogLock)
            {
                List<Guid> keysToDelete = new List<Guid>();

                foreach (KeyValuePair<Guid, LantavoJobItemsControllerJobInfo> kvp in _jobInfoCatalog)
                {
                    Guid key = kvp.Key;

                    LantavoJobItemsControllerJobInfo info = kvp.Value;

                    if ((info.JobItem == null) || info.JobItem.JobType.HasAny(_jobTypesForScan))
                    {
                        keysToDelete.Add(key);
                    }
                }

                foreach (Guid key in keysToDelete)
                {
                    RemoveJobInfo(key, false, true);
                }
            }
        }

        /// <summary>
        /// Decides whether jobs are saved before the catalog is cleared. With a printer, jobs are
        /// saved for its id. With an offline server without printing, jobs are saved under -1.
        /// Otherwise nothing is saved.
        /// </summary>
        private void RemoveAllJobInfos(ILantavoTarget? printer)
        {
            var forBackup = false;

            long? printerId = null;
            
            if (printer != null)
            {
                forBackup = true;

                printerId = printer.Id;
            }
            else if (ServerType.IsOfflineWithoutPrint())
            {
                forBackup = true;

                printerId = -1;
            }

            RemoveAllJobInfos(forBackup, printerId);
        }

        /// <summary>
        /// Queues for removal every job not kept for the given printer, after optionally saving
        /// transferable jobs to the backup. The removals run later on the dispatcher without
        /// removing backups.
        /// </summary>
        private void RemoveAllJobInfos(bool backupJobs, long? printerId)
        {
            lock (_jobCatalogLock)
            {
                List<Guid> jobKeysToDelete = new List<Guid>();

                if (backupJobs && _jobTransferManager != null)
                {
                    // The offline case (-1) keeps the existing backup storage and adds to it; any
                    // real printer id clears it first.
                    if (printerId != -1)
                    {
                        _jobTransferManager.ClearBackupStorage();
                    }

                    foreach (KeyValuePair<Guid, LantavoJobItemsControllerJobInfo> kvp in _jobInfoCatalog)
                    {
                        Guid key = kvp.Key;

                        LantavoJobItemsControllerJobInfo info = kvp.Value;

                        if ((info != null) && (info.JobItem != null))
                        {
                            // A print or copy job with files is saved when no printer id is given
                            // or all its areas target that printer. With id 7, a job with every
                            // area on 7 is saved and one with an area on 3 is not.
                            if (info.JobItem.JobFiles.Any() && info.JobItem.JobType.HasAny(_jobTypesForTransfer))
                            {
                                if (!printerId.HasValue || info.JobItem.AllJobAreas().All(ja => ja.TargetId == printerId.Value))
                                {
                                    LantavoTracer.TraceInfo("Saving job of type {1} for transfer (JobKey {0})", key, info.JobItem.JobType);

                                    _jobTransferManager.AddJobForTransfer(key, info.JobItem);

                                    info.JobItem.AdjustOrderIndexes();
                                }
                            }

                            // Scan jobs and copy jobs without children save their working
                            // template, which must exist, carrying the item's media size group.
                            if (info.JobItem.JobType.HasAny(_jobTypesForScan)
                                || (info.JobItem.JobType.HasAny(_jobTypesForCopy) && !info.JobItem.Children.Any()))
                            {
                                LantavoTracer.TraceInfo("Saving job of type {1} for transfer (JobKey {0})", key, info.JobItem.JobType);

                                info.WorkingTemplate!.MediaSizeGroup = info.JobItem.MediaSizeGroup;

                                _jobTransferManager.AddJobForTransfer(key, info.WorkingTemplate);
                            }
                        }

                        // A job stays in the catalog only with a printer id, a matching target, an
                        // item, and a type that is not scan. For id 7, a print job on 7 stays,
                        // while a scan job or a job on 3 goes.
                        if (!printerId.HasValue
                            || info.TargetId != printerId.Value
                            || info.JobItem == null
                            || info.JobItem.JobType.HasAny(_jobTypesForScan))
                        {
                            jobKeysToDelete.Add(key);
                        }
                    }
                }
                else
                {
                    foreach (KeyValuePair<Guid, LantavoJobItemsControllerJobInfo> kvp in _jobInfoCatalog)
                    {
                        Guid key = kvp.Key;

                        LantavoJobItemsControllerJobInfo info = kvp.Value;

                        // Without a backup, scan jobs with an item are kept and all other jobs are
                        // removed, unless their target equals the given printer id.
                        if ((info.JobItem == null) || (!info.JobItem.JobType.HasAny(_jobTypesForScan) && (!printerId.HasValue || info.TargetId != printerId.Value)))
                        {
                            jobKeysToDelete.Add(key);
                        }
                    }
                }

                // Not awaited, so the removals and their events happen after this method has
                // returned and released the lock.
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    foreach (Guid key in jobKeysToDelete)
                    {
                        RemoveJobInfo(key, false, true);
                    }
                });
            }
        }

        /// <summary>
        /// Polls every 100 ms until the transfer manager has no download pending; there is no
        /// timeout.
        /// </summary>
        private async Task WaitForJobTransferManagerAsync()
        {
            if (_jobTransferManager != null)
            {
                while (_jobTransferManager.DownloadPending)
                {
                    await Task.Delay(100).ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Rebuilds every backed-up job. changeColorToMono comes from the new host printer's color
        /// support, and null keeps each job's type.
        /// </summary>
        private void ReconstructJobInfos(bool? changeColorToMono)
        {
            if (_jobTransferManager != null)
            {
                foreach (var item in _jobTransferManager.GetAllBackupJobs())
                {
                    DoReconstructJobForTransfer(item.Value, item.Key, changeColorToMono);
                }
            }
        }

        /// <summary>
        /// Rebuilds only scan jobs, on a pool thread that is not awaited. Each job is dropped from
        /// the backup right after its rebuild; the list is copied first so these removals do not
        /// disturb the enumeration.
        /// </summary>
        private void ReconstructJobInfosForScan()
        {
            if (_jobTransferManager != null)
            {
                Task.Run(() =>
                {
                    foreach (KeyValuePair<Guid, LantavoJobItem> item in _jobTransferManager.GetAllBackupJobs()
                        .Where(x => x.Value.JobType.HasAny(_jobTypesForScan)).ToList())
                    {
                        LantavoTracer.TraceInfo("Reconstructing scan job with ID {0}", item.Value);

                        DoReconstructJobForTransfer(item.Value, item.Key, null);

                        RemoveJobFromBackup(item.Key, item.Value);
                    }
                }).WaitNot(nameof(LantavoJobItemsController), nameof(ReconstructJobInfosForScan));
            }
        }

        /// <summary>
        /// Rebuilds one backed-up job: it requests a new job under the same key, copies the backup
        /// into it, restores scan or copy working templates, and re-adds the stored files. It
        /// blocks while waiting for the new job.
        /// </summary>
        private void DoReconstructJobForTransfer(LantavoJobItem backupJobItem, Guid jobKey, bool? changeColorToMono)
        {
            // The File flag is removed from the type used for the new request.
            LantavoJobTypes jobType = backupJobItem.JobType & ~LantavoJobTypes.File;

            // true turns color types into mono, false turns mono into color, and null keeps the
            // type. The switch compares the full backup type, so a type carrying extra flags such
            // as File matches no case and keeps the stripped value.
            if (changeColorToMono.HasValue)
            {
                if (changeColorToMono.Value)
                {
                    switch (backupJobItem.JobType)
                    {
                        case LantavoJobTypes.ColorPrinting:
                            jobType = LantavoJobTypes.Printing;
                            break;

                        case LantavoJobTypes.ColorCopying:
                            jobType = LantavoJobTypes.Copying;
                            break;

                        case LantavoJobTypes.ColorScanning:
                            jobType = LantavoJobTypes.Scanning;
                            break;

                        default:
                            // nothing to do
                            break;
                    }
                }
                else
                {
                    switch (backupJobItem.JobType)
                    {
                        case LantavoJobTypes.Printing:
                            jobType = LantavoJobTypes.ColorPrinting;
                            break;

                        case LantavoJobTypes.Copying:
                            jobType = LantavoJobTypes.ColorCopying;
                            break;

                        case LantavoJobTypes.Scanning:
                            jobType = LantavoJobTypes.ColorScanning;
                            break;

                        default:
                            // nothing to do
                            break;
                    }
                }
            }

            // Waits up to 30 s for the new job, requested with the General template.
            LantavoJobItem? jobItem = RequestJobItemAsync(jobKey, jobType, null, null, LantavoTemplateType.General, Guid.Empty, string.Empty)
                .WaitSync(nameof(LantavoJobItemsController), nameof(ReconstructJobInfos));

            if (jobItem != null)
            {
                // Queued on the dispatcher and not awaited; the backup's full content, creation
                // time included, replaces the new item's.
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    jobItem!.CopyContentFrom(backupJobItem, LantavoCopyContentMode.Full, copyCreationTimestamp: true);
                });
            }
            else
            {
                LantavoTracer.TraceError("Could not construct job info!");
            }

            // Scan jobs and file-based copy jobs also restore their working template from the
            // backup: the first file with its scan setting, and the first area.
            if (backupJobItem.JobType.HasAny(_jobTypesForScan)
                || (backupJobItem.JobType.HasAny(_jobTypesForCopy) && backupJobItem.JobType.HasAny(LantavoJobTypes.File)))
            {
                var jobInfo = GetJobInfoOrNullByKey(jobKey);

                if (jobInfo?.WorkingTemplate != null)
                {
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        jobInfo.WorkingTemplate.CopyContentFrom(backupJobItem);

                        var backupJobFile = backupJobItem.JobFiles.First();

                        LantavoTracer.TraceInfo("Reconstruction scan setting: {0}", backupJobFile.ScanSetting!.FileFormatOutputSetting);

                        jobInfo.WorkingTemplate.JobFiles.First().CopyContentFrom(backupJobFile);

                        var backupJobArea = backupJobFile.AllJobAreas()?.FirstOrDefault();

                        if (_targetController.HostPrinter != null)
                        {
                            // The backup's area takes the current host printer id before it is
                            // copied, so the restored working template targets the printer in use
                            // now.
                            backupJobArea!.TargetId = _targetController.HostPrinter.Id;
                        }

                        jobInfo.WorkingTemplate.AllJobAreas().FirstOrDefault()?.CopyContentFrom(backupJobArea!);
                    });
                }
            }

            // transfer files
            IEnumerable<string> filePaths = _jobTransferManager.GetFilesForUpload(jobKey);

            if (filePaths.Any())
            {
                // queue addition of this file
                TriggerAddFilesToJobItemAsync(jobKey, jobType, CreateFileInfosFromFilePaths(filePaths), null, null).WaitSync(
                    nameof(LantavoJobItemsController),
                    nameof(ReconstructJobInfos),
                    false);
            }
        }

        private static void ReorderDuringReconstruction(LantavoJobItem? jobItem, bool gotBackup)
        {
            // reconstruct the job order, which was lost during the transferring via (de)serialization
            // JobPages created by reconstruction have a OrderIndex of -1
            // make aware JobPage which were shifted into an undesirable location and reset their OrderIndex
            // and reorder the JobPages in the end

            if ((jobItem != null) & gotBackup)
            {
                // Pages created by reconstruction have a negative OrderIndex; setting int.MaxValue
                // sends them to the end before Reorder.
                foreach (var jobPage in jobItem.JobPages.Where(jp => jp.OrderIndex < 0))
                {
                    jobPage.OrderIndex = int.MaxValue;
                }

                jobItem.Reorder();
            }
        }

        /// <summary>
        /// Runs on a pool thread. It creates a placeholder page for each file, inserts them on the
        /// dispatcher next to the neighbor page, then starts a file interaction for each file.
        /// Nothing is done when the job info is gone.
        /// </summary>
        private Task InitiateFilesAddingAsync(Guid jobKey, IEnumerable<ILantavoFileInfoBasic> fileInfos, Guid templateId, LantavoJobPage? neighborJobPage)
        {
            return Task.Run(async () =>
            {
                if (fileInfos != null)
                {
                    var fileInfosAndPlaceholders = fileInfos
                        .Select(fi =>
                            new Tuple<ILantavoFileInfoBasic, LantavoJobPage>(fi,
                                LantavoJobPage.CreatePlaceholderJobPage(fi.DisplayFullPath, PagePrefix.ClientComponent, includeFilePlaceholderSetting: false, Providers)))
                        .ToList();

                    LantavoJobItemsControllerJobInfo catalogJobInfo = null!;

                    var foundCatalogJobInfo = false;

                    lock (_jobCatalogLock)
                    {
                        foundCatalogJobInfo = _jobInfoCatalog.TryGetValue(jobKey, out catalogJobInfo!);
                    }

                    if (foundCatalogJobInfo)
                    {
                        await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                        {
                            LantavoJobItem? jobItem = catalogJobInfo.JobItem;

                            if (jobItem != null)
                            {
                                bool reverseImportOrder = jobItem.ReverseImportOrder;

                                // With pages A, B, C, files f1 and f2 and neighbor B: normal order
                                // inserts at B's index and moves on, giving A f1 f2 B C. Reverse
                                // order keeps inserting after B, giving A B f2 f1 C.
                                int neighborJobPageIndex = jobItem.JobPages.IndexOf(neighborJobPage!);

                                // Without a neighbor in the job, normal order appends at the end
                                // and reverse order inserts each file at the front.
                                if (neighborJobPageIndex < 0)
                                {
                                    neighborJobPageIndex = reverseImportOrder ? 0 : jobItem.JobPages.Count;
                                }
                                else
                                {
                                    neighborJobPageIndex += reverseImportOrder ? 1 : 0;
                                }

                                foreach (var fileInfoAndPlaceholder in fileInfosAndPlaceholders)
                                {
                                    jobItem.JobPages.Insert(neighborJobPageIndex, fileInfoAndPlaceholder.Item2);

                                    neighborJobPageIndex += !reverseImportOrder ? 1 : 0;
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceWarning("{0}: JobItem is null", nameof(InitiateFilesAddingAsync));
                            }
                        }).ConfigureAwait(true);

                        foreach (var fileInfo in fileInfosAndPlaceholders)
                        {
                            try
                            {
                                // Each placeholder goes along so the interaction card can tag it
                                // with the file index. A failing file is traced and the loop goes
                                // on with the next.
                                InitiateFileAdding(jobKey, fileInfo.Item1, templateId, fileInfo.Item2, catalogJobInfo!.DoColorDetection);
                            }
                            catch (Exception exc)
                            {
                                LantavoTracer.TraceError(exc.Message);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Starts the upload and inspection of one file. Detection runs in the client when the
        /// engine provider can handle the file. The card is created through the callback once the
        /// interaction has ids, and the three listed exception types are traced.
        /// </summary>
        protected virtual void InitiateFileAdding(Guid jobKey, ILantavoFileInfoBasic fileInfo, Guid templateId, LantavoJobPage? placeholderJobPage, bool doColorDetection)
        {
            if (templateId == Guid.Empty)
            {
                LantavoTracer.TraceError(
                    "The templateId for the FileInteraction with the jobKey {0} shouldn't be Guid.Empty.", jobKey);
            }

            try
            {
                var interactionCategory = LantavoInteractionCategory.FileInspection;

                if (GraphicsEngineProvider != null && GraphicsEngineProvider.CanDoDetectionInClient(fileInfo))
                {
                    interactionCategory = LantavoInteractionCategory.ClientFileInspection;
                }

                // The detection option carries the job's template id and whether color should be
                // detected (see GetDoDetectColor).
                var fileDetectOptions = new LantavoFileDetectionOption(templateId, GetDoDetectColor(doColorDetection));

                _fileTransferController.InitiateFileInteraction(jobKey, interactionCategory, fileInfo, fileDetectOptions,
                    (customId, interactionId) => CreateInteractionCardWithFileForAdd(customId, interactionId, placeholderJobPage));
            }
            catch (ArgumentNullException exc)
            {
                LantavoTracer.TraceExceptionMessageAndType(exc);
            }
            catch (OverflowException exc)
            {
                LantavoTracer.TraceExceptionMessageAndType(exc);
            }
            catch (FileNotFoundException exc)
            {
                LantavoTracer.TraceExceptionMessageAndType(exc);
            }
        }

        /// <summary>
        /// Records FileInspection as the card's category and lets CreateInteractionCard assign the
        /// next file index.
        /// </summary>
        protected void CreateInteractionCardWithFileForAdd(Guid? customId, Guid interactionId, LantavoJobPage? placeholderJobPage)
        {
            CreateInteractionCard(customId, interactionId, LantavoInteractionCategory.FileInspection, null, null, null, placeholderJobPage);
        }

        /// <summary>
        /// Creates the card that runs a file interaction's subprocesses in order. The custom id
        /// must be a known job key, or the interaction is only traced. A card removes itself from
        /// the catalog when its synchronizer completes.
        /// </summary>
        protected void CreateInteractionCard(Guid? customId, Guid interactionId, LantavoInteractionCategory interactionCategory, int? fileIndex, IEnumerable<Guid>? blockingInteractions, Func<LantavoProcessSynchronizer<Guid>, Task>? startingTask, LantavoJobPage? placeholderJobPage)
        {
            if (customId != null)
            {
                Guid jobKey = customId.Value;

                bool found;

                lock (_jobCatalogLock)
                {
                    found = _jobInfoCatalog.TryGetValue(jobKey, out LantavoJobItemsControllerJobInfo? catalogJobInfo);

                    // Without a given index, the job info's next index is taken and incremented
                    // under the catalog lock, so concurrent adds get distinct indices. A job with
                    // 2 files hands out 2, then 3.
                    if (found && fileIndex == null)
                    {
                        fileIndex = catalogJobInfo!.NextFileIndex;

                        catalogJobInfo.IncrementNextFileIndex();

                        if (placeholderJobPage != null)
                        {
                            // A placeholder without its setting gets a new one, so the file index
                            // and Scheduled status can still be recorded.
                            if (placeholderJobPage.PlaceholderSetting == null)
                            {
                                LantavoTracer.TraceThisCannotHappen("No PlaceholderSetting within expected placeholder JobPage: {0}", placeholderJobPage);

                                placeholderJobPage.PlaceholderSetting = new LantavoJobPagePlaceholderSetting();
                            }

                            placeholderJobPage.PlaceholderSetting.FileIndex = (int)fileIndex;

                            placeholderJobPage.PlaceholderSetting.SetStatus(LantavoPlaceholderState.Scheduled, LantavoPlaceholderError.None, string.Empty);
                        }
                    }
                }

                if (found)
                {
                    var interactionCard = new LantavoJobItemsControllerInteractionCard(
                        interactionId,
                        interactionCategory,
                        (int)fileIndex!,
                        blockingInteractions,
                        startingTask,
                        processSynchronizer =>
                        {
                            if (processSynchronizer.ProcessException != null)
                            {
                                LantavoTracer.TraceException(processSynchronizer.ProcessException, "Reported by the process synchronizer for InteractionID '{0}' subprocess '{1}'.", interactionId, processSynchronizer.ProcessExceptionOrderNumber);
                            }

                            RemoveInteractionCard(interactionId);

                            return LantavoTaskExtensions.CreateCompletedTask();
                        },
                        action => LantavoDispatcherHelper.RunPriorityAsync(true, true, action));

                    AddInteractionCard(interactionCard);

                    // Cards are created paused; releasing the pause lets the starting task and
                    // queued subprocesses run.
                    interactionCard.TrySetProcessPaused(false);
                }
                else
                {
                    LantavoTracer.TraceThisCannotHappen("No JobInfo exists for JobKey '{0}'.", jobKey);
                }
            }
            else
            {
                LantavoTracer.TraceThisCannotHappen(
                    "There was an interaction without a JobKey, or more precisely with CustomID 'null'.");
            }
        }

        private void AddInteractionCard(LantavoJobItemsControllerInteractionCard interactionCard)
        {
            if (!_interactionCatalog.TryAdd(interactionCard.InteractionId, interactionCard))
            {
                LantavoTracer.TraceWarning("The InteractionCard for InteractionID '{0}' could not be added.", interactionCard.InteractionId);
            }
        }

        /// <summary>
        /// Returns false when the card is missing or was removed in between. After a removal, the
        /// id is taken off every remaining card's blockers so cards waiting on it can proceed.
        /// </summary>
        private bool RemoveInteractionCard(Guid interactionId)
        {
            if (!_interactionCatalog.ContainsKey(interactionId))
            {
                LantavoTracer.TraceWarning("The InteractionCard for InteractionID '{0}' could not be found.", interactionId);

                return false;
            }

            if (!_interactionCatalog.TryRemove(interactionId, out _))
            {
                LantavoTracer.TraceWarning("The InteractionCard for InteractionID '{0}' could not be removed.", interactionId);

                return false;
            }

            foreach (var ic in GetInteractionCards(c => true))
            {
                ic.RemoveBlocker(interactionId, true);
            }

            return true;
        }

        /// <summary>
        /// False when there is no card or the card already has a file.
        /// </summary>
        protected bool SetJobFileForFileInteraction(Guid interactionId, LantavoJobFile jobFile)
        {
            var jobFileInteractionCard = GetInteractionCardByInteractionId(interactionId);

            return jobFileInteractionCard != null && jobFileInteractionCard.SetJobFile(jobFile);
        }

        /// <summary>
        /// Order numbers used here: 1 sets up the file, 2 follows the upload reply, 3 merges the
        /// file detail, 4 + n handles page n, and the final one closes the interaction. It returns
        /// false when no card exists.
        /// </summary>
        protected bool AddSubProcessForFileInteraction(Guid interactionId, bool isFinalSubProcess, int orderNumber, Action<LantavoJobFile, int> action)
        {
            var jobFileInteractionCard = GetInteractionCardByInteractionId(interactionId);

            return jobFileInteractionCard != null && jobFileInteractionCard.AddSubProcess(isFinalSubProcess, orderNumber, action);
        }

        private LantavoJobItemsControllerInteractionCard? GetInteractionCardByInteractionId(Guid interactionId)
        {
            if (!_interactionCatalog.TryGetValue(interactionId, out var jobFileInteractionCard))
            {
                return null;
            }

            if (jobFileInteractionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen("InteractionCard for the InteractionId '{0}' is null.", interactionId);

                return null;
            }

            return jobFileInteractionCard;
        }

        private LantavoJobItemsControllerInteractionCard[] GetInteractionCards(Func<LantavoJobItemsControllerInteractionCard, bool> predicate)
        {
            return _interactionCatalog.Values.Where(c => predicate(c)).ToArray();
        }

        /// <summary>
        /// Starts an extended inspection for a file unless one of the same category is already
        /// queued. The new card waits for all existing cards of the file. When no upload happens,
        /// subprocesses 1 and 2 are emulated locally.
        /// </summary>
        private void RequestExtendedFileSizeDetection(LantavoJobFile jobFile)
        {
            LantavoInteractionCategory category = LantavoInteractionCategory.FileExtendedInspection;

            // Detection stays in the client only when the engine can handle the file and no object
            // of it has a Print status yet.
            if (GraphicsEngineProvider != null && GraphicsEngineProvider.CanDoDetectionInClient(jobFile.FileDetail!))
            {
                if (!jobFile.AllJobObjects().Any(x => x.Status.HasFlag(LantavoProcessingStatuses.Print)))
                {
                    category = LantavoInteractionCategory.ClientFileExtendedInspection;
                }
            }

            // The status is set even when no new interaction is created.
            jobFile.PreparationStatus = LantavoPreparationStatuses.Downloading;

            LantavoJobItemsControllerInteractionCard[] interactionCards = GetInteractionCards(c => c.JobFile == jobFile);

            if (!interactionCards.Any(c => c.InteractionCategory == category))
            {
                IEnumerable<Guid> blockingInteractions = interactionCards
                    .Select(c => c.InteractionId);

                Guid? customId = null;

                Guid templateId = Guid.Empty;

                lock (_jobCatalogLock)
                {
                    // The custom id is the key of the first job whose item owns the file; it stays
                    // null if there is none, and CreateInteractionCard then only traces.
                    foreach (var kv in _jobInfoCatalog.Where(kv => kv.Value.JobItem == jobFile.JobItem))
                    {
                        customId = kv.Key;

                        templateId = kv.Value.TemplateId;

                        break;
                    }
                }

                LantavoFileDetectionOption fileDetectOptions = new LantavoFileDetectionOption(templateId, GetDoDetectColor(false));

                Guid interactionId = Guid.NewGuid();

                CreateInteractionCard(customId, interactionId, category, jobFile.FileIndex, blockingInteractions, processSynchronizer =>
                {
                    SetJobFileForFileInteraction(interactionId, jobFile);

                    // The file info is built from the file's stored detail: original name, size
                    // and fingerprint, so no new upload of content is described.
                    var fileInfo = new LantavoFileInfoBasic(5, jobFile.FileDetail!.OriginalFileName, jobFile.FileDetail.FileSizeInBytes, jobFile.OriginalFileName)
                    {
                        Fingerprint = jobFile.FileDetail.FileFingerprint
                    };

                    CommunicationContext.Execute(service =>
                    {
                        service.ServiceInitiateFileInteraction(interactionId, customId, category, fileInfo, fileDetectOptions);
                    },
                    "service.ServiceInitiateFileInteraction(interactionId, customId, category, fileInfo, fileDetectOptions)",
                    nameof(RequestExtendedFileSizeDetection));

                    return LantavoTaskExtensions.CreateCompletedTask();
                }, null);

                EmulateInitalFileInteractionSubProcesses(interactionId);
            }
        }

        /// <summary>
        /// Provides order numbers 1 and 2. In the file-adding path these come from
        /// ServiceCallbackHandleJobFileConstructed and
        /// FileTransferController_FileInteractionReplyProcessed, but an extended inspection has
        /// neither.
        /// </summary>
        protected void EmulateInitalFileInteractionSubProcesses(Guid interactionId)
        {
            AddSubProcessForFileInteraction(interactionId, false, 1, (jf, fi) =>
            {
                jf.Providers = Providers;

                jf.PreparationProgress = 0;

                jf.PreparationStatus = LantavoPreparationStatuses.Downloading;
            });

            AddSubProcessForFileInteraction(interactionId, false, 2, (jf, fi) =>
            {
                jf.PreparationStatus = LantavoPreparationStatuses.Converting;
            });
        }

        #region HELPER methods

        /// <summary>
        /// Color is detected only when the setting allows it and either the caller asked for it or
        /// the client type has neither web-app flag; a host printer without color then turns it
        /// off. A web portal client not asking gets false.
        /// </summary>
        private bool GetDoDetectColor(bool doColorDetection)
        {
            var result = (doColorDetection || !ConnectionController.ClientType.HasAny(LantavoClientTypes.Am_WebAppsPortal | LantavoClientTypes.Am_WebAppsBrowser))
                && _settingController.Setting.FileFormatSetting.DetectColor;

            if (result && _targetController.HostPrinter != null)
            {
                result = _targetController.HostPrinter.PrinterDescription.SupportsColor;
            }

            return result;
        }

        /// <summary>
        /// When logged off, no templates are fetched and the merge with null clears the subsets.
        /// Scan templates are written only after a successful login-time fetch path.
        /// </summary>
        private async Task UpdateTemplatesViaExecutionHelperAsync()
        {
            var getLatest = ConnectionController.IsLoggedOn;

            IEnumerable<LantavoJobTemplateSubset>? latestTemplates = getLatest
                ? await GetLatestTemplatesAsync().ConfigureAwait(false)
                : null;

            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                MergeJobTemplateSubsetList(latestTemplates);
            })
            .ConfigureAwait(false);

            if (getLatest)
            {
                await WriteScanTemplatesIfRequiredAsync(latestTemplates).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Existing entries matched by id are updated in place through CopyContentFrom. Null clears
        /// the list. Subscribers are notified in both cases.
        /// </summary>
        private void MergeJobTemplateSubsetList(IEnumerable<LantavoJobTemplateSubset>? newTemplates)
        {
            if (newTemplates == null)
            {
                JobTemplateSubsets.Clear();
            }
            else
            {
                JobTemplateSubsets.UpdateFrom(newTemplates, LantavoJobTemplateSubset.IdComparer, (entry, other) =>
                {
                    entry.CopyContentFrom(other);
                });
            }

            OnJobTemplateSubsetsChanged();
        }

        /// <summary>
        /// Returns null after a failed call; the merge then clears the template list.
        /// </summary>
        private async Task<IEnumerable<LantavoJobTemplateSubset>?> GetLatestTemplatesAsync()
        {
            IEnumerable<LantavoJobTemplateSubset>? templateSubsets = null;

            try
            {
                templateSubsets = await CommunicationContext.ExecuteAsync(service =>
                        {
                            return service.ServiceGetUserTemplateSubsets();
                        },
                        "service.ServiceGetUserTemplateSubsets()",
                        nameof(GetLatestTemplatesAsync))
                    .ConfigureAwait(true);
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc, "Thrown while getting latest template subsets.");
            }

            return templateSubsets;
        }

        /// <summary>
        /// Fetches the templates one by one; a failed or empty result skips that template, so the
        /// list can be shorter than the id list.
        /// </summary>
        private async Task<IEnumerable<LantavoJobTemplate>?> GetTemplatesAsync(IEnumerable<Guid>? templateIds)
        {
            if (templateIds == null)
            {
                return null;
            }

            List<LantavoJobTemplate> templates = new List<LantavoJobTemplate>();

            foreach (Guid templateId in templateIds)
            {
                try
                {
                    LantavoJobTemplate? tmp = await CommunicationContext.ExecuteAsync(service =>
                            {
                                return service.ServiceGetTemplate(templateId, false);
                            },
                            "service.ServiceGetTemplate(templateId, false)",
                            nameof(GetTemplatesAsync))
                        .ConfigureAwait(true);

                    if (tmp != null)
                    {
                        templates.Add(tmp);
                    }
                }
                catch (Exception exc)
                {
                    LantavoTracer.TraceException(exc, "Thrown while getting template with ID '{0}'.", templateId);
                }
            }

            return templates;
        }
        #endregion

        /// <summary>
        /// Applies the stored accounting data for a job, or clears it. Each matching job-type check
        /// overwrites the previous one, so for a type with several flags the scan choice wins over
        /// copy, and copy over print.
        /// </summary>
        private void ApplyAccountingSetting(Guid jobKey, LantavoJobItem jobItem)
        {
            LantavoAccountingSetting? accountingData = null;

            var userDoesWantToApplyAccountingSetting = true;

            if (jobItem.JobType.HasAny(LantavoJobTypes.Printing | LantavoJobTypes.ColorPrinting))
            {
                userDoesWantToApplyAccountingSetting = !_userAccountingController.ClearAccountingAfterSubmitPrint;
            }

            if (jobItem.JobType.HasAny(_jobTypesForCopy))
            {
                userDoesWantToApplyAccountingSetting = !_userAccountingController.ClearAccountingAfterSubmitCopy;
            }

            if (jobItem.JobType.HasAny(_jobTypesForScan))
            {
                userDoesWantToApplyAccountingSetting = !_userAccountingController.ClearAccountingAfterSubmitScan;
            }

            // only ask the catalog if the user wants to restore this data when reopening a job
            if (userDoesWantToApplyAccountingSetting)
            {
                lock (_jobCatalogLock)
                {
                    switch (_accountingStorageKey)
                    {
                        case LantavoAccountingStorageKey.JobKey:
                            _accountingSettingCatalogByKey.TryGetValue(jobKey, out accountingData);
                            break;

                        case LantavoAccountingStorageKey.JobType:
                            // The Duplex flag is removed so duplex and simplex jobs of one type
                            // share their stored data.
                            _accountingSettingCatalogByType.TryGetValue(jobItem.JobType & ~LantavoJobTypes.Duplex, out accountingData);
                            break;

                        case LantavoAccountingStorageKey.None:
                        default:
                            break;
                    }
                }
            }

            ApplyAccountingSetting(accountingData, jobItem);
        }

        /// <summary>
        /// Copies the stored data into the item, creating its setting when missing; with no stored
        /// data the existing setting is cleared.
        /// </summary>
        private static void ApplyAccountingSetting(LantavoAccountingSetting? accountingData, LantavoJobItem jobItem)
        {
            if (accountingData != null)
            {
                jobItem.AccountingSetting ??= new LantavoAccountingSetting();

                jobItem.AccountingSetting.CopyContentFrom(accountingData);
            }
            else
            {
                jobItem.AccountingSetting?.ClearContent();
            }
        }

        /// <summary>
        /// Stores a copy, so later edits to the submitted job cannot change the saved data.
        /// </summary>
        private void StoreAccountingSetting(Guid jobKey, LantavoJobItem jobItem)
        {
            if (jobItem.AccountingSetting != null)
            {
                LantavoAccountingSetting accountingData = new LantavoAccountingSetting();

                accountingData.CopyContentFrom(jobItem.AccountingSetting);

                lock (_jobCatalogLock)
                {
                    switch (_accountingStorageKey)
                    {
                        case LantavoAccountingStorageKey.JobKey:
                            _accountingSettingCatalogByKey[jobKey] = accountingData;
                            break;

                        case LantavoAccountingStorageKey.JobType:
                            var jobType = jobItem.JobType & ~LantavoJobTypes.Duplex;
                            _accountingSettingCatalogByType[jobType] = accountingData;
                            break;

                        case LantavoAccountingStorageKey.None:
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the accounting setting of every job and working template on the dispatcher,
        /// without waiting.
        /// </summary>
        private void RefreshAccountingSetting()
        {
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                lock (_jobCatalogLock)
                {
                    foreach (var item in _jobInfoCatalog)
                    {
                        item.Value.JobItem?.AccountingSetting?.Refresh();

                        item.Value.WorkingTemplate?.AccountingSetting?.Refresh();
                    }
                }
            });
        }

        /// <summary>
        /// Only the print-driver client type with a server that is not offline writes the full scan
        /// templates to an XML file.
        /// </summary>
        private async Task WriteScanTemplatesIfRequiredAsync(IEnumerable<LantavoJobTemplateSubset>? latestTemplates)
        {
            if (ConnectionController.ClientType.HasFlag(LantavoClientTypes.Am_WinPrintDrv) && !CommunicationContext.ServerType.IsOffline())
            {
                var oldScanTemplateIds = latestTemplates!
                    .Where(x => x.JobType.HasAny(_jobTypesForScan))
                    .Select(x => x.Id).ToArray();

                var fullOldScanTemplates = await GetTemplatesAsync(oldScanTemplateIds).ConfigureAwait(true);

                var result = CommunicationContext.WriteXmlFile(fullOldScanTemplates);

                if (!result.HasValue)
                {
                    LantavoTracer.TraceDebug($"{nameof(LantavoJobTemplate)}: writing XML file not possible.");
                }
            }
        }

        /// <summary>
        /// Moves the Add handler to the connection's current template settings and applies them to
        /// open jobs.
        /// </summary>
        private void UpdateTemplateSettings()
        {
            if (_templateSettings != null)
            {
                _templateSettings.CollectionChanged -= TemplateSettings_CollectionChanged;
            }

            _templateSettings = ConnectionController.ConnectionSetting?.TemplateSettings;

            if (_templateSettings != null)
            {
                _templateSettings.CollectionChanged += TemplateSettings_CollectionChanged;
            }

            HandleNewTemplateSettings(_templateSettings);
        }

        /// <summary>
        /// For each template setting, jobs whose type it covers are updated. Jobs with children
        /// take the setting's template only when it is Private. Jobs without children are requested
        /// anew under the same key, replacing their item.
        /// </summary>
        private void HandleNewTemplateSettings(IEnumerable<LantavoClientTemplateSetting>? templateSettings)
        {
            if (templateSettings != null)
            {
                foreach (LantavoClientTemplateSetting templateSetting in templateSettings)
                {
                    List<KeyValuePair<Guid, LantavoJobItemsControllerJobInfo>> list = new List<KeyValuePair<Guid, LantavoJobItemsControllerJobInfo>>();

                    lock (_jobCatalogLock)
                    {
                        list.AddRange(_jobInfoCatalog.Where(x =>
                                x.Value.JobItem != null && templateSetting.JobTypes.HasFlag(x.Value.JobItem.JobType)));
                    }

                    foreach (KeyValuePair<Guid, LantavoJobItemsControllerJobInfo> item in list)
                    {
                        if (item.Value.JobItem!.HasChildren)
                        {
                            if (templateSetting.NewJobTemplateType == LantavoTemplateType.Private)
                            {
                                ApplyTemplate(item.Key, templateSetting.NewJobTemplateId, false, false);
                            }
                        }
                        else
                        {
                            ConstructNewJobItem(item.Key, item.Value.JobItem.JobType, false, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-checks submittability only for the job whose item id matches and only for the
        /// categories listed.
        /// </summary>
        private void ModelMonitor_ModelChanged(object? sender, LantavoModelChangedEventArgs e)
        {
            try
            {
                switch (e.JobChangeCategory)
                {
                    case LantavoJobChangeCategory.All:
                    case LantavoJobChangeCategory.IsActive:
                    case LantavoJobChangeCategory.IsOversized:
                        _jobInfoCatalog.FirstOrDefault(x => x.Value.JobItem?.Id == e.JobId).Value?.UpdateIsSubmittable();
                        break;

                    default:
                        // we don't react to any other job change category here
                        break;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Enforced secure printing raises None to RetrievalKey on every job and working template.
        /// An authentication change with an offline server without printing rebuilds the backed-up
        /// scan jobs.
        /// </summary>
        private void UserAccountingController_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(_userAccountingController.EnforceSecuredPrint):
                        if (_userAccountingController.EnforceSecuredPrint)
                        {
                            lock (_jobCatalogLock)
                            {
                                foreach (var kv in _jobInfoCatalog)
                                {
                                    var job = kv.Value.JobItem;

                                    var tmplt = kv.Value.WorkingTemplate;

                                    if (job != null && job.SecurePrintingMode == LantavoSecurePrintingMode.None)
                                    {
                                        job.SecurePrintingMode = LantavoSecurePrintingMode.RetrievalKey;
                                    }

                                    if (tmplt != null && tmplt.SecurePrintingMode == LantavoSecurePrintingMode.None)
                                    {
                                        tmplt.SecurePrintingMode = LantavoSecurePrintingMode.RetrievalKey;
                                    }
                                }
                            }
                        }
                        break;

                    case nameof(_userAccountingController.Authentication):
                        if (ServerType.IsOfflineWithoutPrint())
                        {
                            ReconstructJobInfosForScan();
                        }

                        break;

                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Keeps GraphicsEngineProvider in step with the controller, which moves the detail event
        /// subscriptions.
        /// </summary>
        private void GraphicsEngineController_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (_graphicsEngineController != null)
                {
                    GraphicsEngineProvider = _graphicsEngineController.GraphicsEngineProvider;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Moves the property handler from removed to added accounting fields, then refreshes all
        /// accounting settings. A Reset gives no old items, so their handlers stay subscribed and
        /// only a warning is traced.
        /// </summary>
        private void AccountingFields_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        if (e.OldItems != null)
                        {
                            foreach (var item in e.OldItems)
                            {
                                if (item is LantavoAccountingFieldContainer accountingField)
                                {
                                    accountingField.PropertyChanged -= AccountingItem_PropertyChanged;
                                }
                            }
                        }

                        if (e.NewItems != null)
                        {
                            foreach (var item in e.NewItems)
                            {
                                if (item is LantavoAccountingFieldContainer accountingField)
                                {
                                    accountingField.PropertyChanged += AccountingItem_PropertyChanged;
                                }
                            }
                        }
                        break;

                    case NotifyCollectionChangedAction.Reset:
                        LantavoTracer.TraceWarning("The AccountingFields collection was reset without being able to unregister the events.");
                        break;

                    default:
                        break;
                }

                RefreshAccountingSetting();
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Any change of an accounting field refreshes every job's accounting setting.
        /// </summary>
        private void AccountingItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                RefreshAccountingSetting();
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Restores each area's media identifier on the dispatcher once the media info for the
        /// target changes.
        /// </summary>
        private void MediaInfoController_MediaInfoSubsetsForTargetChanged(object? sender, EventArgs e)
        {
            try
            {
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    foreach (var kv in _jobInfoCatalog)
                    {
                        if (kv.Value.JobItem != null)
                        {
                            foreach (LantavoJobArea jobArea in kv.Value.JobItem.AllJobAreas())
                            {
                                jobArea.RestoreMediaIdentifier();
                            }
                        }

                        if (kv.Value.WorkingTemplate != null)
                        {
                            foreach (LantavoJobArea jobArea in kv.Value.WorkingTemplate.AllJobAreas())
                            {
                                jobArea.RestoreMediaIdentifier();
                            }
                        }
                    }
                });
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Recalculates scaling and placement of every area against the new host printer while
        /// holding the catalog lock.
        /// </summary>
        private void TargetController_HostPrinterChanged(object? sender, EventArgs e)
        {
            lock (_jobCatalogLock)
            {
                try
                {
                    foreach (var jobInfo in _jobInfoCatalog.Values)
                    {
                        if (jobInfo.JobItem != null)
                        {
                            foreach (var jobArea in jobInfo.JobItem.AllJobAreas())
                            {
                                jobArea.CalculateEffectiveScalingPlacement(false);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    LantavoTracer.TraceException(exc);
                }
            }
        }

        /// <summary>
        /// Order matters: the jobs of the previous printer, still in _hostPrinter, are backed up
        /// and cleared first. The field is then replaced and the backups are rebuilt in the
        /// background, switched to mono when the new printer has no color.
        /// </summary>
        private void TargetController_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(_targetController.HostPrinter):
                        if (ConnectionController.IsLoggedOn)
                        {
                            RemoveAllJobInfos(_hostPrinter);
                        }

                        _hostPrinter = _targetController.HostPrinter;

                        if (_hostPrinter != null)
                        {
                            LantavoTaskExtensions.WaitNot(Task.Run(() =>
                            {
                                ReconstructJobInfos(!_hostPrinter.PrinterDescription.SupportsColor);
                            }),
                                nameof(LantavoJobItemsController),
                                $"{nameof(TargetController_PropertyChanged)}-{nameof(ReconstructJobInfos)}");
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Only a new connection setting matters here; it brings new template settings.
        /// </summary>
        private void ConnectionController_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(ConnectionController.ConnectionSetting):
                        UpdateTemplateSettings();
                        break;

                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Called before logging off: jobs are backed up and cleared. With a host printer and a
        /// transfer manager, the method then waits until pending downloads are done.
        /// </summary>
        private async Task HandleLogOffPendingAsync()
        {
            try
            {
                RemoveAllJobInfos(_hostPrinter);

                if (_hostPrinter != null && _jobTransferManager != null)
                {
                    await WaitForJobTransferManagerAsync().ConfigureAwait(true);
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }
        #region ILantavoFileTransferController

        /// <summary>
        /// Provides subprocess 2. When no upload is needed, a file still downloading jumps to 50 %
        /// and Converting, as if the upload had ended.
        /// </summary>
        private void FileTransferController_FileInteractionReplyProcessed(object? sender, LantavoFileInteractionReplyProcessedEventArgs e)
        {
            try
            {
                var interactionId = e.UploadId;

                AddSubProcessForFileInteraction(interactionId, false, 2, (jf, fi) =>
                {
                    if (!e.TransferNeeded && jf.PreparationStatus == LantavoPreparationStatuses.Downloading)
                    {
                        jf.PreparationProgress = 50;

                        jf.PreparationStatus = LantavoPreparationStatuses.Converting;
                    }
                });
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        private void FileUploadSenderEvents_FileTransferInitiated(object? sender, LantavoFileTransferInitiatedEventArgs e)
        {
        }

        /// <summary>
        /// A missing card throws here, and the exception is caught and traced.
        /// </summary>
        private void FileUploadSenderEvents_FileTransferBegun(object? sender, LantavoFileTransferBegunEventArgs e)
        {
            try
            {
                var interactionId = e.UploadId;

                LantavoJobItemsControllerInteractionCard interactionCard = GetInteractionCardByInteractionId(interactionId)!;

                if (interactionCard.JobFile != null)
                {
                    interactionCard.JobFile.PreparationStatus = LantavoPreparationStatuses.Uploading;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// A cancelled upload resets the file, detaches it from its job and removes its card. A
        /// finished upload moves a file still uploading to 50 % and Converting.
        /// </summary>
        private void FileUploadSenderEvents_FileTransferEnded(object? sender, LantavoFileTransferEndedEventArgs e)
        {
            try
            {
                var interactionId = e.UploadId;

                LantavoJobItemsControllerInteractionCard interactionCard = GetInteractionCardByInteractionId(interactionId)!;

                if (interactionCard?.JobFile != null)
                {
                    if (e.Canceled)
                    {
                        interactionCard.JobFile.PreparationProgress = 0;

                        interactionCard.JobFile.PreparationStatus = LantavoPreparationStatuses.None;

                        lock (interactionCard.JobFile)
                        {
                            interactionCard.JobFile.JobItem = null;

                            RemoveInteractionCard(interactionCard.InteractionId);
                        }
                    }
                    else
                    {
                        if (interactionCard.JobFile.PreparationStatus == LantavoPreparationStatuses.Uploading)
                        {
                            interactionCard.JobFile.PreparationProgress = 50;

                            interactionCard.JobFile.PreparationStatus = LantavoPreparationStatuses.Converting;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// The upload fills the first half of the preparation progress, so 80 % uploaded shows as
        /// 40.
        /// </summary>
        private void FileUploadSenderEvents_FileTransferProgressChanged(object? sender, LantavoFileTransferProgressChangedEventArgs e)
        {
            try
            {
                var interactionId = e.UploadId;

                LantavoJobItemsControllerInteractionCard interactionCard = GetInteractionCardByInteractionId(interactionId)!;

                if (interactionCard.JobFile != null)
                {
                    interactionCard.JobFile.PreparationProgress = e.ProgressPercentage / 2;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Only added template settings are applied; removals and replacements are not handled.
        /// </summary>
        private void TemplateSettings_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    HandleNewTemplateSettings(e.NewItems!.OfType<LantavoClientTemplateSetting>());
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }
        #endregion

        #region ILantavoGraphicsEngineProvider

        /// <summary>
        /// Forwards each page detail computed by the client engine to the service, with the
        /// interaction and custom ids; failures are traced.
        /// </summary>
        protected virtual void GraphicsEngineProvider_PageDetailAvailable(object? sender, LantavoGraphicsEngineProviderPageDetailEventArgs e)
        {
            try
            {
                CommunicationContext.Execute(service =>
                {
                    service.ServiceClientPageDetailDone(e.InteractionId, e.CustomId, e.PageDetail, e.IndexWithinPageDetails);
                },
                "service.ServiceClientPageDetailDone(e.InteractionId, e.CustomId, e.PageDetail, e.IndexWithinPageDetails)",
                nameof(GraphicsEngineProvider_PageDetailAvailable));
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Forwards the initial file detail computed by the client engine to the service; failures
        /// are traced.
        /// </summary>
        protected virtual void GraphicsEngineProvider_FileDetailsInitialized(object? sender, LantavoGraphicsEngineProviderFileDetailEventArgs e)
        {
            try
            {
                CommunicationContext.Execute(service =>
                {
                    service.ServiceClientFileDetailInit(e.InteractionId, e.CustomId, e.FileDetail);
                },
                "service.ServiceClientFileDetailInit(e.InteractionId, e.CustomId, e.FileDetail)",
                nameof(GraphicsEngineProvider_FileDetailsInitialized));
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Forwards the finished file detail computed by the client engine to the service; failures
        /// are traced.
        /// </summary>
        protected virtual void GraphicsEngineProvider_FileDetailsDone(object? sender, LantavoGraphicsEngineProviderFileDetailEventArgs e)
        {
            try
            {
                CommunicationContext.Execute(service =>
                {
                    service.ServiceClientFileDetailDone(e.InteractionId, e.CustomId, e.FileDetail);
                },
                "service.ServiceClientFileDetailDone(e.InteractionId, e.CustomId, e.FileDetail)",
                nameof(GraphicsEngineProvider_FileDetailsDone));
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }
        #endregion

        private sealed partial class LantavoJobItemsControllerJobInfo : ILantavoClientJobInfoReadOnly
        {
            /// <summary>
            /// The job info holds one job's item, working template, template id, target, pending
            /// custom id and derived flags, and raises PropertyChanged for each change. This
            /// provider supplies the allowed secure printing modes checked by UpdateIsSubmittable.
            /// </summary>
            private readonly ILantavoSecurePrintingValidationProvider _securePrintingValidationProvider;

            public event PropertyChangedEventHandler? PropertyChanged;

            /// <summary>
            /// Property names passed to PropertyChanged, matching the properties below.
            /// </summary>
            public const string JobKeyPropertyName = "JobKey";

            public const string JobItemPropertyName = "JobItem";

            public const string WasReopenedPropertyName = "WasReopened";

            public const string NextFileIndexPropertyName = "NextFileIndex";

            public const string IsSubmittablePropertyName = "IsSubmittable";

            public const string ResultPropertyName = "Result";

            public const string TemplateIdPropertyName = "TemplateId";

            public const string WorkingTemplatePropertyName = "WorkingTemplate";

            public const string CustomIdPropertyName = "CustomId";

            public const string TargetIdPropertyName = "TargetId";

            public const string DoColorDetectionPropertyName = "DoColorDetection";

            public const string IgnoreFileExtensionCheckPropertyName = "IgnoreFileExtensionCheck";

            public const string RequiresValidationPropertyName = "RequiresValidation";

            private Guid? _jobKey;

            private LantavoJobItem _jobItem;

            private bool _wasReopened;

            private int _nextFileIndex;

            private bool _isSubmittable;

            private LantavoJobItemResult _result;

            private Guid _templateId;

            private LantavoJobItem _workingTemplate;

            private Guid? _customId;

            private long _targetId;

            private bool _doColorDetection;

            private bool _ignoreFileExtensionCheck;

            private bool _requiresValidation;

            public Guid? JobKey
            {
                get { return _jobKey; }
                set
                {
                    if (_jobKey != value)
                    {
                        _jobKey = value;

                        OnPropertyChanged(JobKeyPropertyName);
                    }
                }
            }

            /// <summary>
            /// Replacing the item moves the event subscriptions from the old item to the new one.
            /// It then recalculates WasReopened, NextFileIndex and IsSubmittable before notifying.
            /// </summary>
            public LantavoJobItem JobItem
            {
                get
                {
                    return _jobItem;
                }
                set
                {
                    if (_jobItem != value)
                    {
                        UnsubscribeEvents();

                        _jobItem = value;

                        SubscribeEvents();

                        UpdateWasReopened();

                        UpdateNextFileIndex();

                        UpdateIsSubmittable();

                        OnPropertyChanged(JobItemPropertyName);
                    }
                }
            }

            public bool WasReopened
            {
                get { return _wasReopened; }
                private set
                {
                    if (_wasReopened != value)
                    {
                        _wasReopened = value;

                        OnPropertyChanged(WasReopenedPropertyName);
                    }
                }
            }

            public int NextFileIndex
            {
                get { return _nextFileIndex; }
                private set
                {
                    if (_nextFileIndex != value)
                    {
                        _nextFileIndex = value;

                        OnPropertyChanged(NextFileIndexPropertyName);
                    }
                }
            }

            public bool IsSubmittable
            {
                get { return _isSubmittable; }
                private set
                {
                    if (_isSubmittable != value)
                    {
                        _isSubmittable = value;

                        OnPropertyChanged(IsSubmittablePropertyName);
                    }
                }
            }

            public LantavoJobItemResult Result
            {
                get { return _result; }
                set
                {
                    if (_result != value)
                    {
                        _result = value;

                        OnPropertyChanged(ResultPropertyName);
                    }
                }
            }

            public Guid TemplateId
            {
                get
                {
                    return _templateId;
                }
                set
                {
                    if (_templateId != value)
                    {
                        _templateId = value;

                        OnPropertyChanged(TemplateIdPropertyName);
                    }
                }
            }

            public LantavoJobItem WorkingTemplate
            {
                get
                {
                    return _workingTemplate;
                }
                set
                {
                    if (_workingTemplate != value)
                    {
                        _workingTemplate = value;

                        OnPropertyChanged(WorkingTemplatePropertyName);
                    }
                }
            }

            public Guid? CustomId
            {
                get { return _customId; }
                set
                {
                    if (_customId != value)
                    {
                        _customId = value;

                        OnPropertyChanged(CustomIdPropertyName);
                    }
                }
            }

            public long TargetId
            {
                get { return _targetId; }
                set
                {
                    if (_targetId != value)
                    {
                        _targetId = value;

                        OnPropertyChanged(TargetIdPropertyName);
                    }
                }
            }

            public bool DoColorDetection
            {
                get { return _doColorDetection; }
                set
                {
                    if (_doColorDetection != value)
                    {
                        _doColorDetection = value;

                        OnPropertyChanged(DoColorDetectionPropertyName);
                    }
                }
            }

            public bool IgnoreFileExtensionCheck
            {
                get { return _ignoreFileExtensionCheck; }
                set
                {
                    if (_ignoreFileExtensionCheck != value)
                    {
                        _ignoreFileExtensionCheck = value;

                        OnPropertyChanged(IgnoreFileExtensionCheckPropertyName);
                    }
                }
            }

            public bool RequiresValidation
            {
                get { return _requiresValidation; }
                set
                {
                    if (_requiresValidation != value)
                    {
                        _requiresValidation = value;

                        OnPropertyChanged(RequiresValidationPropertyName);
                    }
                }
            }

            /// <summary>
            /// Assigning null to JobItem and WorkingTemplate changes nothing, since the fields
            /// start null. No handler is subscribed until the first item arrives, and the provider
            /// can be set after them.
            /// </summary>
            public LantavoJobItemsControllerJobInfo(Guid? jobKey, ILantavoSecurePrintingValidationProvider securePrintingValidationProvider)
            {
                JobKey = jobKey;

                JobItem = null!;

                TemplateId = Guid.Empty;

                WorkingTemplate = null!;

                CustomId = null;

                _securePrintingValidationProvider = securePrintingValidationProvider;
            }

            /// <summary>
            /// Recalculated on the dispatcher. A job is submittable when it is finished, has files,
            /// valid accounting and an oversize check that returned false. Scan jobs skip the
            /// active check, and the secure mode must be allowed and complete: SecurePinPrint with
            /// an empty token fails.
            /// </summary>
            public void UpdateIsSubmittable()
            {
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    if (JobItem != null)
                    {
                        var unitaryActive = LantavoJobItemHelperStatic.CalculateUnitaryActive(JobItem.AllJobObjects().ToList());
                        var unitaryIsOversized = LantavoJobItemHelperStatic.CalculateUnitaryIsOversized(JobItem.AllJobAreas().ToList());

                        var secureOK = _securePrintingValidationProvider.AllowedSecurePrintingModes.Contains(JobItem.SecurePrintingMode)
                            && (JobItem.SecurePrintingMode == LantavoSecurePrintingMode.None ||
                               JobItem.SecurePrintingMode == LantavoSecurePrintingMode.RetrievalKey ||
                               (JobItem.SecurePrintingMode == LantavoSecurePrintingMode.SecurePinPrint && JobItem.SecurePrintingToken != null && JobItem.SecurePrintingToken.Length > 0));

                        var _isSubmittable =
                            JobItem.PreparationStatus == LantavoPreparationStatuses.Finished
                            && (JobItem.JobType.HasAny(_jobTypesForScan) || unitaryActive != LantavoProcessState.Active)
                            && JobItem.JobFiles.Any()
                            && JobItem.AccountingSetting != null && JobItem.AccountingSetting.Valid
                            && (unitaryIsOversized == false) // must be explicitly false and not null (null indicates that no checks were executed)
                            && secureOK;

                        IsSubmittable = _isSubmittable;
                    }
                    else
                    {
                        IsSubmittable = false;
                    }
                });
            }

            /// <summary>
            /// Called for each new file interaction, so every added file gets its own index.
            /// </summary>
            public void IncrementNextFileIndex()
            {
                NextFileIndex++;
            }

            /// <summary>
            /// Unsubscribes from the item and the provider so a removed info no longer reacts to
            /// their events.
            /// </summary>
            public void Retire()
            {
                UnsubscribeEvents();
            }

            private void SubscribeEvents()
            {
                if (_jobItem != null)
                {
                    _jobItem.PropertyChanged += JobItem_PropertyChanged;

                    if (_jobItem.AccountingSetting != null)
                    {
                        _jobItem.AccountingSetting.PropertyChanged += JobItem_AccountingSetting_PropertyChanged;
                    }
                }

                _securePrintingValidationProvider.AllowedSecurePrintingModes.CollectionChanged += AllowedSecurePrintingModes_CollectionChanged;
            }

            private void UnsubscribeEvents()
            {
                if (_jobItem != null)
                {
                    _jobItem.PropertyChanged -= JobItem_PropertyChanged;

                    if (_jobItem.AccountingSetting != null)
                    {
                        _jobItem.AccountingSetting.PropertyChanged -= JobItem_AccountingSetting_PropertyChanged;
                    }
                }

                _securePrintingValidationProvider.AllowedSecurePrintingModes.CollectionChanged -= AllowedSecurePrintingModes_CollectionChanged;
            }

            private void UpdateWasReopened()
            {
                // A job counts as reopened when any of its statuses contains Print.
                WasReopened = JobItem != null && JobItem.GetStatuses().HasAny(LantavoProcessingStatuses.Print);
            }

            private void UpdateNextFileIndex()
            {
                // New files are numbered after the existing ones, so a job with 3 files hands out
                // 3 first.
                NextFileIndex = JobItem != null ? JobItem.JobFiles.Count : 0;
            }

            /// <summary>
            /// Only a change of Valid affects submittability.
            /// </summary>
            private void JobItem_AccountingSetting_PropertyChanged(object? sender, PropertyChangedEventArgs e)
            {
                try
                {
                    if (e.PropertyName == nameof(LantavoAccountingSetting.Valid))
                    {
                        UpdateIsSubmittable();
                    }
                }
                catch (Exception exc)
                {
                    LantavoTracer.TraceException(exc);
                }
            }

            /// <summary>
            /// Preparation status, secure printing mode and token are the item properties that
            /// affect submittability.
            /// </summary>
            private void JobItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
            {
                try
                {
                    if (e.PropertyName == nameof(LantavoJobItem.PreparationStatus))
                    {
                        UpdateIsSubmittable();
                    }
                    else if (e.PropertyName == nameof(LantavoJobItem.SecurePrintingMode))
                    {
                        UpdateIsSubmittable();
                    }
                    else if (e.PropertyName == nameof(LantavoJobItem.SecurePrintingToken))
                    {
                        UpdateIsSubmittable();
                    }
                }
                catch (Exception exc)
                {
                    LantavoTracer.TraceException(exc);
                }
            }

            /// <summary>
            /// A change in the allowed secure printing modes can make a job submittable or not.
            /// </summary>
            private void AllowedSecurePrintingModes_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
            {
                try
                {
                    UpdateIsSubmittable();
                }
                catch (Exception exc)
                {
                    LantavoTracer.TraceException(exc);
                }
            }

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Raise(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// An interaction card ties one file interaction to its job file and runs its subprocesses
        /// in order. Its first file is kept, and its file index is handed to every subprocess
        /// action.
        /// </summary>
        private sealed class LantavoJobItemsControllerInteractionCard : LantavoProcessSynchronizer<Guid>
        {
            public Guid InteractionId { get; private set; }

            public LantavoInteractionCategory InteractionCategory { get; private set; }

            public LantavoJobFile? JobFile { get; private set; }

            private readonly int _fileIndex;

            public LantavoJobItemsControllerInteractionCard(Guid interactionId,
                LantavoInteractionCategory interactionCategory,
                int fileIndex,
                IEnumerable<Guid>? blockingInteractions,
                Func<LantavoProcessSynchronizer<Guid>, Task>? startingTask,
                Func<LantavoProcessSynchronizer<Guid>, Task> completingTask,
                Func<Action, Task> taskRun)
                : base(true,
                    blockingInteractions,
                    taskRun,
                    startingTask,
                    completingTask)
            {
                _fileIndex = fileIndex;

                InteractionId = interactionId;

                InteractionCategory = interactionCategory;

                JobFile = null;
            }

            /// <summary>
            /// Only the first non-null file is accepted; later calls and nulls are traced and
            /// return false.
            /// </summary>
            public bool SetJobFile(LantavoJobFile jobFile)
            {
                if (JobFile == null && jobFile != null)
                {
                    JobFile = jobFile;

                    return true;
                }

                if (JobFile != null)
                {
                    LantavoTracer.TraceWarning("JobFile already set.");
                }

                if (jobFile == null)
                {
                    LantavoTracer.TraceWarning("JobFile must not be null.");
                }

                return false;
            }

            /// <summary>
            /// Hides the base method. Each action is wrapped so it runs only once a file is set,
            /// and it gets the file and the card's file index.
            /// </summary>
            public new bool AddSubProcess(bool isFinalSubProcess, int orderNumber, Action<LantavoJobFile, int> action)
            {
                return base.AddSubProcess(isFinalSubProcess, orderNumber, () =>
                {
                    if (action != null && JobFile != null)
                    {
                        action(JobFile, _fileIndex);
                    }
                });
            }
        }
    }
}
