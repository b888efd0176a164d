/*
 * Runs scan job files one at a time through a graphics engine and then hands the result to a
 * mailbox upload. Job files enter a pending list and wait there. A background worker picks the
 * head of the list and enqueues a histogram pass if the filter's black/white point needs one, and
 * otherwise the scan processing command. Completion and error events from the command manager move
 * each file through histogram, conversion and upload. A file leaves the list only through
 * SetScanStatusFinal, which then restarts the worker, so the head file blocks every later file
 * until it finishes. Multipage jobs share one upload helper, stored under the id of their last
 * file.
 */
namespace De.Lantavo.Common.Components
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using De.Cyravo.AgPlatformTools;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using De.Lantavo.GraphicsEngine;
    using De.Lantavo.Mailbox;
    using Ninject;

    #endregion

    public abstract class LantavoScanJobManagerBase : IDisposable
    {
        /// <summary>
        /// Subscribes to the command manager's finished and error events, which drive every status
        /// change after enqueueing. Also builds the worker that runs
        /// ProcessScanJobsViaExecutionHelper, wrapped as a function returning a completed task. An
        /// empty ICC file name means there is no intermediate file to delete.
        /// </summary>
        [Inject]
        protected LantavoScanJobManagerBase(ILantavoGraphicsCoreCommandManager graphicsCoreCommandManager)
        {
            _graphicsCoreCommandManager = graphicsCoreCommandManager ?? throw new ArgumentNullException(nameof(graphicsCoreCommandManager));
            _pendingJobFiles = new List<LantavoJobFile>();
            _pendingJobFilesLock = new ReaderWriterLockSlim();
            _extractedIccProfileFileName = string.Empty;

            _graphicsCoreCommandManager.ExecutingCommandFinished += GraphicsCoreCommandManager_ExecutingCommandFinished;
            _graphicsCoreCommandManager.ExecutingCommandError += GraphicsCoreCommandManager_ExecutingCommandError;

            _executorProcessScanJobs = new LantavoTaskExecutionHelper("ScanJobManagerBase-ProcessScanJobs").SetWorker(LantavoTaskExtensions.CreateCompletedTaskFunction(ProcessScanJobsViaExecutionHelper));
        }

        #region Virtual Methods

        /// <summary>
        /// Returns null when no helper can be built; PrepareFileUpload then ends the job file with
        /// FinishedWithErrors.
        /// </summary>
        protected abstract LantavoMailboxUploadHelper GetMailboxUploadHelper(string fileDestinationFolder, string fileName, LantavoFileFormatOutputSetting fileFormatSetting, int fileMailboxId,
            bool doIncrementFileName);

        /// <summary>
        /// Called only for the file that carries the upload: a single-page file, or the last file
        /// of a multipage job, after its pages are marked TransferringFile.
        /// </summary>
        protected abstract void HandleFileUpload(LantavoMailboxUploadHelper mailboxUploadHelper, LantavoJobFile jobFile);

        /// <summary>
        /// Its result is passed unchanged into the scan processing command.
        /// </summary>
        protected abstract LantavoStampSetting GetExpandedStampSetting(LantavoJobFile jobFile);

        /// <summary>
        /// A null job file is ignored. Every status change in this class goes through this method.
        /// </summary>
        protected virtual void SetScanStatus(LantavoJobFile jobFile, LantavoProcessingStatuses status)
        {
            if (jobFile != null)
            {
                jobFile.ScanSetting.ScanStatus = status;
            }
        }

        /// <summary>
        /// When set, GFF log files are moved here and color scans place their intermediate ICC file
        /// here instead of the temp folder.
        /// </summary>
        protected string GraphicsEngineDebugPath { get; set; }

        /// <summary>
        /// The null-conditional operator skips the whole chain, so a null helper does nothing.
        /// </summary>
        protected static void TriggerTask(LantavoTaskExecutionHelper helper)
        {
            helper?.RunAsync(nameof(TriggerTask)).WaitNot(helper.Name);
        }

        /// <summary>
        /// The size is written before the status, so a status observer already sees the new size.
        /// </summary>
        protected virtual void SetScanStatusAndFileSize(LantavoJobFile jobFile, LantavoProcessingStatuses status, long fileSize)
        {
            if (jobFile != null)
            {
                jobFile.ScanSetting.ResultingFileSize = fileSize;
                SetScanStatus(jobFile, status);
            }
        }

        /// <summary>
        /// For multipage jobs, every file of the item gets the final status, because only the last
        /// one carried the upload. Files already finalized with ConversionSuccessNoUpload are set
        /// again, and removing them from the pending list a second time has no effect.
        /// </summary>
        protected virtual void HandleUploadFinished(LantavoJobFile jobFile, bool success)
        {
            if (jobFile != null)
            {
                var status = success ? LantavoProcessingStatuses.FileUploadFinished : LantavoProcessingStatuses.FinishedWithErrors;

                if (jobFile.ScanSetting.DoMultipage)
                {
                    foreach (var newJobFile in FilterJobFilesForScanProcessing(jobFile.JobItem))
                    {
                        SetScanStatusFinal(newJobFile, status);
                    }
                }
                else
                {
                    SetScanStatusFinal(jobFile, status);
                }
            }
        }

        protected virtual bool GetNeedDemoStamp(LantavoJobFile jobFile)
        {
            return false;
        }

        protected virtual LantavoMillimeterBorder GetLeadingTrailingEdge(LantavoJobFile jobFile)
        {
            return new LantavoMillimeterBorder();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Falls back to 72 dpi whenever no single raster page is found. That covers a null job
        /// file, a non-raster page, and Single throwing because the file has zero or several pages.
        /// For example, one raster page at 300 dpi returns 300, and two pages return 72 and trace
        /// the count 2.
        /// </summary>
        protected static LantavoResolution GetDitheringResolution(LantavoJobFile jobFile)
        {
            LantavoRasterPageDetail rasterPage = null;
            var resolution = new LantavoResolution(72.0);

            // Get Resolution for dithering
            try
            {
                if (jobFile != null)
                {
                    // We expect exactly one page for scan because of multipage
                    rasterPage = jobFile.FileDetail.PageDetails.Single() as LantavoRasterPageDetail;
                }

                if (rasterPage != null)
                {
                    // Every scanned image is a raster image in our case
                    resolution = rasterPage.Resolution;
                }
                else
                {
                    LantavoTracer.TraceThisCannotHappen("Scan job containing non-raster image.");
                }
            }
            catch (InvalidOperationException)
            {
                LantavoTracer.TraceThisCannotHappen("Scan job contains file with {0} pages instead of 1 page.", jobFile?.FileDetail.PageDetails.Count ?? 0);
            }
            return resolution;
        }

        /// <summary>
        /// True only while the pending list is empty, so a new job is accepted only after the last
        /// pending file has been finalized.
        /// </summary>
        protected bool CanAcceptScanJob()
        {
            var canAcceptScanJob = false;

            _pendingJobFilesLock.EnterReadLock();
            try
            {
                canAcceptScanJob = !_pendingJobFiles.Any();
            }
            finally
            {
                _pendingJobFilesLock.ExitReadLock();
            }
            return canAcceptScanJob;
        }

        /// <summary>
        /// Called by the worker when it finds the pending list empty.
        /// </summary>
        protected virtual void TriggerRequestNewJob()
        {
        }

        /// <summary>
        /// Only files with a scan setting and status NotYetStarted are queued. Adding the same job
        /// item again therefore queues nothing, because its files are already WaitingForProcessing
        /// or later. Statuses are set before the files reach the list, so the worker never sees a
        /// queued file in NotYetStarted. Returns true if at least one file was added, and only then
        /// starts the worker.
        /// </summary>
        protected bool AddJobItemForProcessing(LantavoJobItem jobItem)
        {
            var fileAdded = false;
            if (jobItem != null)
            {
                LantavoTracer.TraceInfo("Starting to add job {0} for processing", jobItem.Id);
                var filesOfJob = FilterJobFilesForScanProcessing(jobItem).Where(jf => jf.ScanSetting.ScanStatus == LantavoProcessingStatuses.NotYetStarted).ToList();

                foreach (var jobtoUpdate in filesOfJob)
                {
                    SetScanStatus(jobtoUpdate, LantavoProcessingStatuses.WaitingForProcessing);
                }
                _pendingJobFilesLock.EnterWriteLock();
                try
                {
                    _pendingJobFiles.AddRange(filesOfJob);
                }
                finally
                {
                    _pendingJobFilesLock.ExitWriteLock();
                }
                fileAdded = filesOfJob.Any();

                if (fileAdded)
                {
                    LantavoTracer.TraceInfo("Added {0} job files to scan processing queue", filesOfJob.Count);
                    TriggerTask(_executorProcessScanJobs);
                }
            }
            return fileAdded;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The first progress report for a file moves it from StartProcessing to Processing. Later
        /// reports find another status and change nothing. Exceptions are traced rather than thrown
        /// back into the command manager.
        /// </summary>
        private void CommandManagerProgressChanged(object sender, LantavoExecutingCommandProgressEventArgs e)
        {
            try
            {
                var jobFile = e.CommandParameter.Tag as LantavoJobFile;
                if (jobFile != null && jobFile.ScanSetting.ScanStatus == LantavoProcessingStatuses.StartProcessing)
                {
                    SetScanStatus(jobFile, LantavoProcessingStatuses.Processing);
                }
            }
            catch (Exception exMessage)
            {
                LantavoTracer.TraceExceptionMessageAndType(exMessage);
            }
        }

        /// <summary>
        /// After disposal the event is only traced. Otherwise it is handled as a success, and any
        /// exception is traced so it does not reach the command manager.
        /// </summary>
        private void GraphicsCoreCommandManager_ExecutingCommandFinished(object sender, LantavoExecutingCommandEventArgs e)
        {
            try
            {
                if (_disposed)
                {
                    LantavoTracer.TraceDebug(new ObjectDisposedException(GetType().FullName).MessageAndType());
                    return;
                }
                HandleGraphicsEngineFinished(e, true);
            }
            catch (Exception exMessage)
            {
                LantavoTracer.TraceExceptionMessageAndType(exMessage);
            }
        }

        /// <summary>
        /// Same as the finished handler, but the command is treated as failed, which ends the file
        /// with FinishedWithErrors.
        /// </summary>
        private void GraphicsCoreCommandManager_ExecutingCommandError(object sender, LantavoExecutingCommandEventArgs e)
        {
            try
            {
                if (_disposed)
                {
                    LantavoTracer.TraceDebug(new ObjectDisposedException(GetType().FullName).MessageAndType());
                    return;
                }
                HandleGraphicsEngineFinished(e, false);
            }
            catch (Exception exMessage)
            {
                LantavoTracer.TraceExceptionMessageAndType(exMessage);
            }
        }

        /// <summary>
        /// For multipage jobs the helper is looked up under the last file's id. The first page
        /// creates it, later pages reuse it, and HandleFileConversionFinished finds it when the
        /// last page finishes. The helper's settings always come from the file being processed, not
        /// from the upload file.
        /// </summary>
        private LantavoMailboxUploadHelper PrepareFileUpload(LantavoJobFile jobFile)
        {
            LantavoJobFile uploadFile;
            if (jobFile.ScanSetting.DoMultipage)
            {
                // Multipage: Upload file with last page only
                uploadFile = FilterJobFilesForScanProcessing(jobFile.JobItem).LastOrDefault();
            }
            else
            {
                uploadFile = jobFile;
            }

            if (!_dictionaryJobFileIdToMailboxHelper.TryGetValue(uploadFile.Id, out var mailboxUploadHelper))
            {
                mailboxUploadHelper = GetMailboxUploadHelper(jobFile.ScanSetting.FileDestinationFolder, jobFile.ScanSetting.FileName, jobFile.ScanSetting.FileFormatOutputSetting,
                    jobFile.ScanSetting.FileMailboxId, jobFile.ScanSetting.DoIncrementFileName);
                if (mailboxUploadHelper == null)
                {
                    // Ending the file here also removes it from the pending list and restarts the
                    // worker, so the queue moves on to the next file.
                    SetScanStatusFinal(jobFile, LantavoProcessingStatuses.FinishedWithErrors);
                }
                else
                {
                    _dictionaryJobFileIdToMailboxHelper.Add(uploadFile.Id, mailboxUploadHelper);
                }
            }
            return mailboxUploadHelper;
        }

        /// <summary>
        /// The order matters: the status is set first, then the file leaves the pending list, then
        /// the worker is restarted so the new head file can start.
        /// </summary>
        private void SetScanStatusFinal(LantavoJobFile jobFile, LantavoProcessingStatuses status)
        {
            SetScanStatus(jobFile, status);
            LantavoTracer.TraceInfo("Final scan status for job file {0} (Job Item {2}): {1}", jobFile.Id, status, jobFile.JobItem.Id);

            _pendingJobFilesLock.EnterWriteLock();
            try
            {
                _pendingJobFiles.Remove(jobFile);
            }
            finally
            {
                _pendingJobFilesLock.ExitWriteLock();
            }
            TriggerTask(_executorProcessScanJobs);
        }

        /// <summary>
        /// A null helper means PrepareFileUpload has already ended the file, so only an error is
        /// traced here.
        /// </summary>
        private void AddScanJobToCommandManager(LantavoJobFile jobFile)
        {
            var mailboxUploadHelper = PrepareFileUpload(jobFile);

            // Only enqueue scan job if a valid mailbox helper could be created
            if (mailboxUploadHelper != null)
            {
                Exception exMessage = null;

                try
                {
                    // Single throws InvalidOperationException for zero or several pages, which the
                    // catch below turns into FinishedWithErrors.
                    var rasterPage = jobFile.FileDetail.PageDetails.Single() as LantavoRasterPageDetail;

                    // Every scanned image is a raster image in our case
                    if (rasterPage == null)
                    {
                        LantavoTracer.TraceThisCannotHappen("Scan job file id {0} (Job id {1}) has no raster page detail", jobFile.Id, jobFile.JobItem.Id);
                        SetScanStatusFinal(jobFile, LantavoProcessingStatuses.FinishedWithErrors);
                        return;
                    }

                    // Only color scans get a fresh GUID-named intermediate file next to the debug
                    // logs, or in the temp folder when no debug path is set. An empty name tells
                    // CleanupExtractedIccProfileFile that there is nothing to delete.
                    _extractedIccProfileFileName = jobFile.ScanSetting.ColorMode == LantavoColorMode.Color ? Path.Combine(string.IsNullOrEmpty(GraphicsEngineDebugPath) ? Path.GetTempPath() : GraphicsEngineDebugPath, Guid.NewGuid().ToString()) : string.Empty;

                    var stampSetting = GetExpandedStampSetting(jobFile);
                    var doDemoStamp = GetNeedDemoStamp(jobFile);
                    var addLeadingTrailingEdges = GetLeadingTrailingEdge(jobFile);

                    // Insert page separator if necessary
                    var insertPageSeparator = jobFile.ScanSetting.DoMultipage && !IsFirstJobFileForScanProcessing(jobFile);

                    var gffScanParameter = new LantavoGffCommandParameterScanProcessing(LantavoGffCommandPriority.Interactive, jobFile.FileDetail.FilePoolFileName, jobFile, mailboxUploadHelper.TemporaryFullFilePath, _extractedIccProfileFileName, stampSetting, doDemoStamp, addLeadingTrailingEdges, insertPageSeparator, jobFile, CommandManagerProgressChanged);

                    LantavoTracer.TraceInfo("Enqueuing scan of job item {0} (file {1}).", jobFile.JobItem.Id, jobFile.DisplayName);
                    // Enqueued under the job item id. The outcome arrives through
                    // ExecutingCommandFinished or ExecutingCommandError, which route to
                    // HandleGraphicsEngineFinished.
                    _graphicsCoreCommandManager.AddCommandFromParameter(gffScanParameter, jobFile.JobItem.Id);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    exMessage = ex;
                }
                catch (InvalidOperationException ex)
                {
                    exMessage = ex;
                }
                catch (ArgumentException ex)
                {
                    exMessage = ex;
                }

                // Any caught failure ends the file with errors, so the pending list cannot stay
                // stuck on it.
                if (exMessage != null)
                {
                    LantavoTracer.TraceExceptionMessageAndType(exMessage, "Creation of gff command for job file {0} (Jobitem id {1}) failed.", jobFile.Id, jobFile.JobItem.Id);
                    SetScanStatusFinal(jobFile, LantavoProcessingStatuses.FinishedWithErrors);
                }
            }
            else
            {
                LantavoTracer.TraceError("No mailbox helper created for mailbox id {0}", jobFile.ScanSetting.FileMailboxId);
            }
        }

        /// <summary>
        /// A pre-scan is needed only when the filter chain for the file's own color mode exists and
        /// reports it. Any other color mode, or a missing chain, goes straight to the scan command.
        /// </summary>
        private void StartScanJobProcessing(LantavoJobFile jobFile)
        {
            var needsPreScan = false;

            switch (jobFile.ScanSetting.ColorMode)
            {
                case LantavoColorMode.Monochrome:
                    if (jobFile.ScanSetting.FilterChainMono != null)
                    {
                        needsPreScan = LantavoFilterManager.FilterNeedsPreScan(jobFile.ScanSetting.FilterChainMono.BlackWhitePoint);
                    }
                    break;

                case LantavoColorMode.Color:
                    if (jobFile.ScanSetting.FilterChainColor != null)
                    {
                        needsPreScan = LantavoFilterManager.FilterNeedsPreScan(jobFile.ScanSetting.FilterChainColor.BlackWhitePoint);
                    }
                    break;
            }
            if (needsPreScan)
            {
                AddHistogramCalculationToCommandManager(jobFile);
            }
            else
            {
                AddScanJobToCommandManager(jobFile);
            }

            LantavoTracer.TraceInfo("Started scan processing for job file id {0} (Job id {1})", jobFile.Id, jobFile.JobItem.Id);
        }

        /// <summary>
        /// Looks only at the head of the list, so files are processed strictly in order. If the
        /// head is still in progress, which is any status other than WaitingForProcessing, the run
        /// only traces and waits for the next restart. The lock is released before processing
        /// starts, because SetScanStatusFinal takes the write lock.
        /// </summary>
        private void ProcessScanJobsViaExecutionHelper()
        {
            LantavoJobFile jobFile;
            _pendingJobFilesLock.EnterReadLock();
            try
            {
                jobFile = _pendingJobFiles.FirstOrDefault();
            }
            finally
            {
                _pendingJobFilesLock.ExitReadLock();
            }

            try
            {
                if (jobFile == null)
                {
                    LantavoTracer.TraceInfo("No more scan jobs in queue, requesting new jobs");
                    TriggerRequestNewJob();
                }

                else if (jobFile.ScanSetting.ScanStatus == LantavoProcessingStatuses.WaitingForProcessing)
                {
                    LantavoTracer.TraceInfo("Starting processing of first job file in queue (id={0}, job id={1})", jobFile.Id, jobFile.JobItem.Id);

                    // StartProcessing is set before anything is enqueued, so a repeated worker run
                    // cannot start the same file twice.
                    SetScanStatus(jobFile, LantavoProcessingStatuses.StartProcessing);

                    StartScanJobProcessing(jobFile);
                }
                else
                {
                    LantavoTracer.TraceInfo("First file in queue not ready for processing (id={0}, job id={1}, status={2})", jobFile.Id, jobFile.JobItem.Id, jobFile.ScanSetting.ScanStatus);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// The histogram covers the whole page, from the origin to the page's width and height.
        /// Single throws if the file has zero or several pages, and the worker's catch then traces
        /// it.
        /// </summary>
        private void AddHistogramCalculationToCommandManager(LantavoJobFile jobFile)
        {
            var ditheringResolution = GetDitheringResolution(jobFile);

            var fileDetail = jobFile.FileDetail;
            var pageDetail = fileDetail.PageDetails.Single();

            // Other parameters are not needed for histogram calculation because the image is not manipulated
            var gffParameter = new LantavoGffCommandParameterHistogram(LantavoGffCommandPriority.Interactive, fileDetail.FilePoolFileName, fileDetail.FileType, fileDetail.ImageDataFormat, 0,
                new LantavoMillimeterRectangle(0, 0, pageDetail.Size.Width, pageDetail.Size.Height), jobFile, ditheringResolution, LantavoColorManagementColorSpace.ColorAdjusted, null,
                CommandManagerProgressChanged);

            LantavoTracer.TraceInfo("Enqueuing histogram calculation for job item {0} (file {1}).", jobFile.JobItem.Id, jobFile.DisplayName);
            _graphicsCoreCommandManager.AddCommandFromParameter(gffParameter, jobFile.JobItem.Id);
        }

        /// <summary>
        /// Events for other command types, or with a tag that is not a job file, are ignored. A job
        /// file that is no longer pending is traced and the worker is restarted, so the queue keeps
        /// moving.
        /// </summary>
        private void HandleGraphicsEngineFinished(LantavoExecutingCommandEventArgs eventArgs, bool success)
        {
            if (eventArgs == null || eventArgs.CommandParameter == null)
            {
                return;
            }

            // Only handle scan commands
            if (eventArgs.CommandParameter.CommandType == LantavoGffCommandType.Histogram || eventArgs.CommandParameter.CommandType == LantavoGffCommandType.ScanProcessing)
            {
                var jobFile = eventArgs.CommandParameter.Tag as LantavoJobFile;

                if (jobFile != null)
                {
                    var thisIsMyPendingFile = false;
                    _pendingJobFilesLock.EnterReadLock();
                    try
                    {
                        thisIsMyPendingFile = _pendingJobFiles.Contains(jobFile);
                    }
                    finally
                    {
                        _pendingJobFilesLock.ExitReadLock();
                    }
                    if (thisIsMyPendingFile)
                    {
                        switch (eventArgs.CommandParameter.CommandType)
                        {
                            case LantavoGffCommandType.Histogram:
                                if (success)
                                {
                                    HandleHistogramGenerated(jobFile, eventArgs.Result as LantavoHistogram);
                                }
                                break;

                            case LantavoGffCommandType.ScanProcessing:
                                // The intermediate ICC file is deleted whenever scan processing
                                // ends, whether it succeeded or failed.
                                CleanupExtractedIccProfileFile();
                                if (success)
                                {
                                    HandleFileConversionFinished(jobFile);
                                }
                                break;
                        }

                        // A failed histogram or scan command ends the file here. A successful
                        // histogram has already enqueued the scan command instead.
                        if (!success)
                        {
                            SetScanStatusFinal(jobFile, LantavoProcessingStatuses.FinishedWithErrors);
                        }

                        // The engine log is kept for both command types and both outcomes.
                        StoreGffLogFile(eventArgs.LogFile, jobFile, success, eventArgs.CommandParameter.CommandType);
                    }
                    else
                    {
                        LantavoTracer.TraceError("Unexpected graphics engine finished for job file with id {0} not in pending list.", jobFile.Id);
                        TriggerTask(_executorProcessScanJobs);
                    }
                }
            }
        }

        /// <summary>
        /// A missing histogram ends the file with errors. Otherwise both filter chains get their
        /// black/white point from the histogram if they exist and need it, whatever the color mode.
        /// The scan command is then enqueued.
        /// </summary>
        private void HandleHistogramGenerated(LantavoJobFile jobFile, LantavoHistogram histogram)
        {
            if (histogram == null)
            {
                SetScanStatusFinal(jobFile, LantavoProcessingStatuses.FinishedWithErrors);
                return;
            }

            if (jobFile.ScanSetting.FilterChainColor != null)
            {
                if (LantavoFilterManager.FilterNeedsPreScan(jobFile.ScanSetting.FilterChainColor.BlackWhitePoint))
                {
                    LantavoFilterManager.SetBlackAndWhitePointOnFilter(jobFile.ScanSetting.FilterChainColor.BlackWhitePoint, histogram);
                }
            }

            if (jobFile.ScanSetting.FilterChainMono != null)
            {
                if (LantavoFilterManager.FilterNeedsPreScan(jobFile.ScanSetting.FilterChainMono.BlackWhitePoint))
                {
                    LantavoFilterManager.SetBlackAndWhitePointOnFilter(jobFile.ScanSetting.FilterChainMono.BlackWhitePoint, histogram);
                }
            }

            SetScanStatus(jobFile, LantavoProcessingStatuses.Processing);

            AddScanJobToCommandManager(jobFile);
        }

        /// <summary>
        /// For multipage jobs, the first and middle pages finish without an upload. The last page
        /// removes the shared helper and gives every page the size of the temporary output file
        /// before the upload starts. If no helper is found, the worker is restarted, but the file
        /// stays pending.
        /// </summary>
        protected virtual void HandleFileConversionFinished(LantavoJobFile jobFile)
        {
            if (jobFile == null)
            {
                throw new ArgumentNullException(nameof(jobFile));
            }

            if (jobFile.ScanSetting.DoMultipage && !IsLastJobFileForScanProcessing(jobFile))
            {
                // No upload for multipage and first/middle pages
                SetScanStatusFinal(jobFile, LantavoProcessingStatuses.ConversionSuccessNoUpload);
                return;
            }

            if (_dictionaryJobFileIdToMailboxHelper.TryGetValue(jobFile.Id, out var mailboxUploadHelper))
            {
                _dictionaryJobFileIdToMailboxHelper.Remove(jobFile.Id);

                var fileInfo = new LantavoFileInfo(mailboxUploadHelper.TemporaryFullFilePath);
                if (jobFile.ScanSetting.DoMultipage)
                {
                    foreach (var newJobFile in FilterJobFilesForScanProcessing(jobFile.JobItem))
                    {
                        SetScanStatusAndFileSize(newJobFile, LantavoProcessingStatuses.TransferringFile, fileInfo.Size);
                    }
                }
                else
                {
                    SetScanStatusAndFileSize(jobFile, LantavoProcessingStatuses.TransferringFile, fileInfo.Size);
                }

                HandleFileUpload(mailboxUploadHelper, jobFile);
            }
            else
            {
                LantavoTracer.TraceError("Unexpected graphics engine finished for job file id {0} having no upload helper.", jobFile.Id);
                TriggerTask(_executorProcessScanJobs);
            }
        }

        /// <summary>
        /// Skipped when the log path or the debug path is empty. Any existing target is deleted
        /// first, because File.Move fails when the destination exists.
        /// </summary>
        private string StoreGffLogFile(string logFile, LantavoJobFile jobFile, bool success, LantavoGffCommandType commandType)
        {
            var debugPath = GraphicsEngineDebugPath;
            var newFileName = string.Empty;

            if (!string.IsNullOrEmpty(logFile) & !string.IsNullOrEmpty(debugPath))
            {
                if (File.Exists(logFile))
                {
                    // Move the GFF log file
                    try
                    {
                        if (!Directory.Exists(debugPath))
                        {
                            Directory.CreateDirectory(debugPath);
                        }

                        // For example, a failed histogram for the original file "a.tif" gives
                        // "Scan Histogram a.tif (failed).txt", and a successful scan gives "Scan
                        // a.tif (success).txt".
                        newFileName = Path.Combine(debugPath, string.Format(CultureInfo.InvariantCulture, "Scan{0} {1} ({2}).txt", commandType == LantavoGffCommandType.Histogram ? " Histogram" : "",
                            Path.GetFileName(jobFile.OriginalFileName), success ? "success" : "failed"));
                        if (File.Exists(newFileName))
                        {
                            File.Delete(newFileName);
                        }
                        File.Move(logFile, newFileName);
                        LantavoTracer.TraceInfo("Successfully moved GFF log file for job file id {0} to {1}", jobFile.Id, newFileName);
                    }
                    catch (IOException exMessage)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(exMessage, "Move of log file from {0} to {1} failed.", logFile, newFileName);
                    }
                    catch (UnauthorizedAccessException exMessage)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(exMessage, "Move of log file from {0} to {1} failed.", logFile, newFileName);
                    }
                }
                else
                {
                    LantavoTracer.TraceThisCannotHappen("Gff log file {0} not found", logFile);
                }
            }
            return newFileName;
        }

        /// <summary>
        /// Resets the name to empty even when deletion fails, so the same file is never deleted
        /// twice.
        /// </summary>
        private void CleanupExtractedIccProfileFile()
        {
            try
            {
                // Cleanup intermediate file
                if (!string.IsNullOrEmpty(_extractedIccProfileFileName))
                {
                    File.Delete(_extractedIccProfileFileName);
                }
            }
            catch (IOException exMessage)
            {
                LantavoTracer.TraceExceptionMessageAndType(exMessage, "Error deleting file {0} (intermediate file)", _extractedIccProfileFileName);
            }
            catch (UnauthorizedAccessException exMessage)
            {
                LantavoTracer.TraceExceptionMessageAndType(exMessage, "Error deleting file {0} (intermediate file)", _extractedIccProfileFileName);
            }
            _extractedIccProfileFileName = string.Empty;
        }

        /// <summary>
        /// Uses the page order from FilterJobFilesForScanProcessing, so the first page of the item
        /// that has a scan setting counts as first.
        /// </summary>
        private static bool IsFirstJobFileForScanProcessing(LantavoJobFile jobFile)
        {
            return jobFile.Equals(FilterJobFilesForScanProcessing(jobFile.JobItem).FirstOrDefault());
        }

        private static bool IsLastJobFileForScanProcessing(LantavoJobFile jobFile)
        {
            return jobFile.Equals(FilterJobFilesForScanProcessing(jobFile.JobItem).LastOrDefault());
        }

        /// <summary>
        /// Keeps the job item's page order and skips pages whose file has no scan setting.
        /// Evaluation is deferred, so each call reads the current pages.
        /// </summary>
        private static IEnumerable<LantavoJobFile> FilterJobFilesForScanProcessing(LantavoJobItem jobItem)
        {
            return jobItem.JobPages.Where(jp => jp.JobFile.ScanSetting != null).Select(jp => jp.JobFile);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the lock, unsubscribes from both engine events and deletes any leftover
        /// intermediate file. A second call releases nothing again, because _disposed is checked
        /// first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    if (_pendingJobFilesLock != null)
                    {
                        try
                        {
                            _pendingJobFilesLock.Dispose();
                        }
                        catch (Exception ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                    }
                    if (_graphicsCoreCommandManager != null)
                    {
                        _graphicsCoreCommandManager.ExecutingCommandFinished -= GraphicsCoreCommandManager_ExecutingCommandFinished;
                        _graphicsCoreCommandManager.ExecutingCommandError -= GraphicsCoreCommandManager_ExecutingCommandError;
                    }
                    CleanupExtractedIccProfileFile();
                }

                // There are no unmanaged resources to release, but
                // if we add them, they need to be released here.
            }
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        private readonly ILantavoGraphicsCoreCommandManager _graphicsCoreCommandManager;
        /// <summary>
        /// Queue in arrival order. The head is the file currently in progress, and it stays at the
        /// head until SetScanStatusFinal removes it.
        /// </summary>
        private readonly List<LantavoJobFile> _pendingJobFiles;
        /// <summary>
        /// Guards only _pendingJobFiles. Status changes and the upload helper dictionary are not
        /// covered by this lock.
        /// </summary>
        private readonly ReaderWriterLockSlim _pendingJobFilesLock;
        /// <summary>
        /// Keyed by the id of the file that carries the upload. The entry is removed when that
        /// file's conversion finishes.
        /// </summary>
        private readonly Dictionary<long, LantavoMailboxUploadHelper> _dictionaryJobFileIdToMailboxHelper = new Dictionary<long, LantavoMailboxUploadHelper>();
        /// <summary>
        /// Set for each color scan in AddScanJobToCommandManager. It is a single field, so it holds
        /// only the most recent file's name.
        /// </summary>
        private string _extractedIccProfileFileName;
        private readonly LantavoTaskExecutionHelper _executorProcessScanJobs;
        /// <summary>
        /// Checked by both engine event handlers, so events that arrive after disposal are only
        /// traced.
        /// </summary>
        private bool _disposed;
    }
}
