/*
 * Drives one upload job for a set of files through a shared job items controller, from creating
 * the job item to submitting or cancelling it. StartFileUpload subscribes to the controller's
 * JobItemChanged and asks it to build an item under a fresh JobKey. When that item appears, the
 * handler attaches to its file collection and adds FileNames to it. Each file then reports its
 * PreparationStatus, and once every file is Prepared the status path applies a template and the
 * derived class's settings, checks pages, accounting and authentication, and calls SubmitJob or
 * CancelJob. Both endings detach the handlers, raise an event and may delete the source files.
 */
namespace De.Lantavo.Client.Common
{
    using De.Lantavo.Client.Common.Controllers;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Security.Principal;

    /// <summary>
    /// Derived classes supply the three settings hooks and may override TryAuthenticateUser and
    /// TraceInfo; everything else runs from controller, collection and file events.
    /// </summary>
    public abstract class LantavoMultiFileJobHandler
    {
        /// <summary>
        /// Serializes the preparation-status path, which is reached both from file PropertyChanged
        /// events and from the collection-changed handler; CancelJob and SubmitJob take
        /// _registeredHandlersLock while this lock is held, so keep that order when adding locking.
        /// </summary>
        private readonly object _syncLock = new object();
        private readonly object _registeredHandlersLock = new object();
        private readonly ILantavoJobItemsController _jobItemsController;
        private readonly ILantavoAuthenticationProvider _authenticationProvider;
        /// <summary>
        /// The job item whose JobFiles collection is currently hooked; only RegisterJobItem changes
        /// it, and it detaches the previous item first.
        /// </summary>
        private LantavoJobItem _jobItem;
        /// <summary>
        /// True while JobItemsController_JobItemChanged is subscribed on the controller; read and
        /// written only under _registeredHandlersLock.
        /// </summary>
        private bool _registeredJobHandler;

        /// <summary>
        /// Must be filled before the controller reports the new job item, because that handler
        /// turns these paths into file infos then; the same list is used for tracing and for
        /// deletion.
        /// </summary>
        public ICollection<string> FileNames { get; } = new List<string>();

        /// <summary>
        /// Defaults to true; when false, the status path cancels the job instead of authenticating
        /// and submitting.
        /// </summary>
        protected bool AccountingIsValid
        {
            get; set;
        } = true;

        /// <summary>
        /// May be lowered from ColorPrint to NormalPrint by AdjustJobTypeIfNeeded before it is
        /// copied to the job item; SubmitJob also checks it for the DirectDeliveryJobs flag.
        /// </summary>
        public LantavoJobTypes JobType
        {
            get; set;
        }

        /// <summary>
        /// Guid.Empty means no job has been started yet; StartFileUpload sets a new Guid on each
        /// run, and every controller event is matched against it.
        /// </summary>
        public Guid JobKey
        {
            get; set;
        }

        /// <summary>
        /// Read by DeleteFileIfNeeded, which runs at the end of both SubmitJob and CancelJob.
        /// </summary>
        public bool DeleteFileAfterUpload
        {
            get; set;
        }

        public LantavoSubmissionMode SubmissionMode
        {
            get; set;
        }

        /// <summary>
        /// TemplateId is looked up first; this name is used only when the Id is empty or matches no
        /// regular-job template.
        /// </summary>
        public string TemplateName
        {
            get; set;
        }

        public Guid TemplateId
        {
            get; set;
        }

        /// <summary>
        /// When set, its Sid and DisplayName are written to the job item before authentication, so
        /// the authenticated user's sid is used only if this leaves the sid at "-1".
        /// </summary>
        public LantavoUser User
        {
            get; set;
        }

        /// <summary>
        /// In this class it is read only by TraceInfo.
        /// </summary>
        public WindowsIdentity WindowsIdentity
        {
            get; set;
        }

        /// <summary>
        /// Starts in Release submission mode with an empty JobKey; a null controller or provider
        /// throws ArgumentNullException.
        /// </summary>
        protected LantavoMultiFileJobHandler(ILantavoJobItemsController jobItemsController, ILantavoAuthenticationProvider authenticationProvider)
        {
            _jobItemsController = jobItemsController ?? throw new ArgumentNullException("jobItemsController");
            _authenticationProvider = authenticationProvider ?? throw new ArgumentNullException("authenticationProvider");

            SubmissionMode = LantavoSubmissionMode.Release;
            JobKey = Guid.Empty;
        }

        /// <summary>
        /// The two flags are passed unchanged to ConstructNewJobItem; the rest of the work happens
        /// in event handlers once the controller reports the new item.
        /// </summary>
        public void StartFileUpload(bool doColorDetection, bool ignoreFileExtensionCheck)
        {
            LantavoTracer.TraceInfo("Starting processing for '{0}'", FileNamesToString());

            lock (_registeredHandlersLock)
            {
                // CancelJob and SubmitJob clear this flag when they unsubscribe, so a later call
                // subscribes again.
                if (!_registeredJobHandler)
                {
                    _registeredJobHandler = true;
                    _jobItemsController.JobItemChanged += JobItemsController_JobItemChanged;
                }

                // A non-empty key means an earlier run; its job item's collection and file
                // handlers are detached before the key is replaced.
                if (JobKey != Guid.Empty)
                {
                    RegisterJobItem(null);
                }

                // The key is set before ConstructNewJobItem, so the JobItemChanged raised for the
                // new item matches JobKey.
                JobKey = Guid.NewGuid();
            }

            _jobItemsController.ConstructNewJobItem(JobKey, JobType, doColorDetection, ignoreFileExtensionCheck);
        }

        /// <summary>
        /// The default returns a fresh container, so submission goes ahead; returning null cancels
        /// the job. The result is also read for claims and for a user to fill in a sid still at
        /// "-1".
        /// </summary>
        protected virtual LantavoAuthenticationContainer TryAuthenticateUser()
        {
            return new LantavoAuthenticationContainer();
        }

        /// <summary>
        /// Called for each prepared file, and possibly several times for the same file across the
        /// collection-changed and status paths, so an implementation should give the same result
        /// when repeated.
        /// </summary>
        protected abstract void ApplySettings(LantavoJobFile jobFile);

        /// <summary>
        /// Called once every file of the item is prepared, before the page check.
        /// </summary>
        protected abstract void ApplySettings(LantavoJobItem jobItem);

        /// <summary>
        /// Called right before SubmitJob, after job type, color mode, sid and owner are settled.
        /// </summary>
        protected abstract void AdjustSettings(LantavoJobItem jobItem);

        /// <summary>
        /// Raised by SubmitJob whether or not the controller accepted the item.
        /// </summary>
        public event EventHandler<EventArgs> JobSubmitFinished;

        private void OnJobSubmitFinished(EventArgs e)
        {
            LantavoNewToolsPortable.Raise(JobSubmitFinished, this, e);
        }

        private void OnJobSubmitFinished()
        {
            OnJobSubmitFinished(EventArgs.Empty);
        }

        /// <summary>
        /// Raised only when the controller reports this job key but no longer holds that item.
        /// </summary>
        public event EventHandler<EventArgs> JobSubmitFailed;

        private void OnJobSubmitFailed(EventArgs e)
        {
            LantavoNewToolsPortable.Raise(JobSubmitFailed, this, e);
        }

        private void OnJobSubmitFailed()
        {
            OnJobSubmitFailed(EventArgs.Empty);
        }

        /// <summary>
        /// Raised by CancelJob for every cancel reason, including no valid pages, no files added,
        /// invalid accounting or an exception, not only failed authentication.
        /// </summary>
        public event EventHandler<EventArgs> JobNotAuthenticated;

        private void OnJobNotAuthenticated()
        {
            LantavoNewToolsPortable.Raise(JobNotAuthenticated, this, new EventArgs());
        }

        /// <summary>
        /// Only PreparationStatus changes are handled; exceptions are traced and swallowed so they
        /// do not propagate back into the file's change notification.
        /// </summary>
        private void JobFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is LantavoJobFile jobFile)
            {
                try
                {
                    lock (_syncLock)
                    {
                        switch (e.PropertyName)
                        {
                            case "PreparationStatus":
                                JobFile_PreparationStatusChanged(jobFile);
                                break;
                        }
                    }
                }
                catch (Exception es)
                {
                    LantavoTracer.TraceException(es);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the given file is Prepared. The template lookup and the file's
        /// settings run for each prepared file, but the job is decided only when all files are
        /// Prepared: with three files, the first two calls stop after ApplySettings(jobFile) and
        /// the third submits or cancels.
        /// </summary>
        private void JobFile_PreparationStatusChanged(LantavoJobFile jobFile)
        {
            try
            {
                LantavoTracer.TraceInfo("JobFile.PreparationStatus={0}", jobFile.PreparationStatus);

                if (jobFile.PreparationStatus == LantavoPreparationStatuses.Prepared)
                {
                    var jobTemplateSubset = (LantavoJobTemplateSubset)null;
                    if (TemplateId != Guid.Empty)
                    {
                        // Only templates whose job type includes a regular job type qualify, for
                        // both the Id and the name lookup.
                        jobTemplateSubset = _jobItemsController.JobTemplateSubsets
                            .FirstOrDefault(x => x.Id == TemplateId && x.JobType.HasAny(LantavoJobTypes.RegularJobs));
                        if (jobTemplateSubset != null)
                        {
                            LantavoTracer.TraceInfo("Apply Template. TemplateId={0}", TemplateId);
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Template not found! TemplateId={0}", TemplateId);
                        }
                    }

                    if (jobTemplateSubset is null && !string.IsNullOrWhiteSpace(TemplateName))
                    {
                        jobTemplateSubset = _jobItemsController.JobTemplateSubsets
                            .FirstOrDefault(x => x.DisplayName == TemplateName && x.JobType.HasAny(LantavoJobTypes.RegularJobs));
                        if (jobTemplateSubset != null)
                        {
                            LantavoTracer.TraceInfo("Apply Template. TemplateName='{0}'", TemplateName);
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Template not found! TemplateName='{0}'", TemplateName);
                        }
                    }

                    if (jobTemplateSubset != null)
                    {
                        _jobItemsController.ApplyTemplate(JobKey, jobTemplateSubset.Id, true, false);
                    }

                    ApplySettings(jobFile);

                    LantavoJobItem jobItem = _jobItemsController.JobItems[JobKey];
                    // A null item leaves the job undecided for this call.
                    LantavoTrackableCollection<LantavoJobFile> jobFiles = jobItem?.JobFiles;
                    if (jobFiles != null)
                    {
                        if (jobFiles.All(x => x.PreparationStatus == LantavoPreparationStatuses.Prepared))
                        {
                            ApplySettings(jobItem);

                            // A job with no pages, or only placeholder pages, is cancelled.
                            if (!jobFile.JobItem.JobPages.Any(x => x.IsPlaceholderItem == false))
                            {
                                LantavoTracer.TraceWarning("Submitting job not possible: No valid pages!");
                                CancelJob();
                            }
                            else
                            {
                                if (User != null)
                                {
                                    jobItem.AccountingSetting.UserSid = User.Sid;
                                    jobItem.JobOwner = User.DisplayName ?? string.Empty;
                                }

                                if (AccountingIsValid)
                                {
                                    var authentication = TryAuthenticateUser();
                                    if (authentication != null)
                                    {
                                        LantavoTracer.TraceInfo("Submitting job possible: UserAuthentication not needed or successful!");

                                        // Runs before JobType is copied to the item, so a color
                                        // job without the claim goes out as NormalPrint, and
                                        // AdjustColorMode then turns its ProcessColor areas to
                                        // Monochrome.
                                        AdjustJobTypeIfNeeded(authentication);
                                        jobItem.JobType = JobType;

                                        AdjustColorMode(jobItem, LantavoColorMode.Monochrome);

                                        // Only a sid still equal to "-1" is replaced, and the
                                        // owner is filled only while it is empty.
                                        if (jobItem.AccountingSetting.UserSid == "-1" && authentication.User != null)
                                        {
                                            jobItem.AccountingSetting.UserSid = authentication.User.Sid;
                                            if (string.IsNullOrEmpty(jobItem.JobOwner))
                                            {
                                                jobItem.JobOwner = authentication.User.DisplayName ?? string.Empty;
                                            }
                                        }

                                        AdjustSettings(jobItem);
                                        SubmitJob(SubmissionMode);
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceWarning("Submitting job not possible: UserAuthentication unsuccessful!");
                                        CancelJob();
                                    }
                                }
                                else
                                {
                                    LantavoTracer.TraceWarning("Submitting job not possible: Accounting invalid!");
                                    CancelJob();
                                }
                            }

                            // Unhooking every file after the decision keeps later status changes
                            // from running the submission path again.
                            foreach (LantavoJobFile item in jobFiles)
                            {
                                item.PropertyChanged -= JobFile_PropertyChanged;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including one in the derived hooks or during submission,
                // cancels the job.
                LantavoTracer.TraceException(ex);
                CancelJob();
            }
        }

        private void JobItem_JobFileCollectionChanged(object Sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                LantavoTracer.TraceInfo("JobFileCollectionChanged: Action={0}", e.Action);

                // Only Add actions are handled.
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    // Copied into a list because the added files are walked twice below.
                    var addedJobFiles = new List<LantavoJobFile>();
                    if (e.NewItems != null)
                    {
                        foreach (LantavoJobFile jobFile in e.NewItems)
                        {
                            addedJobFiles.Add(jobFile);
                        }
                    }

                    // Files that arrive already prepared raise no PreparationStatus change, so
                    // their settings are applied here.
                    foreach (LantavoJobFile jobFile in addedJobFiles.Where(x => x.PreparationStatus == LantavoPreparationStatuses.Prepared))
                    {
                        ApplySettings(jobFile);
                    }

                    LantavoTrackableCollection<LantavoJobFile> jobFiles = _jobItemsController.JobItems[JobKey].JobFiles;
                    if (jobFiles.All(x => x.PreparationStatus == LantavoPreparationStatuses.Prepared))
                    {
                        foreach (LantavoJobFile jobFile in jobFiles)
                        {
                            ApplySettings(jobFile);
                        }

                        // When every file was already prepared on arrival, the job is decided
                        // through the status path, including template, accounting and sign-in.
                        lock (_syncLock)
                        {
                            JobFile_PreparationStatusChanged(jobFiles.First());
                        }
                    }

                    // Subscribed after the all-prepared check, so files still preparing report
                    // later through JobFile_PropertyChanged.
                    foreach (LantavoJobFile jobFile in addedJobFiles.Where(x => x.PreparationStatus != LantavoPreparationStatuses.Prepared))
                    {
                        jobFile.PropertyChanged += JobFile_PropertyChanged;
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobItemsController_JobItemChanged(object Sender, LantavoJobItemChangedEventArgs e)
        {
            try
            {
                // The controller is shared, so events for other keys are only traced.
                if (e.JobKey == JobKey)
                {
                    if (_jobItemsController.JobItems.ContainsKey(JobKey))
                    {
                        LantavoJobItem jobItem = _jobItemsController.JobItems[JobKey];

                        // Hooks the item's file collection before files are added, so the
                        // collection-changed events for the new files reach this handler.
                        RegisterJobItem(jobItem);
                        if (jobItem != null)
                        {
                            // The add is waited for synchronously through WaitSync; a result of
                            // zero cancels the job.
                            if (_jobItemsController.TriggerAddFilesToJobItemAsync(JobKey, LantavoJobTypes.None,
                                _jobItemsController.CreateFileInfosFromFilePaths(FileNames), null, null).WaitSync() == 0)
                            {
                                LantavoTracer.TraceWarning("Submitting job not possible: No files added!");
                                CancelJob();
                            }
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("JobKey={0} not found.", JobKey);
                        RegisterJobItem(null);
                        OnJobSubmitFailed();
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo("JobKey={0} not fitting e.JobKey={1}().", JobKey, e.JobKey);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void AdjustJobTypeIfNeeded(LantavoAuthenticationContainer authentication)
        {
            // With null Claims nothing changes; only ColorPrint is ever downgraded, and only when
            // the "ColorPrint" claim is not allowed.
            if (authentication.Claims != null && JobType == LantavoJobTypes.ColorPrint && !authentication.Claims.IsAllowed("ColorPrint"))
            {
                JobType = LantavoJobTypes.NormalPrint;
            }
        }

        /// <summary>
        /// Rewrites ProcessColor areas to fallbackColorMode unless the item is a ColorPrint or Scan
        /// job. Example: a NormalPrint item with one ProcessColor area and one Monochrome area,
        /// called with Monochrome, ends with both areas Monochrome. A null area list or null areas
        /// are skipped.
        /// </summary>
        public static void AdjustColorMode(LantavoJobItem jobItem, LantavoColorMode fallbackColorMode)
        {
            var jobAreas = jobItem.AllJobAreas();
            if (jobItem.JobType != LantavoJobTypes.ColorPrint && jobItem.JobType != LantavoJobTypes.Scan && jobAreas != null)
            {
                foreach (LantavoJobArea jobArea in jobAreas)
                {
                    if (jobArea?.PrintQualitySetting != null && jobArea.PrintQualitySetting.ColorMode == LantavoColorMode.ProcessColor)
                    {
                        jobArea.PrintQualitySetting.ColorMode = fallbackColorMode;
                    }
                }
            }
        }

        public override string ToString()
        {
            return FileNamesToString();
        }

        /// <summary>
        /// Example: FileNames "docs/a.pdf" and "b.txt" build "a.pdf; b.txt; ", and the last two
        /// characters are removed to give "a.pdf; b.txt"; an empty list gives "&lt;n.a.&gt;".
        /// </summary>
        private string FileNamesToString()
        {
            string result = string.Empty;
            bool updated = false;
            foreach (string fileName in FileNames)
            {
                result = $"{result}{System.IO.Path.GetFileName(fileName)}; ";
                updated = true;
            }
            if (updated)
            {
                result = result.Remove(result.Length - 2, 2);
            }
            else
            {
                result = "<n.a.>";
            }

            return result;
        }

        /// <summary>
        /// The controller subscription is dropped and the item detached before removal, so events
        /// raised while the item is removed no longer reach this handler; clearing the flag lets
        /// StartFileUpload subscribe again.
        /// </summary>
        private void CancelJob()
        {
            lock (_registeredHandlersLock)
            {
                _jobItemsController.JobItemChanged -= JobItemsController_JobItemChanged;
                _registeredJobHandler = false;
            }
            RegisterJobItem(null);

            _jobItemsController.RemoveJobItemByKey(JobKey);

            OnJobNotAuthenticated();

            DeleteFileIfNeeded();
        }

        /// <summary>
        /// Submits with the provider's current token, or Guid.Empty when there is none. If the
        /// controller rejects the item it is removed. The provider is reset except for
        /// DirectDeliveryJobs types, and JobSubmitFinished is raised in both outcomes.
        /// </summary>
        private void SubmitJob(LantavoSubmissionMode submissionMode)
        {
            var authenticationToken = Guid.Empty;
            LantavoAuthenticationContainer authentication = _authenticationProvider.Authentication;
            if (authentication != null)
            {
                authenticationToken = authentication.AuthenticationToken;
            }
            else
            {
                LantavoTracer.TraceWarning("No authentication, using empty authentication token for job submission");
            }

            // Unsubscribing before SubmitJobItem keeps events from the submission out of this
            // handler.
            lock (_registeredHandlersLock)
            {
                _jobItemsController.JobItemChanged -= JobItemsController_JobItemChanged;
                _registeredJobHandler = false;
            }
            RegisterJobItem(null);
            if (!_jobItemsController.SubmitJobItem(JobKey, submissionMode, authenticationToken))
            {
                _jobItemsController.RemoveJobItemByKey(JobKey);
            }

            if (!JobType.HasFlag(LantavoJobTypes.DirectDeliveryJobs))
            {
                _authenticationProvider.Reset();
            }

            OnJobSubmitFinished();

            DeleteFileIfNeeded();
        }

        private void DeleteFileIfNeeded()
        {
            if (DeleteFileAfterUpload)
            {
                LantavoTracer.TraceInfo("Deleting file: '{0}'", FileNamesToString());

                foreach (string fileName in FileNames)
                {
                    try
                    {
                        // Only LantavoOperationFailedException is caught, so one failed delete
                        // does not stop the remaining files.
                        LantavoNewTools.SecureOrNormalDeleteFile(fileName, false);
                    }
                    catch (LantavoOperationFailedException x)
                    {
                        // Traces the inner exception when there is one, otherwise the exception
                        // itself.
                        LantavoTracer.TraceExceptionMessageAndType(x.InnerException ?? x, "Error deleting file '{0}'", fileName);
                    }
                }
            }
        }

        /// <summary>
        /// Passing null only detaches. Removing the old item's file handlers as well as its
        /// collection handler keeps events from a replaced item out of this handler.
        /// </summary>
        private void RegisterJobItem(LantavoJobItem jobItem)
        {
            if (_jobItem != null)
            {
                foreach (LantavoJobFile jobFile in _jobItem.JobFiles)
                {
                    jobFile.PropertyChanged -= JobFile_PropertyChanged;
                }

                _jobItem.JobFiles.CollectionChanged -= JobItem_JobFileCollectionChanged;
            }

            _jobItem = jobItem;

            if (_jobItem != null)
            {
                _jobItem.JobFiles.CollectionChanged += JobItem_JobFileCollectionChanged;
            }
        }

        /// <summary>
        /// Virtual so derived classes can add their own settings under the same prefix.
        /// </summary>
        public virtual void TraceInfo(string prefix)
        {
            LantavoTracer.TraceInfo("{0}FileNames: '{1}'", prefix, FileNamesToString());
            LantavoTracer.TraceInfo("{0}DeleteFileAfterUpload: {1}", prefix, DeleteFileAfterUpload);
            LantavoTracer.TraceInfo("{0}SubmissionMode: {1}", prefix, SubmissionMode);
            LantavoTracer.TraceInfo("{0}TemplateName: '{1}'", prefix, TemplateName);
            LantavoTracer.TraceInfo("{0}TemplateId: {1}", prefix, TemplateId);
            LantavoTracer.TraceInfo("{0}WindowsIdentity: '{1}'", prefix, WindowsIdentity != null ? WindowsIdentity.Name : "<n.a.>");
            LantavoTracer.TraceInfo("{0}AccountingIsValid: '{1}'", prefix, AccountingIsValid);
        }
    }
}
