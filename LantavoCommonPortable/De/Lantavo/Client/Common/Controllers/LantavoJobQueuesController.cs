/*
 * Keeps client-side copies of the server's pending, finished and stored job queues, plus the
 * pending-queue status and the stored-queue status, and forwards queue commands (pause,
 * urgent-only, move, modify, release) to the server through the communication context. Reads go
 * through four task execution helpers, each wrapping one refresh worker, and the constructor hands
 * them to the base class keyed by change kind. Each jobs refresh first waits until the target
 * controller reports a host printer, then fetches the queue if logged on and attaches providers.
 * It then merges the result into the bound collection on the dispatcher and refreshes unitary
 * properties across the whole job hierarchy. A media-info change re-runs that unitary refresh on
 * all three collections.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace De.Lantavo.Client.Common.Controllers
{
    public sealed class LantavoJobQueuesController : LantavoController, ILantavoJobQueuesController
    {
        /// <summary>
        /// Property names passed to OnPropertyChanged; of these, only the pending-queue status one
        /// is raised in this class, from its own setter.
        /// </summary>
        public const string PendingJobsQueueStatusPropertyName = "PendingJobsQueueStatus";
        public const string PendingJobsPropertyName = "PendingJobs";
        public const string FinishedJobsPropertyName = "FinishedJobs";
        public const string StoredJobsPropertyName = "StoredJobs";
        public const string StoredJobQueueStatusPropertyName = "StoredJobQueueStatus";

        private readonly ILantavoMediaInfoController _mediaInfoController;

        /// <summary>
        /// One helper per refresh worker; each is built in the constructor with SetWorker and
        /// registered under its LantavoChanges key.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdatePendingJobsQueueStatus;
        private readonly LantavoTaskExecutionHelper _executorUpdatePendingJobs;
        private readonly LantavoTaskExecutionHelper _executorUpdateFinishedJobs;
        private readonly LantavoTaskExecutionHelper _executorUpdateStoredJobs;

        /// <summary>
        /// Set once a host printer is known; every jobs refresh blocks on it before fetching. It is
        /// never reset, so after the first set all later waits return at once.
        /// </summary>
        private readonly ManualResetEventSlim _waitForTargets;

        private readonly ILantavoTargetController _targetController;

        private readonly ILantavoProviders _providers;
        private LantavoPendingJobsQueueStatus _pendingJobsQueueStatus;
        
        private bool _disposed;

        public LantavoPendingJobsQueueStatus PendingJobsQueueStatus
        {
            get { return _pendingJobsQueueStatus; }
            // Raises the change notification only when the value really differs, so repeated
            // refreshes with the same status stay silent.
            private set
            {
                if (value != _pendingJobsQueueStatus)
                {
                    _pendingJobsQueueStatus = value;
                    OnPropertyChanged(PendingJobsQueueStatusPropertyName);
                }
            }
        }

        public ObservableCollection<LantavoJobItemSubset> PendingJobs { get; }
        public ObservableCollection<LantavoJobItemSubset> FinishedJobs { get; }
        public ObservableCollection<LantavoJobItemSubset> StoredJobs { get; }
        public LantavoJobQueueStatus StoredJobQueueStatus { get; }

        public LantavoJobQueuesController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoMediaInfoController mediaInfoController, ILantavoTargetController targetController, ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController)
        {
            _mediaInfoController = mediaInfoController ?? throw new ArgumentNullException(nameof(mediaInfoController));
            // Subscribed before the collections below exist, so the handler relies on no
            // media-info event arriving during construction.
            _mediaInfoController.MediaInfoSubsetsForTargetChanged += MediaInfoController_MediaInfoSubsetsForTargetChanged;
            _targetController = targetController ?? throw new ArgumentNullException(nameof(targetController));
            _providers = providers ?? throw new ArgumentNullException(nameof(providers));
            _pendingJobsQueueStatus = LantavoPendingJobsQueueStatus.None;
            PendingJobs = new ObservableCollection<LantavoJobItemSubset>();
            FinishedJobs = new ObservableCollection<LantavoJobItemSubset>();
            StoredJobs = new ObservableCollection<LantavoJobItemSubset>();
            _waitForTargets = new ManualResetEventSlim();

            StoredJobQueueStatus = new LantavoJobQueueStatus();

            _executorUpdatePendingJobsQueueStatus = new LantavoTaskExecutionHelper("JobQueuesController-UpdatePendingJobsQueueStatus").SetWorker(UpdatePendingJobsQueueStatusViaExecutionHelperAsync);
            _executorUpdatePendingJobs = new LantavoTaskExecutionHelper("JobQueuesController-UpdatePendingJobs").SetWorker(UpdatePendingJobsViaExecutionHelperAsync);
            _executorUpdateFinishedJobs = new LantavoTaskExecutionHelper("JobQueuesController-UpdateFinishedJobs").SetWorker(UpdateFinishedJobsViaExecutionHelperAsync);
            _executorUpdateStoredJobs = new LantavoTaskExecutionHelper("JobQueuesController-UpdateUpdateStoredJobs").SetWorker(UpdateStoredJobsViaExecutionHelperAsync);

            // Subscribing before calling TestForTargets means a printer that appears later is
            // still caught, while one that already exists sets the wait event right away and
            // removes this subscription again.
            _targetController.HostPrinterChanged += TargetController_HostPrinterChanged;
            TestForTargets();

            // Maps each change kind to the executor that refreshes the matching data; the
            // pending-queue status, the three job lists and the stored-queue status (inside the
            // stored-jobs worker) are all refreshed through these.
            FinalizeConstructor(null, new ChangeDictionary
            {
                { LantavoChanges.PendingJobsQueueStatus, _executorUpdatePendingJobsQueueStatus },
                { LantavoChanges.PendingJobs, _executorUpdatePendingJobs },
                { LantavoChanges.StoredJobs, _executorUpdateStoredJobs },
                { LantavoChanges.FinishedJobs, _executorUpdateFinishedJobs }
            });
        }

// ####### PendingJobsQueueStatus #######
        public void SetPendingJobsQueueStatusPaused(bool paused)
        {
            CommunicationContext.Execute(service => service.ServiceSetPendingJobsQueueStatusPaused(paused), "service.ServiceSetPendingJobsQueueStatusPaused(paused)", nameof(SetPendingJobsQueueStatusPaused));
        }

        public void SetPendingJobsQueueStatusUrgentOnly(bool urgentJobsOnly)
        {
            CommunicationContext.Execute(service => service.ServiceSetPendingJobsQueueStatusUrgentOnly(urgentJobsOnly), "service.ServiceSetPendingJobsQueueStatusUrgentOnly(urgentJobsOnly)", nameof(SetPendingJobsQueueStatusUrgentOnly));
        }
// ####### Jobs #######

        public void MovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative)
        {
            // value is passed to the server together with moveRelative, which decides whether it
            // is read as an offset or as a target position.
            CommunicationContext.Execute(service => service.ServiceMovePendingJobs(jobItemIds, value, moveRelative), "service.ServiceMovePendingJobs(jobItemIds, value, moveRelative)", nameof(MovePendingJobs));
        }

        public void ReversePendingJobsOrder()
        {
            // The snapshot taken with ToArray keeps the loop stable even if PendingJobs changes
            // during the calls. The first job is skipped because moving it to the front would
            // change nothing. If position 0 non-relative means the front, [A,B,C] becomes [B,A,C]
            // after B, then [C,B,A] after C.
            var jobs = PendingJobs.Skip(1).ToArray();
            foreach (var job in jobs)
            {
                CommunicationContext.Execute(service => service.ServiceMovePendingJobs(new[] { job.Id }, 0, false), "service.ServiceMovePendingJobs(new Int64[] { job.Id }, 0, false)", nameof(ReversePendingJobsOrder));
            }
        }

        public void ModifyJobs(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, Guid authenticationToken)
        {
            // A null id list returns without contacting the server; an empty one is still sent.
            if (jobItemIds == null) return;
            CommunicationContext.Execute(service => service.ServiceModifyJobStatus(jobItemIds, modification, authenticationToken), "service.ServiceModifyJobStatus(jobItemIds, modification, authenticationToken)", nameof(ModifyJobs));
        }

        public LantavoJobItemSubset GetJobItemSubset(long id)
        {
            // A job already present in the local pending list is returned as that same instance,
            // so no server call is made for it.
            var pendingJob = PendingJobs.FirstOrDefault(x => x.Id == id);
            if(pendingJob == null)
                return CommunicationContext.Execute(service =>
                {
                    LantavoJobItemSubset itemSubset = service.ServiceGetJobItemSubset(id);
                    if (_providers != null)
                    {
                        // Only objects fetched from the server get providers and manual
                        // initialization here; pending jobs returned from the local list already
                        // went through that during refresh.
                        itemSubset.SetProvidersRecursively(_providers);
                        itemSubset.InitializeManuallyRecursively();
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Providers are not set!");
                    }
                    return itemSubset;
                }, "service.ServiceGetJobItemSubset(id)", nameof(GetJobItemSubset));

            return pendingJob;
        }

        public void ReleasePendingJobsWithSecurityToken(string securityToken, IEnumerable<long> jobItemIds)
        {
            CommunicationContext.Execute(service => service.ServiceReleasePendingJobsWithSecurityToken(securityToken, jobItemIds), "service.ServiceReleasePendingJobsWithSecurityToken(securityToken, jobItemIds)", nameof(ReleasePendingJobsWithSecurityToken));
        }

        public void ReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds)
        {
            CommunicationContext.Execute(service => service.ServiceReleaseJobHoldWithWastage(jobItemIds), "service.ServiceReleaseJobHoldWithWastage(jobItemIds)", nameof(ReleaseJobHoldWithWastage));
        }

        #region Private methods

        #region Execution helpers

        private async Task UpdatePendingJobsQueueStatusViaExecutionHelperAsync()
        {
            // When logged off, no request is made and the status falls back to None, which the
            // setter publishes like any other change.
            var latestPendingJobsQueueStatus = ConnectionController.IsLoggedOn ? await GetLatestPendingJobsQueueStatusAsync().ConfigureAwait(false) : LantavoPendingJobsQueueStatus.None;
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() => PendingJobsQueueStatus = latestPendingJobsQueueStatus).ConfigureAwait(false);
        }

        private Task UpdatePendingJobsViaExecutionHelperAsync()
        {
            // Pending and finished jobs have no separate queue status, so both status arguments
            // are null and the status step at the end is skipped.
            return UpdateJobsViaExecutionHelperAsync(PendingJobs, GetLatestPendingJobsAsync, null, null);
        }

        private Task UpdateFinishedJobsViaExecutionHelperAsync()
        {
            return UpdateJobsViaExecutionHelperAsync(FinishedJobs, GetLatestFinishedJobsAsync, null, null);
        }

        private Task UpdateStoredJobsViaExecutionHelperAsync()
        {
            return UpdateJobsViaExecutionHelperAsync(StoredJobs, GetLatestStoredJobsAsync, StoredJobQueueStatus, GetStoredJobQueueStatusAsync);
        }

        /// <summary>
        /// Shared refresh path for all three job lists. It waits for a target unless offline,
        /// fetches or defaults to empty, and prepares the new objects. It then merges into
        /// currentJobs on the dispatcher, refreshes the merged objects, and finally merges the
        /// queue status when both status arguments are given.
        /// </summary>
        private async Task UpdateJobsViaExecutionHelperAsync(ObservableCollection<LantavoJobItemSubset> currentJobs, Func<Task<IEnumerable<LantavoJobItemSubset>>> getLatestJobsAsync, LantavoJobQueueStatus queueStatus, Func<Task<LantavoJobQueueStatus>> getLatestQueueStatusAsync)
        {
            // Don't update jobs/media infos if browser is offline
            if (!LantavoNewToolsPortable.IsOfflineWithoutPrint(ServerType))
            {
                // wait for Printer and all media
                await Task.Run(() =>
                    {
                        // -1 means no time limit, so the loop below only ends once the wait event
                        // is set.
                        const int maxTimeToWaitMsec = -1;
                        var firstWait = DateTime.Now;
                        // Despite its name, printerNull is true when the wait succeeded, that is,
                        // when a host printer has been seen.
                        var printerNull = _waitForTargets.Wait(100);
                        var passedTime = (DateTime.Now - firstWait).TotalMilliseconds;
                        var i = 0;
                        while (!printerNull && (maxTimeToWaitMsec == -1 || passedTime < maxTimeToWaitMsec))
                        {
                            // Polls the target controller each second as well, so a printer that
                            // arrived without raising the event is still detected.
                            TestForTargets();
                            printerNull = _waitForTargets.Wait(1000);

                            // passedTime is updated only during the first 45 iterations, so the
                            // elapsed time written to the trace counts at most those passes.
                            if (i < 45)
                            {
                                passedTime = (DateTime.Now - firstWait).TotalMilliseconds;
                                i++;
                            }

                        }

                        if (!printerNull)
                        {
                            LantavoTracer.TraceError("unsuccessfully waiting for targets: {0} seconds   =>   shutting down application", passedTime / 1000);
                        }
                    }).ConfigureAwait(false);
            }
            // Get the latest LantavoJobItemSubsets
            var getLatest = ConnectionController.IsLoggedOn;

            // Get latest jobs
            var latestJobs = getLatest ? await getLatestJobsAsync() : null;
            // A failed or skipped fetch yields null, and the empty array keeps UpdateFrom and the
            // loops below working on a non-null source, so a logged-off refresh reconciles the
            // collection against no jobs.
            latestJobs = latestJobs ?? Array.Empty<LantavoJobItemSubset>();

            // Do NOT refresh UnitaryProperties in this loop while updating job item subsets, because this will cause order problems within this loop's calculations!
            foreach (var job in latestJobs)
            {
                // Done for every job, whether or not GetLatestJobsAsync already attached
                // providers, so the merge below always sees initialized objects.
                job.SetProvidersRecursively(_providers);
                job.InitializeManuallyRecursively();
            }

            // Refreshes the incoming objects before the merge, so values copied into existing
            // items by UpdaterIfNecessary are already computed.
            RefreshUnitaryProperties(latestJobs);

            // Items are matched by IdComparer, and the merge runs on the dispatcher because
            // currentJobs is an ObservableCollection that may be bound to the UI.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() => LantavoNewToolsPortable.UpdateFrom(currentJobs, latestJobs, LantavoJobItemSubset.IdComparer, LantavoJobItemSubset.UpdaterIfNecessary)).ConfigureAwait(true);

            // Refresh UnitaryProperties of current jobs
            // NOTE: If this is done too early it may happen that child objects won't be updated correctly.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() => RefreshUnitaryProperties(currentJobs)).ConfigureAwait(true);

            if (getLatestQueueStatusAsync != null && queueStatus != null)
            {
                // Uses the same logged-on flag as the jobs fetch, so jobs and status come from the
                // same login state; a null result becomes a fresh default status before Merge.
                var latestQueueStatus = getLatest ? await getLatestQueueStatusAsync() : null;
                latestQueueStatus = latestQueueStatus ?? new LantavoJobQueueStatus();
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() => queueStatus.Merge(latestQueueStatus)).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Walks item, file, page, area, panel and object in depth-first order and initializes and
        /// refreshes each node after its children. A parent's refresh therefore sees refreshed
        /// children. Example: one item with one file that has no pages logs a warning naming
        /// LantavoJobFileSubset, then refreshes the file, then the item.
        /// </summary>
        public static void RefreshUnitaryProperties(IEnumerable<LantavoJobItemSubset> currentJobs)
        {
            if (currentJobs != null)
            {
                // type follows the deepest level reached, so warnings and a caught exception name
                // the kind of node being processed at that point.
                Type type = typeof(LantavoJobQueuesController);
                try
                {
                    foreach (var jobItem in currentJobs)
                    {
                        type = typeof(LantavoJobItemSubset);
                        if (jobItem is { JobFileSubsets: not null })
                        {
                            // The child lists are cast to Collection<T>; a list of another type
                            // throws InvalidCastException, which the catch below logs.
                            foreach (var jobFile in (Collection<LantavoJobFileSubset>)jobItem.JobFileSubsets)
                            {
                                type = typeof(LantavoJobFileSubset);
                                if (jobFile is { JobPageSubsets: not null })
                                {
                                    foreach (var jobPage in (Collection<LantavoJobPageSubset>)jobFile.JobPageSubsets)
                                    {
                                        type = typeof(LantavoJobPageSubset);
                                        if (jobPage is { JobAreaSubsets: not null })
                                        {
                                            foreach (var jobArea in (Collection<LantavoJobAreaSubset>)jobPage.JobAreaSubsets)
                                            {
                                                type = typeof(LantavoJobAreaSubset);
                                                if (jobArea is { JobPanelSubsets: not null })
                                                {
                                                    foreach (var jobPanel in (Collection<LantavoJobPanelSubset>)jobArea.JobPanelSubsets)
                                                    {
                                                        type = typeof(LantavoJobPanelSubset);
                                                        if (jobPanel is { JobObjectSubsets: not null })
                                                        {
                                                            foreach (var jobObject in (Collection<LantavoJobObjectSubset>)jobPanel.JobObjectSubsets)
                                                            {
                                                                type = typeof(LantavoJobObjectSubset);
                                                                jobObject.InitializeUnitaryProperties();
                                                                jobObject.RefreshUnitaryProperties();
                                                            }
                                                        }
                                                        else
                                                            LantavoTracer.TraceWarning("{0} is null or has no valid children to refresh unitary properties on.", type.Name);
                                                        jobPanel.InitializeUnitaryProperties();
                                                        jobPanel.RefreshUnitaryProperties();
                                                    }
                                                }
                                                else
                                                    LantavoTracer.TraceWarning("{0} is null or has no valid children to refresh unitary properties on.", type.Name);
                                                jobArea.InitializeUnitaryProperties();
                                                jobArea.RefreshUnitaryProperties();
                                            }
                                        }
                                        else
                                            LantavoTracer.TraceWarning("{0} is null or has no valid children to refresh unitary properties on.", type.Name);
                                        jobPage.InitializeUnitaryProperties();
                                        jobPage.RefreshUnitaryProperties();
                                    }
                                }
                                else
                                    LantavoTracer.TraceWarning("{0} is null or has no valid children to refresh unitary properties on.", type.Name);
                                jobFile.InitializeUnitaryProperties();
                                jobFile.RefreshUnitaryProperties();
                            }
                        }
                        else
                            LantavoTracer.TraceWarning("{0} is null or has no valid children to refresh unitary properties on.", type.Name);
                        jobItem.InitializeUnitaryProperties();
                        jobItem.RefreshUnitaryProperties();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the walk for all remaining jobs, and it is only logged,
                    // not rethrown.
                    LantavoTracer.TraceException(ex, type.Name);
                }
            }
        }
        #endregion

        #region Server communication

        private Task<LantavoPendingJobsQueueStatus> GetLatestPendingJobsQueueStatusAsync()
        {
            // The catch only covers exceptions thrown while starting the call; a task that faults
            // later still propagates to the awaiting caller.
            try { return CommunicationContext.ExecuteAsync(service => service.ServiceGetPendingJobsQueueStatus(), "service.ServiceGetPendingJobsQueueStatus()", nameof(GetLatestPendingJobsQueueStatusAsync)); }
            catch (Exception) { return LantavoTaskExtensions.CreateCompletedTask(LantavoPendingJobsQueueStatus.None); }
        }

        private Task<IEnumerable<LantavoJobItemSubset>> GetLatestPendingJobsAsync()
        {
            return GetLatestJobsAsync(LantavoJobQueue.PendingJobs);
        }

        private Task<IEnumerable<LantavoJobItemSubset>> GetLatestFinishedJobsAsync()
        {
            return GetLatestJobsAsync(LantavoJobQueue.FinishedJobs);
        }

        private Task<IEnumerable<LantavoJobItemSubset>> GetLatestStoredJobsAsync()
        {
            return GetLatestJobsAsync(LantavoJobQueue.StoredJobs);
        }

        private Task<LantavoJobQueueStatus> GetStoredJobQueueStatusAsync()
        {
            // On a synchronous failure this yields null, which UpdateJobsViaExecutionHelperAsync
            // replaces with a new default status before merging.
            try { return CommunicationContext.ExecuteAsync(service => service.ServiceGetJobQueueStatus(LantavoJobQueue.StoredJobs), "service.ServiceGetJobQueueStatus(LantavoJobQueue.StoredJobs)", nameof(GetStoredJobQueueStatusAsync)); }
            catch (Exception) { return LantavoTaskExtensions.CreateCompletedTask<LantavoJobQueueStatus>(null); }
        }

        private Task<IEnumerable<LantavoJobItemSubset>> GetLatestJobsAsync(LantavoJobQueue queue)
        {
            try { return CommunicationContext.ExecuteAsync(service =>
                {
                    var jobItemSubsets = service.ServiceGetJobsInQueue(queue);
                    // Providers are attached before any unitary refresh because that later refresh
                    // works through the providers set here.
                    if (_providers != null)
                    {
                        // Do NOT refresh UnitaryProperties in this loop while updating job item subsets, because this will cause order problems within this loop's calculations!
                        foreach (var jobItem in jobItemSubsets)
                        {
                            jobItem.SetProvidersRecursively(_providers);
                            jobItem.InitializeManuallyRecursively();
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Providers are not set!");
                    }
                    return jobItemSubsets;
                }
                , "service.ServiceGetJobsInQueue(queue)"
                , nameof(GetLatestJobsAsync)); }
            catch (Exception) { return LantavoTaskExtensions.CreateCompletedTask<IEnumerable<LantavoJobItemSubset>>(null); }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Once a host printer exists, the event is set and this handler unsubscribes itself, so
        /// later printer changes no longer reach this class.
        /// </summary>
        private void TestForTargets()
        {
            if (_targetController?.HostPrinter != null)
            {
                _waitForTargets.Set();
                _targetController.HostPrinterChanged -= TargetController_HostPrinterChanged;
            }
        }

        private void MediaInfoController_MediaInfoSubsetsForTargetChanged(object sender, EventArgs e)
        {
            // Recomputes derived values of every cached job against the changed media info without
            // fetching anything from the server.
            RefreshUnitaryProperties(PendingJobs);
            RefreshUnitaryProperties(FinishedJobs);
            RefreshUnitaryProperties(StoredJobs);
        }

        private void TargetController_HostPrinterChanged(object sender, EventArgs e)
        {
            TestForTargets();
        }

        #endregion

        #endregion

        #region IDisposable

        private void Dispose(bool disposing)
        {
            // The _disposed flag makes repeated calls harmless; only the wait event is released
            // here, and event subscriptions stay in place.
            if (!_disposed)
            {
                if (disposing)
                {
                    _waitForTargets?.Dispose();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
