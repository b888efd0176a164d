// Stand-in for the print server's job module, file pool, previews and print-service link
// (replaces the real server's job queues, file inspection, preview renderer and the host
// printer side): builds new jobs from templates, takes uploaded files into a pool and inspects
// them (pages and page sizes of PDF files; of PostScript and PPM/PGM/BMP files as the stand-in
// worker reads them; no pages for a file it cannot read), keeps submitted jobs in the
// pending, finished and stored queues and changes them as asked, renders previews as plain
// page-shaped bitmaps and sends them to the client, and keeps what the print service reports.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.GraphicsEngine.StandIn;
using De.Lantavo.Printer;
using Newtonsoft.Json;

namespace LantavoServer
{
    public sealed partial class LantavoInMemoryService
    {
        private const int PackageSize = 64 * 1024;

        private static readonly Regex PdfPage = new Regex(@"/Type\s*/Page(?!s)", RegexOptions.Compiled);
        private static readonly Regex PdfMediaBox = new Regex(@"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]", RegexOptions.Compiled);

        private readonly object _jobsLock = new object();
        private readonly List<StandInJob> _jobs = new List<StandInJob>();
        private readonly Dictionary<Guid, LantavoJobTemplate> _templates = new Dictionary<Guid, LantavoJobTemplate>();
        private readonly Dictionary<Guid, string> _templateOwners = new Dictionary<Guid, string>();
        /// <summary>The user authenticated last on each connection (owner of the templates it makes private).</summary>
        private readonly ConcurrentDictionary<string, string> _authenticatedUserSids = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<Guid, StandInInteraction> _interactions = new ConcurrentDictionary<Guid, StandInInteraction>();
        private readonly ConcurrentDictionary<string, (byte[] Data, LantavoFileDetail Detail)> _filePool = new ConcurrentDictionary<string, (byte[], LantavoFileDetail)>();
        private readonly Dictionary<long, LantavoInstalledPrinter> _printers = new Dictionary<long, LantavoInstalledPrinter>();
        private LantavoPendingJobsQueueStatus _pendingJobsQueueStatus = LantavoPendingJobsQueueStatus.Playing;
        private long _lastJobId;
        private long _lastPrinterId;

        /// <summary>The last progress the print service reported per print object.</summary>
        public ConcurrentDictionary<long, double> JobObjectProgress { get; } = new ConcurrentDictionary<long, double>();

        /// <summary>Every status report of the print service, one list per call.</summary>
        public ConcurrentQueue<List<Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>>> JobObjectStatusReports { get; } = new ConcurrentQueue<List<Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>>>();

        /// <summary>The cost data the print service reported per print object.</summary>
        public ConcurrentDictionary<long, LantavoCostTrackingData> JobObjectCosts { get; } = new ConcurrentDictionary<long, LantavoCostTrackingData>();

        /// <summary>The printers the print service hosts, by id.</summary>
        public IReadOnlyDictionary<long, LantavoInstalledPrinter> Printers
        {
            get { lock (_printers) { return new Dictionary<long, LantavoInstalledPrinter>(_printers); } }
        }

        /// <summary>The printers that reported themselves idle.</summary>
        public ConcurrentQueue<long> IdlePrinters { get; } = new ConcurrentQueue<long>();

        #region Job module

        public void ServiceConstructNewJobItem(Guid customId, LantavoTemplateRequestOption templateOptions)
        {
            var template = FindTemplate(templateOptions.TemplateId, templateOptions.JobType);
            var jobItem = new LantavoJobItem
            {
                JobType = templateOptions.JobType,
                CreationTime = DateTime.Now,
                JobCreatorType = CallerClientType(),
                AccountingSetting = new LantavoAccountingSetting(),
            };
            SendJobItemResult(LantavoJobItemResult.None, customId, jobItem, template, templateOptions.CreateWorkingTemplate);
        }

        public void ServiceOpenJobItem(Guid customId, long jobItemId, bool getWorkingTemplate, string securityToken)
        {
            var job = FindJob(jobItemId);
            var result = CheckAccess(job, securityToken);
            SendJobItemResult(result, customId, result == LantavoJobItemResult.None ? Clone(job.JobItem) : null,
                FindTemplate(job?.TemplateId ?? Guid.Empty, job?.JobItem.JobType ?? LantavoJobTypes.None), getWorkingTemplate);
        }

        public void ServiceConstructNewJobItemFromExisting(Guid customId, long jobItemId, bool onlyNotPrintedItems, bool getWorkingTemplate, string securityToken, bool getLastJobTemplate)
        {
            var job = FindJob(jobItemId);
            var result = CheckAccess(job, securityToken);
            LantavoJobItem copy = null;
            if (result == LantavoJobItemResult.None)
            {
                copy = Clone(job.JobItem);
                copy.Id = 0;
                copy.CreationTime = DateTime.Now;
                // Files whose print objects all completed are left out of a copy of what is not printed yet.
                if (onlyNotPrintedItems)
                {
                    foreach (var jobFile in copy.JobFiles.Where(f => f.AllJobObjects().Any() && f.AllJobObjects().All(IsPrinted)).ToList())
                    {
                        copy.JobFiles.Remove(jobFile);
                        foreach (var jobPage in jobFile.JobPages)
                        {
                            copy.JobPages.Remove(jobPage);
                        }
                    }
                }
            }
            var templateId = getLastJobTemplate ? job?.TemplateId ?? Guid.Empty : Guid.Empty;
            SendJobItemResult(result, customId, copy, FindTemplate(templateId, job?.JobItem.JobType ?? LantavoJobTypes.None), getWorkingTemplate);
        }

        public void ServiceUndoOpenJobItem(long jobItemId)
        {
            Console.WriteLine($"Job {jobItemId} closed again unchanged.");
        }

        public void ServiceSubmitJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, Guid authenticationToken)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }
            LantavoChanges change;
            lock (_jobsLock)
            {
                // A reopened job replaces its saved version; a new one gets the next id.
                var existing = jobItem.Id > 0 ? _jobs.FirstOrDefault(j => j.JobItem.Id == jobItem.Id) : null;
                if (existing != null)
                {
                    _jobs.Remove(existing);
                }
                else
                {
                    jobItem.Id = ++_lastJobId;
                }
                jobItem.LastSubmittedAt = DateTime.Now;
                var job = new StandInJob
                {
                    JobItem = jobItem,
                    Queue = submissionMode == LantavoSubmissionMode.Store ? LantavoJobQueue.Stored : LantavoJobQueue.Pending,
                    Held = submissionMode == LantavoSubmissionMode.Paused,
                    TemplateId = existing?.TemplateId ?? Guid.Empty,
                };
                _jobs.Add(job);
                change = job.Queue == LantavoJobQueue.Stored ? LantavoChanges.StoredJobs : LantavoChanges.PendingJobs;
            }
            Console.WriteLine($"Job {jobItem.Id} '{jobItem.JobTitle}' submitted ({submissionMode}).");
            Inform(change);
        }

        public IEnumerable<LantavoJobItemSubset> ServiceGetJobsInQueue(LantavoJobQueue queue)
        {
            lock (_jobsLock)
            {
                return _jobs.Where(j => j.Queue == queue).Select(ToSubset).ToList();
            }
        }

        public LantavoJobItemSubset ServiceGetJobItemSubset(long id)
        {
            lock (_jobsLock)
            {
                var job = _jobs.FirstOrDefault(j => j.JobItem.Id == id);
                return job == null ? null : ToSubset(job);
            }
        }

        /// <summary>
        /// Moves each pending job to <paramref name="value"/> (a position in the pending queue) or
        /// by <paramref name="value"/> places when <paramref name="moveRelative"/>.
        /// </summary>
        public void ServiceMovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative)
        {
            lock (_jobsLock)
            {
                foreach (var id in jobItemIds ?? Enumerable.Empty<long>())
                {
                    var pending = _jobs.Where(j => j.Queue == LantavoJobQueue.Pending).ToList();
                    var job = pending.FirstOrDefault(j => j.JobItem.Id == id);
                    if (job == null)
                    {
                        continue;
                    }
                    var target = Math.Max(0, Math.Min(pending.Count - 1, moveRelative ? pending.IndexOf(job) + value : value));
                    pending.Remove(job);
                    pending.Insert(target, job);
                    _jobs.RemoveAll(j => j.Queue == LantavoJobQueue.Pending);
                    _jobs.InsertRange(0, pending);
                }
            }
            Inform(LantavoChanges.PendingJobs);
        }

        public void ServiceModifyJobStatus(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, Guid authenticationToken)
        {
            var changes = new HashSet<LantavoChanges>();
            lock (_jobsLock)
            {
                foreach (var job in _jobs.Where(j => (jobItemIds ?? Enumerable.Empty<long>()).Contains(j.JobItem.Id)).ToList())
                {
                    changes.Add(QueueChange(job.Queue));
                    switch (modification)
                    {
                        case LantavoJobItemModification.Hold:
                            job.Held = job.Queue == LantavoJobQueue.Pending;
                            break;
                        case LantavoJobItemModification.Release:
                            Release(job);
                            break;
                        case LantavoJobItemModification.RePrint:
                        case LantavoJobItemModification.RePrintOnlyUnfinished:
                            // A finished or stored job is printed again: it goes to the end of the pending queue.
                            _jobs.Remove(job);
                            _jobs.Add(job);
                            job.Queue = LantavoJobQueue.Pending;
                            job.Held = false;
                            job.FinishedAt = null;
                            break;
                        case LantavoJobItemModification.Remove:
                            // A removed pending job ends in the history.
                            job.Queue = LantavoJobQueue.Finished;
                            job.Held = false;
                            job.FinishedAt = DateTime.Now;
                            break;
                        case LantavoJobItemModification.Delete:
                            _jobs.Remove(job);
                            break;
                        case LantavoJobItemModification.DeleteFromJobStore:
                            if (job.Queue == LantavoJobQueue.Stored)
                            {
                                _jobs.Remove(job);
                            }
                            break;
                    }
                    changes.Add(QueueChange(job.Queue));
                }
            }
            foreach (var change in changes)
            {
                Inform(change);
            }
        }

        public LantavoPendingJobsQueueStatus ServiceGetPendingJobsQueueStatus() => _pendingJobsQueueStatus;

        public void ServiceSetPendingJobsQueueStatusPaused(bool paused)
        {
            _pendingJobsQueueStatus = paused ? LantavoPendingJobsQueueStatus.Paused : LantavoPendingJobsQueueStatus.Playing;
            Inform(LantavoChanges.PendingJobsQueueStatus);
        }

        public void ServiceSetPendingJobsQueueStatusUrgentOnly(bool urgentJobsOnly)
        {
            _pendingJobsQueueStatus = urgentJobsOnly ? LantavoPendingJobsQueueStatus.UrgentOnly : LantavoPendingJobsQueueStatus.Playing;
            Inform(LantavoChanges.PendingJobsQueueStatus);
        }

        /// <summary>Releases the held jobs among the given ones that are secured with the token.</summary>
        public void ServiceReleasePendingJobsWithSecurityToken(string securityToken, IEnumerable<long> jobItemIds)
        {
            lock (_jobsLock)
            {
                foreach (var job in _jobs.Where(j => (jobItemIds ?? Enumerable.Empty<long>()).Contains(j.JobItem.Id) && j.JobItem.SecurePrintingToken == securityToken))
                {
                    Release(job);
                }
            }
            Inform(LantavoChanges.PendingJobs);
        }

        public void ServiceReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds)
        {
            ServiceModifyJobStatus(jobItemIds, LantavoJobItemModification.Release, Guid.Empty);
        }

        public LantavoJobQueueStatus ServiceGetJobQueueStatus(LantavoJobQueue queue)
        {
            lock (_jobsLock)
            {
                var jobs = _jobs.Where(j => j.Queue == queue).ToList();
                return new LantavoJobQueueStatus
                {
                    JobCount = jobs.Count,
                    UsedBytes = jobs.SelectMany(j => j.JobItem.JobFiles).Sum(f => f.FileDetail?.FileSizeInBytes ?? 0),
                };
            }
        }

        #endregion

        #region Templates

        public IEnumerable<LantavoJobTemplateSubset> ServiceGetUserTemplateSubsets()
        {
            lock (_templates)
            {
                return _templates.Values.Select(t => new LantavoJobTemplateSubset { Id = t.Id, DisplayName = t.DisplayName, JobType = t.JobType, UserSid = _templateOwners.TryGetValue(t.Id, out var owner) ? owner : null }).ToList();
            }
        }

        public LantavoJobTemplate ServiceGetTemplate(Guid templateId, bool createWorkingTemplate)
        {
            lock (_templates)
            {
                return _templates.TryGetValue(templateId, out var template) ? template : null;
            }
        }

        public LantavoJobTemplate ServiceGetDefaultTemplate(LantavoJobTypes jobType) => FindTemplate(Guid.Empty, jobType);

        /// <summary>
        /// Keeps the settings of the reference page (all pages for -1) as a template of one file.
        /// </summary>
        public Guid ServiceCreateTemplate(LantavoJobItem jobItem, int referencePageIndex, string displayName, string userSid, bool isPrivate)
        {
            var source = referencePageIndex >= 0 && referencePageIndex < jobItem.JobPages.Count ? jobItem.JobPages[referencePageIndex] : jobItem.JobPages.FirstOrDefault();
            var templateJob = CreateTemplateJob(jobItem.JobType);
            templateJob.CopyContentFrom(jobItem, LantavoCopyContentMode.WithoutJobPages, true);
            var templatePage = templateJob.JobFiles[0].JobPages[0];
            if (source != null)
            {
                templatePage.CopyContentFrom(source, LantavoCopyContentMode.Template);
            }
            var template = new LantavoJobTemplate { Id = Guid.NewGuid(), DisplayName = displayName, JobItem = templateJob };
            lock (_templates)
            {
                _templates[template.Id] = template;
                _templateOwners[template.Id] = isPrivate ? userSid : null;
            }
            Inform(LantavoChanges.JobTemplateChanged);
            return template.Id;
        }

        public bool ServiceUpdateTemplate(Guid templateId, LantavoJobItem templateJob)
        {
            lock (_templates)
            {
                if (!_templates.TryGetValue(templateId, out var template))
                {
                    return false;
                }
                template.JobItem = templateJob;
            }
            Inform(LantavoChanges.JobTemplateChanged);
            return true;
        }

        public void ServiceRetireWorkingTemplate(Guid templateId)
        {
        }

        public void ServiceDeleteTemplate(Guid templateId)
        {
            lock (_templates)
            {
                _templates.Remove(templateId);
                _templateOwners.Remove(templateId);
            }
            Inform(LantavoChanges.JobTemplateChanged);
        }

        public void ServiceRenameTemplate(Guid templateId, string newName)
        {
            lock (_templates)
            {
                if (_templates.TryGetValue(templateId, out var template))
                {
                    template.DisplayName = newName;
                }
            }
            Inform(LantavoChanges.JobTemplateChanged);
        }

        /// <summary>
        /// A private template belongs to the user authenticated on the calling connection (with
        /// none, it stays public); a public one belongs to nobody.
        /// </summary>
        public void ServiceSetTemplatePrivacy(Guid templateId, bool isPrivate)
        {
            _authenticatedUserSids.TryGetValue(_caller.Value?.ConnectionId ?? string.Empty, out var userSid);
            lock (_templates)
            {
                if (_templates.ContainsKey(templateId))
                {
                    _templateOwners[templateId] = isPrivate ? userSid : null;
                }
            }
            Inform(LantavoChanges.JobTemplateChanged);
        }

        #endregion

        #region File access

        /// <summary>
        /// A file the client offers: files the pool already holds (same fingerprint) need no
        /// transfer. Files for inspection become job files of the job the custom id names.
        /// </summary>
        public void ServiceInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
        {
            var interaction = new StandInInteraction
            {
                CustomId = customId,
                Category = interactionCategory,
                FileInfo = fileInfoBasic,
                DetectColor = fileDetectionOption?.DetectColor ?? false,
            };
            _interactions[interactionId] = interaction;
            var inPool = fileInfoBasic?.Fingerprint != null && _filePool.ContainsKey(fileInfoBasic.Fingerprint);
            if (IsInspection(interactionCategory))
            {
                var name = fileInfoBasic?.DisplayName ?? Path.GetFileName(fileInfoBasic?.FullPath ?? string.Empty);
                JobCallback(_caller.Value, nameof(ILantavoServiceCallback.ServiceCallbackHandleJobFileConstructed), interactionId, customId,
                    new LantavoJobFile { OriginalFileName = name, DisplayName = name });
            }
            JobCallback(_caller.Value, nameof(ILantavoServiceCallback.ServiceCallbackProcessFileInteractionReply), interactionId, customId, !inPool);
            if (inPool)
            {
                FinishIncomingFile(interactionId, interaction, fileInfoBasic.Fingerprint);
            }
        }

        public void ServiceBeginSaveFile(Guid interactionId)
        {
            Interaction(interactionId).Data = new MemoryStream();
        }

        public void ServiceSaveFilePackage(Guid interactionId, byte[] package)
        {
            var interaction = Interaction(interactionId);
            lock (interaction)
            {
                interaction.Data.Write(package, 0, package.Length);
            }
        }

        public void ServiceEndSaveFile(Guid interactionId)
        {
            var interaction = Interaction(interactionId);
            var data = interaction.Data.ToArray();
            var fingerprint = Convert.ToHexString(SHA256.HashData(data));
            _filePool.TryAdd(fingerprint, (data, Inspect(data, interaction.FileInfo, fingerprint, interaction.DetectColor)));
            FinishIncomingFile(interactionId, interaction, fingerprint);
        }

        public void ServiceCancelSaveFile(Guid interactionId)
        {
            _interactions.TryRemove(interactionId, out _);
        }

        /// <summary>
        /// The client's answer to a file the server offered: with a transfer wanted, the file goes
        /// out in packages.
        /// </summary>
        public void ServiceProcessFileInteractionReply(Guid interactionId, bool transferNeeded)
        {
            if (!_interactions.TryRemove(interactionId, out var interaction) || !transferNeeded || interaction.Outgoing == null)
            {
                return;
            }
            JobCallback(_caller.Value, nameof(ILantavoServiceCallback.ServiceCallbackBeginSaveFile), interactionId, interaction.CustomId);
            for (var offset = 0; offset < interaction.Outgoing.Length; offset += PackageSize)
            {
                var package = interaction.Outgoing.Skip(offset).Take(PackageSize).ToArray();
                JobCallback(_caller.Value, nameof(ILantavoServiceCallback.ServiceCallbackSaveFilePackage), interactionId, interaction.CustomId, package);
            }
            JobCallback(_caller.Value, nameof(ILantavoServiceCallback.ServiceCallbackEndSaveFile), interactionId, interaction.CustomId);
        }

        /// <summary>
        /// Sends the pooled files with the given fingerprints to the client; answers the
        /// fingerprints the pool does not hold when asked to check them (with
        /// transferOnlyIfNoUnavailable, nothing is sent then).
        /// </summary>
        public IEnumerable<string> ServiceRequestFileUpload(Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable)
        {
            var fingerprints = (fileFingerprints ?? Enumerable.Empty<string>()).ToList();
            var unavailable = checkFiles ? fingerprints.Where(f => !_filePool.ContainsKey(f)).ToList() : new List<string>();
            if (!(transferOnlyIfNoUnavailable && unavailable.Any()))
            {
                foreach (var fingerprint in fingerprints.Where(f => _filePool.ContainsKey(f)))
                {
                    var pooled = _filePool[fingerprint];
                    Offer(customId, uploadCategory, pooled.Detail.OriginalFileName, fingerprint, pooled.Data);
                }
            }
            return unavailable;
        }

        public bool ServiceRequestStandardPreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize)
        {
            var longSide = standardPreviewSize switch
            {
                LantavoStandardPreviewSize.Small => 64,
                LantavoStandardPreviewSize.Middle => 256,
                LantavoStandardPreviewSize.Large => 1024,
                _ => 0,
            };
            var page = PageSize(fileFingerprint, pageIndex);
            if (page == null || longSide == 0)
            {
                return false;
            }
            var scale = longSide / Math.Max(page.Width, page.Height);
            return OfferPreview(customId, $"{fileFingerprint}_{pageIndex}_{standardPreviewSize}.bmp", (int)Math.Round(page.Width * scale), (int)Math.Round(page.Height * scale));
        }

        public bool ServiceRequestCustomPreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, LantavoPixelSize previewSize)
        {
            return PageSize(fileFingerprint, pageIndex) != null && previewSize != null
                   && OfferPreview(customId, $"{fileFingerprint}_{pageIndex}_{previewSize.Width}x{previewSize.Height}.bmp", (int)previewSize.Width, (int)previewSize.Height);
        }

        /// <summary>
        /// Renders each tile (its rectangle of the page at the requested size) and sends it under
        /// its output file name.
        /// </summary>
        public bool ServiceRequestTilePreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer)
        {
            if (PageSize(fileFingerprint, pageIndex) == null || tiles == null || !tiles.Any())
            {
                return false;
            }
            foreach (var tile in tiles)
            {
                Offer(customId, LantavoInteractionCategory.Preview, tile.OutputFileName, null,
                    Bitmap((int)tile.Rectangle.Size.Width, (int)tile.Rectangle.Size.Height));
            }
            return true;
        }

        public void ServiceCancelPreviewCreation(IEnumerable<Guid> requestIds)
        {
            foreach (var entry in _interactions.Where(i => i.Value.Outgoing != null && i.Value.CustomId != null && (requestIds ?? Enumerable.Empty<Guid>()).Contains(i.Value.CustomId.Value)).ToList())
            {
                _interactions.TryRemove(entry.Key, out _);
            }
        }

        public void ServiceCancelFileSizeDetections(IEnumerable<string> fileIdentifiers)
        {
        }

        #endregion

        #region Print service

        public void ServiceUpdateJobObjectProgress(long jobObjectId, double progress)
        {
            JobObjectProgress[jobObjectId] = progress;
        }

        public void ServiceUpdateJobObjectStatus(IEnumerable<Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>> statusChanges)
        {
            JobObjectStatusReports.Enqueue((statusChanges ?? Enumerable.Empty<Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>>()).ToList());
        }

        public void ServiceUpdateJobObjectCostTrackingData(long jobObjectId, LantavoCostTrackingData costTrackingData)
        {
            JobObjectCosts[jobObjectId] = costTrackingData;
        }

        public void ServiceNotifyPrinterIdle(long printerId)
        {
            IdlePrinters.Enqueue(printerId);
        }

        /// <summary>A printer the print service detected is added and handed back to the print service.</summary>
        public void ServiceInformServerOnDetectedPrinter(string detectePrinter)
        {
            var printer = new LantavoInstalledPrinter { DisplayName = detectePrinter, IsAvailable = true };
            lock (_printers)
            {
                printer.Id = ++_lastPrinterId;
                _printers[printer.Id] = printer;
            }
            JobCallback(_caller.Value, nameof(ILantavoServiceCallback.OnServiceAddPrinter), new LantavoPrinterChangedEventArgs(printer));
        }

        /// <summary>The state the print service reports is kept with the printer, and the printer handed back updated.</summary>
        public void ServiceUpdatePrinterStateInfo(LantavoPrinterStateInfo printerStateInfo, long printerId)
        {
            LantavoInstalledPrinter printer;
            lock (_printers)
            {
                if (!_printers.TryGetValue(printerId, out printer))
                {
                    throw new ArgumentException($"No printer {printerId}.", nameof(printerId));
                }
                printer.PrinterStateInfo = printerStateInfo;
            }
            JobCallback(_caller.Value, nameof(ILantavoServiceCallback.OnServiceUpdatePrinter), new LantavoPrinterChangedEventArgs(printer));
        }

        /// <summary>The server removes a printer and tells the print services.</summary>
        public void DeletePrinter(long printerId)
        {
            lock (_printers)
            {
                _printers.Remove(printerId);
            }
            JobPush(nameof(ILantavoServiceCallback.OnServiceDeletePrinter), new LantavoPrinterDeletedEventArgs(printerId));
        }

        /// <summary>The server hands a print set to the print services.</summary>
        public void SubmitPrintSet(LantavoPrintSet printSet)
        {
            JobPush(nameof(ILantavoServiceCallback.OnServiceSubmitPrintSet), new LantavoPrintSetReceivedEventArgs(printSet));
        }

        /// <summary>The server interrupts a print job on the print services.</summary>
        public void InterruptPrintJob(long printJobId, LantavoCancelType cancelType)
        {
            JobPush(nameof(ILantavoServiceCallback.OnServiceInterruptPrintJobProcessing), new LantavoPrintJobInterruptedEventArgs(printJobId, cancelType));
        }

        #endregion

        #region Helpers

        private sealed class StandInJob
        {
            public LantavoJobItem JobItem;
            public LantavoJobQueue Queue;
            public bool Held;
            public Guid TemplateId;
            public DateTime? FinishedAt;
        }

        private sealed class StandInInteraction
        {
            public Guid? CustomId;
            public LantavoInteractionCategory Category;
            public LantavoFileInfoBasic FileInfo;
            public bool DetectColor;
            public MemoryStream Data = new MemoryStream();
            public byte[] Outgoing;
        }

        private LantavoClientTypes CallerClientType()
        {
            return _loggedOn.TryGetValue(_caller.Value?.ConnectionId ?? string.Empty, out var client) ? client.ClientType : LantavoClientTypes.None;
        }

        private StandInInteraction Interaction(Guid interactionId)
        {
            return _interactions.TryGetValue(interactionId, out var interaction)
                ? interaction
                : throw new ArgumentException($"No file interaction {interactionId}.", nameof(interactionId));
        }

        private static bool IsInspection(LantavoInteractionCategory category)
        {
            return category == LantavoInteractionCategory.FileInspection || category == LantavoInteractionCategory.FileExtendedInspection || IsClientInspection(category);
        }

        /// <summary>Hands the inspected file to the job it was added to.</summary>
        private void FinishIncomingFile(Guid interactionId, StandInInteraction interaction, string fingerprint)
        {
            if (RequestClientDetection(interactionId, interaction, fingerprint))
            {
                return;
            }
            if (!IsInspection(interaction.Category))
            {
                _interactions.TryRemove(interactionId, out _);
                return;
            }
            _interactions.TryRemove(interactionId, out _);
            var detail = _filePool[fingerprint].Detail;
            var jobFile = new LantavoJobFile
            {
                OriginalFileName = detail.OriginalFileName,
                DisplayName = interaction.FileInfo?.DisplayName ?? detail.OriginalFileName,
                FileFingerprint = fingerprint,
                FileDetail = detail,
            };
            foreach (var pageDetail in detail.PageDetails)
            {
                jobFile.JobPages.Add(NewJobPage(pageDetail));
            }
            JobCallback(_caller.Value, nameof(ILantavoServiceCallback.ServiceCallbackHandleFileDetailFinished), interactionId, interaction.CustomId, jobFile);
        }

        /// <summary>
        /// Pages of a PDF file with the size of their media box; the pages of any other file as
        /// the stand-in worker reads them (PostScript page structure, PPM/PGM/BMP).
        /// </summary>
        private static LantavoFileDetail Inspect(byte[] data, ILantavoFileInfoBasic fileInfo, string fingerprint, bool detectColor)
        {
            var name = fileInfo?.DisplayName ?? Path.GetFileName(fileInfo?.FullPath ?? string.Empty);
            var text = Encoding.Latin1.GetString(data);
            var isPdf = text.StartsWith("%PDF", StringComparison.Ordinal);
            var pageCount = isPdf ? Math.Max(1, PdfPage.Matches(text).Count) : 0;
            var boxes = isPdf ? PdfMediaBox.Matches(text).Select(m => m).ToList() : new List<Match>();
            var detail = new LantavoFileDetail
            {
                OriginalFileName = name,
                FileFingerprint = fingerprint,
                FileType = isPdf ? LantavoFileType.Pdf : LantavoFileType.Independent,
                FileSizeInBytes = data.Length,
                TotalNumberOfPages = pageCount,
                PageDetails = new List<LantavoPageDetail>(),
            };
            if (!isPdf)
            {
                ReadPages(data, detail, detectColor);
            }
            for (var i = 0; i < pageCount; i++)
            {
                var size = new LantavoMillimeterSize(210, 297);
                // A page without its own media box takes the last one given before it (inherited from the page tree).
                var box = boxes.Count == 0 ? null : boxes[Math.Min(i + Math.Max(0, boxes.Count - pageCount), boxes.Count - 1)];
                if (box != null)
                {
                    double Point(int group) => double.Parse(box.Groups[group].Value, CultureInfo.InvariantCulture);
                    size = new LantavoMillimeterSize(Math.Round((Point(3) - Point(1)) * 25.4 / 72, 1), Math.Round((Point(4) - Point(2)) * 25.4 / 72, 1));
                }
                detail.PageDetails.Add(new LantavoPageDetail
                {
                    PageIndex = i,
                    Title = $"{name} {i + 1}",
                    Size = size,
                    InkedArea = new LantavoMillimeterRectangle(0, 0, size.Width, size.Height),
                });
            }
            return detail;
        }

        /// <summary>
        /// Reads the pages with the stand-in worker's code; a file it cannot read keeps no pages
        /// (its type stays independent).
        /// </summary>
        private static void ReadPages(byte[] data, LantavoFileDetail detail, bool detectColor)
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, data);
                detail.PageDetails = LantavoStandInPageDetection.DetectPages(path, detectColor, out var fileType);
                detail.FileType = fileType;
                detail.TotalNumberOfPages = detail.PageDetails.Count;
            }
            catch (Exception exception)
            {
                Console.WriteLine($"File '{detail.OriginalFileName}' cannot be read: {exception.Message}");
            }
            finally
            {
                File.Delete(path);
            }
        }

        private LantavoMillimeterSize PageSize(string fileFingerprint, int pageIndex)
        {
            return fileFingerprint != null && _filePool.TryGetValue(fileFingerprint, out var pooled)
                ? pooled.Detail.PageDetails.FirstOrDefault(p => p.PageIndex == pageIndex)?.Size
                : null;
        }

        private bool OfferPreview(Guid? customId, string name, int width, int height)
        {
            Offer(customId, LantavoInteractionCategory.Preview, name, null, Bitmap(Math.Max(1, width), Math.Max(1, height)));
            return true;
        }

        /// <summary>Offers a file to the calling client; it is sent once the client wants it.</summary>
        private void Offer(Guid? customId, LantavoInteractionCategory category, string name, string fingerprint, byte[] data)
        {
            var interactionId = Guid.NewGuid();
            var fileInfo = new LantavoFileInfoBasic(0, name, data.Length, DateTime.Now, Path.GetFileName(name)) { Fingerprint = fingerprint };
            _interactions[interactionId] = new StandInInteraction { CustomId = customId, Category = category, FileInfo = fileInfo, Outgoing = data };
            JobCallback(_caller.Value, nameof(ILantavoServiceCallback.ServiceCallbackInitiateFileInteraction), interactionId, customId, category, fileInfo, null);
        }

        /// <summary>A white 24-bit bitmap of the given size: the page as the stand-in renders it.</summary>
        private static byte[] Bitmap(int width, int height)
        {
            var stride = (width * 3 + 3) & ~3;
            var pixels = stride * height;
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            writer.Write(54 + pixels);
            writer.Write(0);
            writer.Write(54);
            writer.Write(40);
            writer.Write(width);
            writer.Write(height);
            writer.Write((short)1);
            writer.Write((short)24);
            writer.Write(0);
            writer.Write(pixels);
            writer.Write(2835);
            writer.Write(2835);
            writer.Write(0);
            writer.Write(0);
            writer.Write(Enumerable.Repeat((byte)0xFF, pixels).ToArray());
            writer.Flush();
            return stream.ToArray();
        }

        private LantavoJobTemplate FindTemplate(Guid templateId, LantavoJobTypes jobType)
        {
            lock (_templates)
            {
                if (templateId != Guid.Empty && _templates.TryGetValue(templateId, out var template))
                {
                    return template;
                }
                // The general template of a job type is made the first time it is asked for.
                template = _templates.Values.FirstOrDefault(t => !_templateOwners.ContainsKey(t.Id) && t.DisplayName == GeneralTemplateName(jobType));
                if (template == null)
                {
                    template = new LantavoJobTemplate { Id = Guid.NewGuid(), DisplayName = GeneralTemplateName(jobType), JobItem = CreateTemplateJob(jobType) };
                    _templates[template.Id] = template;
                }
                return template;
            }
        }

        private static string GeneralTemplateName(LantavoJobTypes jobType) => $"General ({jobType})";

        /// <summary>A page of a new job for the page detail, with one new area.</summary>
        private static LantavoJobPage NewJobPage(LantavoPageDetail pageDetail)
        {
            var jobPage = new LantavoJobPage { PageIndex = pageDetail.PageIndex, Title = pageDetail.Title };
            jobPage.JobAreas.Add(NewJobArea());
            return jobPage;
        }

        /// <summary>An area with the print quality settings and filter chains of a new job.</summary>
        private static LantavoJobArea NewJobArea()
        {
            var printQualitySetting = new LantavoPrintQualitySetting();
            printQualitySetting.CreateFilters();
            return new LantavoJobArea { PrintQualitySetting = printQualitySetting };
        }

        /// <summary>A template is a job of one file with one page of one area that holds the settings.</summary>
        private static LantavoJobItem CreateTemplateJob(LantavoJobTypes jobType)
        {
            var jobPage = new LantavoJobPage();
            jobPage.JobAreas.Add(NewJobArea());
            var jobFile = new LantavoJobFile();
            jobFile.JobPages.Add(jobPage);
            var templateJob = new LantavoJobItem { JobType = jobType, CreationTime = DateTime.Now, AccountingSetting = new LantavoAccountingSetting() };
            templateJob.JobFiles.Add(jobFile);
            return templateJob;
        }

        private void SendJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem, LantavoJobTemplate template, bool createWorkingTemplate)
        {
            JobCallback(_caller.Value, nameof(ILantavoServiceCallback.ServiceCallbackHandleJobItemResult), result, customId, jobItem,
                template.Id, createWorkingTemplate ? Clone(template.JobItem) : null);
        }

        private StandInJob FindJob(long jobItemId)
        {
            lock (_jobsLock)
            {
                return _jobs.FirstOrDefault(j => j.JobItem.Id == jobItemId);
            }
        }

        private static LantavoJobItemResult CheckAccess(StandInJob job, string securityToken)
        {
            if (job == null)
            {
                return LantavoJobItemResult.Error;
            }
            return !string.IsNullOrEmpty(job.JobItem.SecurePrintingToken) && job.JobItem.SecurePrintingToken != securityToken
                ? LantavoJobItemResult.InvalidSecurityToken
                : LantavoJobItemResult.None;
        }

        private static bool IsPrinted(LantavoJobObject jobObject) => jobObject.Status.HasFlag(LantavoProcessingStatuses.PrintComplete);

        private static void Release(StandInJob job)
        {
            job.Held = false;
            if (job.Queue == LantavoJobQueue.Stored)
            {
                job.Queue = LantavoJobQueue.Pending;
            }
        }

        private static LantavoChanges QueueChange(LantavoJobQueue queue)
        {
            return queue switch
            {
                LantavoJobQueue.Finished => LantavoChanges.FinishedJobs,
                LantavoJobQueue.Stored => LantavoChanges.StoredJobs,
                _ => LantavoChanges.PendingJobs,
            };
        }

        /// <summary>The job as the monitors list it: its files and pages, each page with the state of the job.</summary>
        private static LantavoJobItemSubset ToSubset(StandInJob job)
        {
            var status = job.Queue == LantavoJobQueue.Finished ? LantavoProcessingStatuses.PrintComplete
                : job.Held ? LantavoProcessingStatuses.Paused
                : job.Queue == LantavoJobQueue.Stored ? LantavoProcessingStatuses.Ready
                : LantavoProcessingStatuses.Waiting;
            var jobItem = job.JobItem;
            var subset = new LantavoJobItemSubset
            {
                Id = jobItem.Id,
                JobKey = jobItem.JobKey,
                JobType = jobItem.JobType,
                JobTitle = jobItem.JobTitle,
                JobOwner = jobItem.JobOwner,
                DisplayName = jobItem.JobTitle,
                SecurePrintingMode = jobItem.SecurePrintingMode,
                SetCount = jobItem.SetCount,
                CreationTime = jobItem.CreationTime,
                FinishedAt = job.FinishedAt,
            };
            foreach (var jobFile in jobItem.JobFiles)
            {
                var fileSubset = new LantavoJobFileSubset { DisplayName = jobFile.DisplayName, OriginalFileName = jobFile.OriginalFileName };
                foreach (var jobPage in jobFile.JobPages)
                {
                    var panel = new LantavoJobPanelSubset();
                    panel.JobObjectSubsets.Add(new LantavoJobObjectSubset { Status = status });
                    var area = new LantavoJobAreaSubset();
                    area.JobPanelSubsets.Add(panel);
                    var pageSubset = new LantavoJobPageSubset { PageIndex = jobPage.PageIndex, DisplayName = jobPage.Title };
                    pageSubset.JobAreaSubsets.Add(area);
                    fileSubset.JobPageSubsets.Add(pageSubset);
                }
                subset.JobFileSubsets.Add(fileSubset);
            }
            return subset;
        }

        private static T Clone<T>(T value)
        {
            return value == null ? default : (T)LantavoServiceDispatcher.Deserialize(LantavoServiceDispatcher.Serialize(value, typeof(T)), typeof(T));
        }

        private void Inform(LantavoChanges change)
        {
            PushToAll?.Invoke(nameof(ILantavoServiceCallback.ServiceInformChanges), new object[] { LantavoServiceDispatcher.Serialize(change, typeof(LantavoChanges)) });
        }

        private static object[] CallbackArgs(string methodName, object[] args)
        {
            var parameters = typeof(ILantavoServiceCallback).GetMethod(methodName).GetParameters();
            return parameters.Select((p, i) => (object)LantavoServiceDispatcher.Serialize(args[i], p.ParameterType)).ToArray();
        }

        /// <summary>
        /// Calls the client back while the current call runs (the hub's caller is gone once it
        /// has answered); the client receives the callbacks in the order they are made.
        /// </summary>
        private static void JobCallback(LantavoCaller caller, string methodName, params object[] args)
        {
            if (caller == null)
            {
                throw new InvalidOperationException($"{methodName}: no client to call back.");
            }
            caller.Callback(methodName, CallbackArgs(methodName, args)).GetAwaiter().GetResult();
        }

        private void JobPush(string methodName, params object[] args)
        {
            PushToAll?.Invoke(methodName, CallbackArgs(methodName, args));
        }

        #endregion
    }
}
