/*
 * Batches tile preview requests per caller-chosen custom id, sends them to the preview provider
 * once the job file's source is available locally, caches finished preview paths and routes each
 * provider result back to the caller's callback. Callers must call InitializeManagerFor first,
 * which creates the id's queue and 100 ms one-shot timer. RequestTilePreview then enqueues, and
 * the timer drains the queue into SendRequests on a background task. The provider reports through
 * TilePreviewCallback, and InvalidatePreviewsFor tears an id down. Per-id busy state is recomputed
 * from the download state, the queue and the pending list, and IsBusyChanged is raised only when
 * that value changes.
 */
#pragma warning disable CA1854 // Prefer the 'IDictionary.TryGetValue(TKey, out TValue)' method

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Client.Common
{
  /// <summary>
  /// Manager for tile preview requests. Tries to utilize already existing previews to minimize loading times. Should be disposed if not needed anymore. Guards against order effects
  /// in the responses to tile preview requests. Handles the IsBusy value and raises an event if it's changed.
  /// </summary>
  public sealed class LantavoTilePreviewRequestManager
    : ILantavoTilePreviewRequestManager, IDisposable
  {
    #region Private Constants

    /// <summary>
    /// Interval of the cleanup timer in milliseconds: 60 * 1000 = 60000 ms, so it ticks once a
    /// minute.
    /// </summary>
    private const int CLEANUP_OBSOLETE_CUSTOMIDS_TIMERINTERVAL = 60 * 1000;

    /// <summary>
    /// Delay in milliseconds of each per-id send timer; requests that arrive while it runs are sent
    /// together when it fires.
    /// </summary>
    private const int TIMER_INTERVAL = 100;

    /// <summary>
    /// Groups pending tiles in SendRequests by pixel size, so each size gets one provider call.
    /// </summary>
    private static readonly IEqualityComparer<LantavoPixelSizeWithScaling> _pixelSizeComparer = new LantavoPixelSizeWithScalingComparer();

    /// <summary>
    /// Separates the custom id from the output file name in tile preview identifiers, e.g.
    /// "&lt;customId&gt;|&lt;outputFileName&gt;".
    /// </summary>
    private const char FILE_IDENTIFIER_SPLIT_CHARACTER = '|';

    /// <summary>
    /// File extension given to every tile the provider is asked to render.
    /// </summary>
    private const string IMAGE_EXTENSION = "tiff";

    /// <summary>
    /// Minutes an invalidated custom id stays in the obsolete queue before its preview subdirectory
    /// is deleted.
    /// </summary>
    private const int OBSOLETE_TIME_OUT = 5;

    #endregion Private Constants

    #region Private Fields

    private readonly ILantavoProviders _providers;

    // dispose flag
    private bool _disposed;

    /// <summary>
    /// Guards _requestQueues and _queueTimers together. Where it is nested with _obsoleteCustomIds
    /// or _idToFilterContainer, the other lock is the outer one or taken inside consistently, as in
    /// InvalidatePreviewsFor and HandleDownloadingSourceFileChanged.
    /// </summary>
    private readonly Object _queueLock = new Object();

    // queued preview requests per customId
    private readonly Dictionary<Guid, Queue<LantavoTilePreviewRequestHelper>> _requestQueues = new Dictionary<Guid, Queue<LantavoTilePreviewRequestHelper>>();

    // the timers that homogenize the requests to the backend
    private readonly Dictionary<Guid, Timer> _queueTimers = new Dictionary<Guid, Timer>();

    // whether or not the source (TiffTagEditor requires the source) for a specific JobFile is locally accessible (for TiffTagEditor)
    private readonly Dictionary<string, bool> _isSourceLocallyAccessible = new Dictionary<string, bool>();

    // available previews, key: filepath with identificator per page "filepath|page"
    private readonly Dictionary<string, string> _requestResults = new Dictionary<string, string>();

    // mapping of customId to filterContainer
    private readonly Dictionary<Guid, LantavoTilePreviewFilterContainer> _idToFilterContainer = new Dictionary<Guid, LantavoTilePreviewFilterContainer>();

    // memorize custom ids that were invalidated
    private readonly Queue<Tuple<Guid, DateTime>> _obsoleteCustomIds = new Queue<Tuple<Guid, DateTime>>();

    // status of the IsBusy for every customId
    private readonly Dictionary<Guid, bool> _isBusyStatuses = new Dictionary<Guid, bool>();

    // mapping between the customId and a list of generated output file paths and the corresponding GFF preview tiles (and their callbacks)
    private readonly ObservableConcurrentDictionary<Guid, List<LantavoGffPreviewTileWithCallback>> _pendingRequests = new ObservableConcurrentDictionary<Guid, List<LantavoGffPreviewTileWithCallback>>();

    // how many customIds are registered with a certain file detail
    private readonly Dictionary<LantavoFileDetail, List<Guid>> _registeredFileDetails = new Dictionary<LantavoFileDetail, List<Guid>>();

    /// <summary>
    /// Runs for the manager's whole lifetime from the constructor until Dispose, purging entries
    /// from _obsoleteCustomIds.
    /// </summary>
    private readonly System.Timers.Timer _cleanupObsoleteCustomIdsTimer = new System.Timers.Timer(CLEANUP_OBSOLETE_CUSTOMIDS_TIMERINTERVAL);

    #endregion Private Fields


    #region Constructor

    /// <summary>
    /// Standard constructor
    /// </summary>
    /// <param name="providers">providers; the preview provider and the preview source provider must be set</param>
    /// <exception cref="ArgumentNullException">On null-values for <paramref name="providers"/></exception>
    /// <exception cref="ArgumentException">The preview provider or the preview source provider of <paramref name="providers"/> is <see langword="null"/></exception>
    public LantavoTilePreviewRequestManager(ILantavoProviders providers)
    {
      // Both providers are checked here, so the rest of the class may dereference
      // _providers.PreviewProvider and PreviewSourceProvider.
      _providers = providers ?? throw new ArgumentNullException(nameof(providers));

      if (providers.PreviewProvider == null)
      {
        throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("{0} is null", nameof(providers.PreviewProvider)), nameof(providers));
      }

      if (providers.PreviewSourceProvider == null)
      {
        throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("{0} is null", nameof(providers.PreviewSourceProvider)), nameof(providers));
      }

      // AutoReset makes the cleanup fire every minute, not only once.
      _cleanupObsoleteCustomIdsTimer.Elapsed += CleanupObsoleteCustomIdsTimer_Elapsed;
      _cleanupObsoleteCustomIdsTimer.AutoReset = true;
      _cleanupObsoleteCustomIdsTimer.Start();
    }

    #endregion Constructor


    #region Public Methods

    /// <returns>true if there are currently requests in progress. false if all requests have been processed. null if the custom id is unknown</returns>
    public bool? IsBusy(Guid customId)
    {
      lock (_isBusyStatuses)
      {
        // Unknown ids map to null, so callers can tell "never initialized or already invalidated"
        // apart from "idle".
        return _isBusyStatuses.TryGetValue(customId, out var value) ? (bool?)value : null;
      }
    }

    /// <summary>
    /// Call this method before requesting a tile preview for a specific customId. It's recommended to use a random GUID.
    /// </summary>
    /// <returns>whether the provided <paramref name="filterContainer"/> was valid.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="filterContainer"/> is <see langword="null"/></exception>
    /// <exception cref="InvalidOperationException">The given <paramref name="customId"/> is already in use.</exception>
    public bool InitializeManagerFor(Guid customId, LantavoTilePreviewFilterContainer filterContainer)
    {
      if (filterContainer == null)
      {
        throw new ArgumentNullException(nameof(filterContainer));
      }

      // Stays true on every path that reaches the end; only the early returns below yield false.
      var validThatIsDone = true;

      lock (_idToFilterContainer)
      {
        var jobFile = filterContainer.JobFile;
        var fileDetail = jobFile.FileDetail;

        // With no file detail there is no fingerprint to key the source state on, so the id is not
        // registered at all and later RequestTilePreview calls for it return false.
        if (fileDetail == null)
        {
          LantavoTracer.TraceWarning("Not file detail in filter container");
          return validThatIsDone = false;
        }

        // This file type is rejected the same way: nothing is registered and false is returned.
        if (fileDetail.FileType == LantavoFileType.TiffTagEditorOutput)
        {
          return validThatIsDone = false;
        }

        // handle the source download
        var localFileExists = false;
        var forceDownloadStateUpdate = false;

        // try download file detail path
        if (!string.IsNullOrWhiteSpace(fileDetail.DownloadFilePath))
        {
          // Any of these exceptions counts as "file not present" and leaves localFileExists false.
          try
          {
            localFileExists = new LantavoFileInfo(fileDetail.DownloadFilePath).Exists;
          }
          catch (ArgumentNullException)
          {
          }
          catch (LantavoAccessException)
          {
          }
          catch (LantavoPathException)
          {
          }
        }

        // try local file path
        if (!localFileExists)
        {
          try
          {
            // Second candidate: the job file's original file name on disk.
            localFileExists = new LantavoFileInfo(filterContainer.JobFile.OriginalFileName).Exists;
          }
          catch (ArgumentNullException)
          {
            localFileExists = false;
          }
          catch (LantavoAccessException)
          {
            localFileExists = false;
          }
          catch (LantavoPathException)
          {
            localFileExists = false;
          }

          if (!localFileExists)
          {
            // A download is requested only when none is in progress; otherwise the existing
            // download is awaited through the PropertyChanged subscription.
            if (!fileDetail.DownloadingSourceFile)
            {
              lock (_registeredFileDetails)
              {
                // File details are matched by fingerprint, not reference, so several job files
                // with the same content share one registration and one download.
                var equalFileDetail = _registeredFileDetails.Keys.FirstOrDefault(x => x.FileFingerprint == fileDetail.FileFingerprint);

                if (equalFileDetail != null)
                {
                  _registeredFileDetails.TryGetValue(equalFileDetail, out var idList);
                  // Later ids for an already registered fingerprint are only added to the list;
                  // the event subscription and download request happen once, for the first id.
                  idList.Add(customId);
                }
                else
                {
                  _registeredFileDetails.Add(fileDetail, new List<Guid> { customId });

                  // These subscriptions let FileDetail_PropertyChanged see the download finish and
                  // JobFile_PropertyChanged follow a replaced file detail; InvalidatePreviewsFor
                  // removes them when the last id leaves.
                  fileDetail.PropertyChanged += FileDetail_PropertyChanged;
                  jobFile.PropertyChanged += JobFile_PropertyChanged;

                  if (_providers?.PreviewSourceProvider != null)
                  {
                    _providers.PreviewSourceProvider.DownloadSourceForJobFile(jobFile);

                    LantavoTracer.TraceInfo("Source file of the JobFile {0} has to be downloaded.", filterContainer.JobFile.OriginalFileName);
                  }
                  else
                  {
                    LantavoTracer.TraceWarning($"Can't request download of the source file for a job file, because the {nameof(_providers.PreviewSourceProvider)} is not set.");
                  }
                }
              }

              // forcefully update the value to cover the situation, where the download already finished (probably quite rare)
              forceDownloadStateUpdate = true;
            }
            else
            {
              LantavoTracer.TraceInfo("Source file of the JobFile {0} already downloading.", filterContainer.JobFile.OriginalFileName);
            }
          }
        }

        // The accessibility flag is per fingerprint and is overwritten with the latest check, so a
        // re-initialization can also turn it back to false.
        lock (_isSourceLocallyAccessible)
        {
          if (!_isSourceLocallyAccessible.ContainsKey(fileDetail.FileFingerprint))
          {
            _isSourceLocallyAccessible.Add(fileDetail.FileFingerprint, localFileExists);
          }
          else
          {
            _isSourceLocallyAccessible[fileDetail.FileFingerprint] = localFileExists;
          }
        }

        // Must run after the flag above is stored, because HandleDownloadingSourceFileChanged only
        // updates fingerprints that already have an entry. If DownloadingSourceFile is already
        // false now, the flag becomes true and the queue can be sent without waiting for an event.
        if (forceDownloadStateUpdate)
        {
          HandleDownloadingSourceFileChanged(fileDetail);
        }

        try
        {
          // The duplicate-id check happens here, after the source registration above has already
          // been made.
          _idToFilterContainer.Add(customId, filterContainer);
        }
        catch (ArgumentException)
        {
          throw new InvalidOperationException("The custom id is already in use.");
        }

        // Creates the id's queue and send timer; without them RequestTilePreview rejects the id.
        CreateQueueForRequest(customId);

        // Sets an explicit initial false; the status did not exist before, so IsBusyChanged is
        // raised for the new id.
        AddOrUpdateIsBusy(customId, false);
      }

      return validThatIsDone;
    }

    /// <summary>
    /// Add a preview request to the queue of preview requests.
    /// </summary>
    /// <param name="fileDetail"></param>
    /// <param name="pageIndex">Index of the page that belongs to this preview</param>
    /// <param name="customId">The custom id the manager was initialized for</param>
    /// <param name="tileWithCallback">The requested preview tile and the callback that receives the preview path</param>
    /// <param name="previewSizeWithScaling">The size (in pixels) that should correspond to <paramref name="tileWithCallback"/>.GffPreviewTile.Scaling</param>
    ///
    /// <exception cref="ArgumentNullException"><paramref name="fileDetail"/> or <paramref name="tileWithCallback"/> is <see langword="null"/></exception>
    public bool RequestTilePreview(LantavoFileDetail fileDetail, int pageIndex, Guid customId, LantavoGffPreviewTileWithCallback tileWithCallback, LantavoPixelSizeWithScaling previewSizeWithScaling)
    {
      if (fileDetail == null)
      {
        throw new ArgumentNullException(nameof(fileDetail));
      }

      if (tileWithCallback == null)
      {
        throw new ArgumentNullException(nameof(tileWithCallback));
      }

      // check if the customId is valid
      lock (_idToFilterContainer)
      {
        // Ids never initialized, or already invalidated, are rejected without enqueueing.
        if (!_idToFilterContainer.ContainsKey(customId))
          return false;
      }

      lock (_queueLock)
      {
        // Checked under _queueLock, the same lock InvalidatePreviewsFor holds while marking ids
        // obsolete and removing queues, so an id cannot be invalidated halfway through this
        // enqueue.
        if (IsCustomIdObsolete(customId))
        {
          return false;
        }

        _queueTimers.TryGetValue(customId, out var timer);

        if (timer == null)
        {
          LantavoTracer.TraceWarning("Request timer is missing.");

          return false;
        }

        _requestQueues.TryGetValue(customId, out var queue);

        if (queue == null)
        {
          LantavoTracer.TraceWarning("Request queue is missing.");

          return false;
        }

        // Requests are queued in arrival order; SendTimer_Elapsed later groups them by page.
        queue.Enqueue(new LantavoTilePreviewRequestHelper(fileDetail, pageIndex, customId, tileWithCallback, previewSizeWithScaling));

        // The timer restarts only when idle, so the first request of a burst fixes the send time:
        // requests at 0, 40 and 90 ms all go out at about 100 ms, while one at 150 ms starts a new
        // 100 ms wait.
        if (!timer.Enabled)
        {
          timer.Stop();
          timer.Start();
        }
      }

      // Called outside the queue lock; with a queued request and no pending download, CheckIsBusy
      // yields true.
      AddOrUpdateIsBusy(customId);

      return true;
    }

    /// <summary>
    /// After calling this method, it's not possible to reset a previews callback for the gice customId.
    /// </summary>
    /// <param name="customId"></param>
    public void InvalidatePreviewsFor(Guid customId)
    {
      // Cached result keys begin with this string, because CreateTilePreviewIdentifier formats the
      // Guid the same way.
      var customIdString = customId.ToString();

      LantavoTilePreviewFilterContainer filterContainer;

      lock (_idToFilterContainer)
      {
        _idToFilterContainer.TryGetValue(customId, out filterContainer);
      }

      // it it was registered for downloading the source for a job file -> forget that stuff
      if (filterContainer != null)
      {
        var fileDetail = filterContainer.JobFile.FileDetail;

        lock (_registeredFileDetails)
        {
          // Undoes the registration from InitializeManagerFor; when the last id for a fingerprint
          // leaves, the event handlers are detached and the entry is dropped.
          var equalFileDetail = _registeredFileDetails.Keys.FirstOrDefault(x => x.FileFingerprint == fileDetail.FileFingerprint);

          if (equalFileDetail != null)
          {
            _registeredFileDetails.TryGetValue(equalFileDetail, out var idList);

            idList.Remove(customId);

            if (!idList.Any())
            {
              filterContainer.JobFile.PropertyChanged -= JobFile_PropertyChanged;
              equalFileDetail.PropertyChanged -= FileDetail_PropertyChanged;

              _registeredFileDetails.Remove(equalFileDetail);
            }
          }
        }

        int customIdsWithTheSameFingerprint;

        lock (_idToFilterContainer)
        {
          // Counted before this id's container is removed below, so a count of 1 means no other id
          // still uses this fingerprint.
          customIdsWithTheSameFingerprint = _idToFilterContainer.Count(x => x.Value.JobFile.FileDetail.FileFingerprint == fileDetail.FileFingerprint);
        }

        if (customIdsWithTheSameFingerprint == 1)
        {
          // Only then are the provider's outstanding requests for the fingerprint cancelled and
          // its accessibility flag forgotten, so other ids with the same file keep working.
          _providers.PreviewProvider.CancelTilePreviewRequest(new List<string> { filterContainer.JobFile.FileFingerprint });

          lock (_isSourceLocallyAccessible)
          {
            _isSourceLocallyAccessible.Remove(fileDetail.FileFingerprint);
          }
        }
      }

      lock (_idToFilterContainer)
      {
        _idToFilterContainer.Remove(customId);
      }

      lock (_queueLock)
      {
        lock (_obsoleteCustomIds)
        {
          // The timestamp starts the OBSOLETE_TIME_OUT countdown in
          // CleanupObsoleteCustomIdsTimer_Elapsed. Until then, RequestTilePreview and
          // TilePreviewCallback ignore this id, so late provider results do not reach callbacks.
          _obsoleteCustomIds.Enqueue(Tuple.Create(customId, DateTime.Now));
        }

        _queueTimers.TryGetValue(customId, out var timer);

        // Stopping the timer prevents a pending SendTimer_Elapsed from draining a queue that is
        // being removed.
        timer?.Stop();
        _queueTimers.Remove(customId);
        _requestQueues.Remove(customId);
      }

      lock (_pendingRequests)
      {
        // No pending list exists if nothing was ever sent for this id, which is only logged.
        if (!_pendingRequests.Remove(customId))
        {
          LantavoTracer.TraceWarning("Couldn't remove pending request list for {0}", customId);
        }

        LantavoTracer.TraceDebug("tilePreviewIdentifier REMOVE for {0}", customId);
      }

      // remove all cached paths for this custom id
      lock (_requestResults)
      {
        // Iterates over a key list from GetKeys, so entries can be removed from the dictionary
        // during the loop.
        foreach (var path in LantavoNewToolsPortable.GetKeys(_requestResults))
        {
          if (path.StartsWith(customIdString, StringComparison.OrdinalIgnoreCase))
          {
            _requestResults.Remove(path);
          }
        }
      }

      lock (_isBusyStatuses)
      {
        // Afterwards IsBusy returns null for this id; no IsBusyChanged event is raised for the
        // removal.
        _isBusyStatuses.Remove(customId);
      }
    }

    #endregion Public Methods


    #region Public Events

    /// <summary>
    /// Occurs after the IsBusy value of one of the customIds has changed.
    /// </summary>
    public event EventHandler<LantavoIsBusyChangedEventArgs> IsBusyChanged;

    #endregion Public Events


    #region Private Event Methods

    private void OnIsBusyChanged(LantavoIsBusyChangedEventArgs e)
    {
      LantavoNewToolsPortable.Raise(IsBusyChanged, this, e);
    }

    /// <summary>
    /// Wraps the id and new value in event args; called only from AddOrUpdateIsBusy after a real
    /// change.
    /// </summary>
    private void OnIsBusyChanged(Guid customId, bool isBusy)
    {
      var e = new LantavoIsBusyChangedEventArgs(customId, isBusy);

      OnIsBusyChanged(e);
    }

    #endregion Private Event Methods


    #region Private Event Handler Methods

    /// <summary>
    /// Deletes the provider's preview subdirectory for each invalidated id older than
    /// OBSOLETE_TIME_OUT. It relies on the queue holding ids in invalidation order with rising
    /// timestamps, so it can stop at the first entry that is still young. With ticks every minute,
    /// an id invalidated at time t is purged at the first tick after t + 5 min.
    /// </summary>
    private void CleanupObsoleteCustomIdsTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        lock (_obsoleteCustomIds)
        {
          var obsoleteCustomId = _obsoleteCustomIds.FirstOrDefault();
          var tooOld = DateTime.Now - TimeSpan.FromMinutes(OBSOLETE_TIME_OUT);

          // An empty queue gives null from FirstOrDefault and ends the loop.
          while (obsoleteCustomId != null && (obsoleteCustomId.Item2 < tooOld))
          {
            _providers.PreviewProvider.DeletePreviewSubdirectory(obsoleteCustomId.Item1.ToString());

            // Dequeued only after the delete call returns; if it throws, the entry stays at the
            // head and is tried again on the next tick.
            _obsoleteCustomIds.Dequeue();
            obsoleteCustomId = _obsoleteCustomIds.FirstOrDefault();
          }
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Runs once per timer start, because AutoReset is false. It drains the id's queue only when
    /// the source is locally accessible; otherwise the requests stay queued until
    /// HandleDownloadingSourceFileChanged restarts the timer. Exceptions are traced rather than
    /// left to the timer thread.
    /// </summary>
    private void SendTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        if (sender is Timer timer)
        {
          var id = Guid.Empty;

          lock (_queueLock)
          {
            // Reverse lookup from the timer instance to its custom id; an id removed by
            // InvalidatePreviewsFor leaves Guid.Empty.
            _queueTimers.TryGetKey(timer, out id);
          }

          if (id != Guid.Empty)
          {
            LantavoTilePreviewFilterContainer filterContainer;

            lock (_idToFilterContainer)
            {
              _idToFilterContainer.TryGetValue(id, out filterContainer);
            }

            if (filterContainer != null)
            {
              var localSourceAccessible = false;

              lock (_isSourceLocallyAccessible)
              {
                // A missing fingerprint entry leaves the flag false, so nothing is sent.
                _isSourceLocallyAccessible.TryGetValue(filterContainer.JobFile.FileDetail.FileFingerprint, out localSourceAccessible);
              }

              // condition, that the local source is available
              if (localSourceAccessible)
              {
                Queue<LantavoTilePreviewRequestHelper> queue;

                lock (_queueLock)
                {
                  _requestQueues.TryGetValue(id, out queue);
                }

                if (queue != null)
                {
                  if (queue.Count != 0)
                  {
                    // copy over the requests to the temporary collection and remove them from the queue
                    List<LantavoTilePreviewRequestHelper> requests;

                    lock (_queueLock)
                    {
                      // Copy and clear happen under one lock, so requests enqueued concurrently
                      // land either in this batch or in the next one, never in both or neither.
                      requests = queue.ToList();
                      queue.Clear();
                    }

                    // since the request might take a lot of time, run it on another thread in background
                    Task.Run(() =>
                    {
                      // One provider round per page, because SendRequests takes the file detail
                      // and page index from the first request of its list.
                      foreach (var pageRequests in requests.GroupBy(x => x.PageIndex))
                      {
                        SendRequests(pageRequests.ToList(), filterContainer);
                      }
                    });
                  }
                }
                else
                {
                  LantavoTracer.TraceWarning("Queue is missing. Can't start preview request.");
                }
              }
            }
            else
            {
              LantavoTracer.TraceWarning("Filter container is missing. Can't start preview request.");
            }
          }
          else
          {
            LantavoTracer.TraceWarning("Can't find timer in the dictionary.");
          }

          // Recomputes busy state after the drain. If the background task has not yet created the
          // pending list, CheckIsBusy yields null and the previous true value is kept.
          if (id != Guid.Empty)
          {
            AddOrUpdateIsBusy(id);
          }
        }
        else
        {
          LantavoTracer.TraceWarning("Timer is missing. Can't start preview request.");
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Reacts only to DownloadingSourceFile changes on file details registered in
    /// InitializeManagerFor or JobFile_PropertyChanged.
    /// </summary>
    private void FileDetail_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        if (e.PropertyName == nameof(LantavoFileDetail.DownloadingSourceFile))
        {
          if (sender is LantavoFileDetail fileDetail)
          {
            HandleDownloadingSourceFileChanged(fileDetail);
          }
          else if (sender == null)
          {
            LantavoTracer.TraceWarning("Sender is null.");
          }
          else
          {
            LantavoTracer.TraceWarning($"Sender isn't of type {nameof(LantavoFileDetail)} but {sender.GetType().Name}.");
          }
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Acts only when the download flag has turned false, and only for fingerprints still tracked
    /// in _isSourceLocallyAccessible. It marks the source accessible and restarts the send timer of
    /// every id using that fingerprint. The queued requests then go out about 100 ms later.
    /// </summary>
    private void HandleDownloadingSourceFileChanged(LantavoFileDetail fileDetail)
    {
      if (!fileDetail.DownloadingSourceFile)
      {
        var localSourceAccessible = false;

        lock (_isSourceLocallyAccessible)
        {
          // Fingerprints removed by InvalidatePreviewsFor have no entry here and are not re-added.
          if (_isSourceLocallyAccessible.ContainsKey(fileDetail.FileFingerprint))
          {
            _isSourceLocallyAccessible[fileDetail.FileFingerprint] = true;

            localSourceAccessible = true;
          }
        }

        if (localSourceAccessible)
        {
          LantavoTracer.TraceInfo($"Source file for the file details {{0}} has been downloaded.", fileDetail.OriginalFileName);

          IEnumerable<Guid> affectedCustomIds = null;

          lock (_idToFilterContainer)
          {
            // first, get all custom ids that are affected
            affectedCustomIds = _idToFilterContainer
              .Where(x => x.Value.JobFile.FileDetail.FileFingerprint == fileDetail.FileFingerprint)
              .Select(x => x.Key).ToList();

            // Nested inside the _idToFilterContainer lock, the same order InitializeManagerFor
            // uses when it calls this method.
            lock (_queueLock)
            {
              foreach (var id in affectedCustomIds)
              {
                _queueTimers.TryGetValue(id, out var timer);

                if (timer != null)
                {
                  // Unlike RequestTilePreview, the restart is unconditional, so a running timer's
                  // wait begins again from now.
                  timer.Stop();
                  timer.Start();
                }
              }
            }
          } // end lock -- _idToFilterContainer

          // Called after the locks are released; each id's busy state can now become false because
          // the download no longer counts.
          foreach (var id in affectedCustomIds)
          {
            AddOrUpdateIsBusy(id);
          }
        }
      }
    }

    /// <summary>
    /// Keeps the fingerprint registration in step when a job file receives a new FileDetail object.
    /// The id list and the DownloadingSourceFile subscription move from the old detail object to
    /// the new one. Matching is by fingerprint, so a new detail with a different fingerprint leaves
    /// the registration untouched.
    /// </summary>
    private void JobFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        if (e.PropertyName == nameof(LantavoJobFile.FileDetail))
        {
          var jobFile = sender as LantavoJobFile;
          var newDetail = jobFile?.FileDetail;

          if (newDetail != null)
          {
            lock (_registeredFileDetails)
            {
              var oldDetail = _registeredFileDetails.Keys.FirstOrDefault(x => x.FileFingerprint == newDetail.FileFingerprint);

              if (oldDetail != null)
              {
                // Adjust
                oldDetail.PropertyChanged -= FileDetail_PropertyChanged;
                _registeredFileDetails.TryGetValue(oldDetail, out var accompanyingIdList);
                _registeredFileDetails.Remove(oldDetail);

                newDetail.PropertyChanged += FileDetail_PropertyChanged;
                _registeredFileDetails.Add(newDetail, accompanyingIdList);

                LantavoTracer.TraceInfo($"JobFile.{nameof(LantavoJobFile.FileDetail)} changed, adjusted event handlers");
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    #endregion Private Event Handler Methods


    #region Private Methods

    #region Creation

    /// <summary>
    /// Registers the empty queue and a one-shot send timer for a new id; either Add throws on a
    /// duplicate id, which becomes an InvalidOperationException.
    /// </summary>
    private void CreateQueueForRequest(Guid customId)
    {
      lock (_queueLock)
      {
        try
        {
          var queue = new Queue<LantavoTilePreviewRequestHelper>();
          _requestQueues.Add(customId, queue);
        }
        catch (ArgumentException)
        {
          throw new InvalidOperationException("The custom id is already in use.");
        }

        Timer timer = null;

        try
        {
          // Each Start gives exactly one Elapsed 100 ms later.
          timer = new Timer(TIMER_INTERVAL) { AutoReset = false }; // No auto reset -> single trigger per each time it's restarted
          timer.Elapsed += SendTimer_Elapsed;
          _queueTimers.Add(customId, timer);

          // Clearing the local variable hands ownership to _queueTimers; if Add threw, the finally
          // block disposes the unregistered timer.
          timer = null; // don't mark it for disposal at the end
        }
        catch (ArgumentException)
        {
          throw new InvalidOperationException("The custom id is already in use.");
        }
        finally
        {
          timer?.Dispose();
        }
      }
    }

    #endregion Creation


    /// <returns>true if there are currently requests in progress. false if all requests have been processed. null if the custom id is unknown</returns>
    private bool? CheckIsBusy(Guid customId)
    {
      // Evaluates three conditions in order and stops at the first that decides: a running source
      // download, queued requests, then pending provider requests.
      LantavoTilePreviewFilterContainer filterContainer;
      bool? busyStatus = false;

      lock (_idToFilterContainer)
      {
        _idToFilterContainer.TryGetValue(customId, out filterContainer);
      }

      lock (_isSourceLocallyAccessible)
      {
        if (filterContainer?.JobFile?.FileDetail != null)
        {
          _isSourceLocallyAccessible.TryGetValue(filterContainer.JobFile.FileDetail.FileFingerprint, out var isSourceLocallyAccessible);

          // Busy while the source is not accessible and still downloading; a source that is
          // neither accessible nor downloading counts as not busy here.
          busyStatus = !isSourceLocallyAccessible && filterContainer.JobFile.FileDetail.DownloadingSourceFile;
        }
        else
        {
          busyStatus = null;
        }
      }

      if (busyStatus == false)
      {
        lock (_queueLock)
        {
          _requestQueues.TryGetValue(customId, out var queue);

          if (queue == null)
          {
            LantavoTracer.TraceWarning("Request queue is missing.");
          }
          else
          {
            // Any queued, not yet sent request means busy.
            busyStatus = queue.Count > 0;
          }
        }
      }

      if (busyStatus == false)
      {
        lock (_pendingRequests)
        {
          if (_pendingRequests.ContainsKey(customId))
          {
            _pendingRequests.TryGetValue(customId, out var pendingRequests);

            // Busy while tiles sent to the provider have not reported back through
            // TilePreviewCallback.
            busyStatus = pendingRequests != null && pendingRequests.Count > 0;
          }
          else
          {
            // No pending list yet, e.g. before the first send, gives null, which AddOrUpdateIsBusy
            // treats as unknown and skips.
            busyStatus = null;
          }
        }
      }

      return busyStatus;
    }

    /// <summary>
    /// Recomputes the status and stores it only when it is known; null results leave the stored
    /// value unchanged.
    /// </summary>
    private void AddOrUpdateIsBusy(Guid customId)
    {
      var isBusy = CheckIsBusy(customId);

      if (isBusy != null)
      {
        AddOrUpdateIsBusy(customId, isBusy.Value);
      }
      else
      {
        LantavoTracer.TraceDebug("Unknown CustomId: {0}", customId);
      }
    }

    /// <summary>
    /// Comparing with the stored value makes repeated calls with the same status silent; only the
    /// first value or a real change raises the event.
    /// </summary>
    private void AddOrUpdateIsBusy(Guid customId, bool isBusy)
    {
      lock (_isBusyStatuses)
      {
        // check if the value is actually new
        if (_isBusyStatuses.TryGetValue(customId, out var oldValue) && (oldValue == isBusy))
        {
          return;
        }

        _isBusyStatuses[customId] = isBusy;

        // Raised while _isBusyStatuses is locked, so events for all ids are raised one at a time
        // in the order of status changes.
        OnIsBusyChanged(customId, isBusy);
      }
    }

    // ReSharper disable once ParameterTypeCanBeEnumerable.Local
    // ReSharper disable once SuggestBaseTypeForParameter
    private void SendRequests(IEnumerable<LantavoTilePreviewRequestHelper> previewRequests, LantavoTilePreviewFilterContainer filterContainer)
    {
      // Answers requests that have a cached preview path directly, then registers the rest as
      // pending tiles, grouped by pixel size. It sends one provider request per size, with page
      // and file detail taken from the first request. Callers pass requests for a single page
      // only.
      if (_providers?.PreviewProvider != null)
      {
        if (previewRequests.Any())
        {
          // Representative for page index and file detail; SendTimer_Elapsed groups by page, so
          // all entries share the page index.
          var helper = previewRequests.FirstOrDefault();

          // Requests whose pixel sizes compare equal under the comparer share one provider call.
          var pendingRequestPerPixelSize = new Dictionary<LantavoPixelSizeWithScaling, List<LantavoGffPreviewTileWithCallback>>(_pixelSizeComparer);

          foreach (var request in previewRequests)
          {
            // Same "customId|outputFileName" form that TilePreviewCallback stores results under,
            // so a finished tile is found again here.
            var id = CreateTilePreviewIdentifier(request.CustomId, request.TileWithCallback);
            string cachedPath = null;

            lock (_requestResults)
            {
              _requestResults.TryGetValue(id, out cachedPath);
            }

            if (cachedPath != null)
            {
              // Cached hits are answered on a separate task with success true and never reach the
              // provider.
              Task.Run(() => request.TileWithCallback.Callback.Invoke(cachedPath, true));
            }
            else
            {
              pendingRequestPerPixelSize.TryGetValue(request.PreviewSizeWithScaling, out var pendingRequests);

              if (pendingRequests == null)
              {
                pendingRequests = new List<LantavoGffPreviewTileWithCallback>();
                pendingRequestPerPixelSize.Add(request.PreviewSizeWithScaling, pendingRequests);
              }

              // Returns null when a tile with the same output file name is already pending for
              // this id; no second provider request is made for it.
              var newInfos = AddTilePreviewRequest(request.CustomId, request.TileWithCallback);

              if (newInfos != null)
              {
                pendingRequests.Add(newInfos);
              }
            }
          }

          // Larger targets are requested first, e.g. a 200x100 target (area 20000) before a 100x50
          // one (area 5000).
          foreach (var scalingFactor in pendingRequestPerPixelSize.Keys.OrderByDescending(x => x.TargetSize.Area))
          {
            if (pendingRequestPerPixelSize[scalingFactor].Count > 0)
            {
              // Groups can be empty when every request in them was a duplicate; those are skipped.
              _providers.PreviewProvider.RequestTilePreview(helper.FileDetail, helper.PageIndex, pendingRequestPerPixelSize[scalingFactor], scalingFactor, filterContainer);
            }
          }
        }
        else
        {
          LantavoTracer.TraceWarning("Request queue is empty.");
        }
      }
      else
      {
        LantavoTracer.TraceWarning("PreviewProvider is missing.");
      }
    }


    #region Tile Preview Callback

    /// <summary>
    /// Receives the provider's result for one tile, identified by the "customId|outputFileName"
    /// string bound in AddTilePreviewRequest. On success it caches the path, removes the matching
    /// pending entry, invokes the caller's original callback and re-evaluates busy state when the
    /// id's pending list empties. Results for obsolete ids are dropped.
    /// </summary>
    private void TilePreviewCallback(string tilePreviewIdentifier, string previewPath, bool success)
    {
      if (string.IsNullOrWhiteSpace(previewPath))
      {
        LantavoTracer.TraceWarning("The tile preview path is null, empty or consist only of whitespaces.");
      }

      if (!string.IsNullOrWhiteSpace(tilePreviewIdentifier))
      {
        // The first piece is the custom id, and LastOrDefault takes the text after the last
        // separator as the caller's output file name.
        var splitted = tilePreviewIdentifier.Split(FILE_IDENTIFIER_SPLIT_CHARACTER);

        var customIdString = splitted.FirstOrDefault();
        var outputFilePath = splitted.LastOrDefault();

        var customId = Guid.Empty;

        // handle the custom id
        if (Guid.TryParse(customIdString, out customId))
        {
          // Ignores results for ids invalidated within the last OBSOLETE_TIME_OUT minutes, whose
          // pending lists were already removed.
          if (IsCustomIdObsolete(customId))
            return;

          lock (_requestResults)
          {
            // Failed results are not cached, so a later request for the same tile goes to the
            // provider again.
            if (_requestResults.ContainsKey(tilePreviewIdentifier))
            {
              LantavoTracer.TraceWarning("Got another tile preview for a preview identifier that is already known. This shouldn't happen.");
            }
            else if (success)
            {
              _requestResults.Add(tilePreviewIdentifier, previewPath);
            }
          }

          List<LantavoGffPreviewTileWithCallback> infos;

          lock (_pendingRequests)
          {
            _pendingRequests.TryGetValue(customId, out infos);

            // Matched case-insensitively by the caller's output file name, the same rule
            // AddTilePreviewRequest uses to detect duplicates.
            var pendingRequest =
              infos.FirstOrDefault(x => String.Equals(x.GffPreviewTile.OutputFileName, outputFilePath, StringComparison.OrdinalIgnoreCase));

            if (!infos.Remove(pendingRequest))
            {
              LantavoTracer.TraceWarning("Couldn't remove pending request list for {0}", tilePreviewIdentifier);
            }

            LantavoTracer.TraceDebug("tilePreviewIdentifier REMOVE for {0}", tilePreviewIdentifier);

            if (success)
            {
              if (pendingRequest != null)
              {
                try
                {
                  // Exceptions from the caller's callback are traced so they don't break the
                  // pending list handling.
                  pendingRequest.Callback(previewPath, true);
                }
                catch (Exception ex)
                {
                  LantavoTracer.TraceException(ex);
                }
              }
              else
              {
                LantavoTracer.TraceInfo("There are no previews with callbacks that can be used to set the preview path.");
              }
            }
            else
            {
              LantavoTracer.TraceInfo("Preview creation failed.");
            }
          }

          // Busy state is re-evaluated only when the id's last pending tile has reported.
          if (infos.Count == 0)
          {
            AddOrUpdateIsBusy(customId);

            LantavoTracer.TraceDebug("All requests for customId {0} are finished.", customId);
          }
        }
        else
        {
          LantavoTracer.TraceWarning("Can't extract customId from tilePreviewIdentifier. {0}", tilePreviewIdentifier);
        }
      }
      else
      {
        LantavoTracer.TraceWarning("The tile preview identifier is null or whitespace. Can't set tile preview path.");
      }
    }

    #endregion Tile Preview Callback


    #region Other Private Methods

    /// <summary>
    /// Uses the tile's own scaling for the request sent to the provider.
    /// </summary>
    private LantavoGffPreviewTileWithCallback AddTilePreviewRequest(Guid customId, LantavoGffPreviewTileWithCallback tileWithCallback)
    {
      return AddTilePreviewRequest(customId, tileWithCallback, tileWithCallback.GffPreviewTile.Scaling);
    }

    /// <summary>
    /// Records the caller's tile in the id's pending list and returns a new tile for the provider.
    /// The new tile keeps the rectangle, uses the given scaling and gets a unique output name
    /// "customId\newGuid" with the tiff extension. Its callback forwards to TilePreviewCallback.
    /// Returns null when the same output file name is already pending.
    /// </summary>
    private LantavoGffPreviewTileWithCallback AddTilePreviewRequest(Guid customId, LantavoGffPreviewTileWithCallback tileWithCallback, double scalingFactor)
    {
      // Built the same way as CreateTilePreviewIdentifier; it is bound into the callback below and
      // later split by TilePreviewCallback.
      var tilePreviewIdentifier = $"{customId}{FILE_IDENTIFIER_SPLIT_CHARACTER}{tileWithCallback.GffPreviewTile.OutputFileName}";
      LantavoGffPreviewTileWithCallback result = null;

      lock (_pendingRequests)
      {
        _pendingRequests.TryGetValue(customId, out var pendingRequests);

        // new request
        if (pendingRequests == null)
        {
          pendingRequests = new List<LantavoGffPreviewTileWithCallback> { tileWithCallback };
          _pendingRequests.Add(customId, pendingRequests);

          LantavoTracer.TraceInfo("Added preview request for {0}", tilePreviewIdentifier);

          // The provider renders into a fresh path under a subdirectory named after the id, the
          // one CleanupObsoleteCustomIdsTimer_Elapsed deletes.
          result = new LantavoGffPreviewTileWithCallback(
            new LantavoGffPreviewTile(
                tileWithCallback.GffPreviewTile.Rectangle,
                scalingFactor,
                $"{customId}\\{Guid.NewGuid()}",
                IMAGE_EXTENSION),
              (x, y) => TilePreviewCallback(tilePreviewIdentifier, x, y));
        }

        // already at other scaling factor
        else if (pendingRequests.Any(x => string.Equals(x.GffPreviewTile.OutputFileName, tileWithCallback.GffPreviewTile.OutputFileName,
                                            StringComparison.OrdinalIgnoreCase)))
        {
          // The earlier pending tile stays the one that TilePreviewCallback matches by output file
          // name.
          LantavoTracer.TraceInfo("Skipped preview request for {0}, because there is already one in progress.", tilePreviewIdentifier);

          result = null;
        }

        // needs new request
        else
        {
          // The caller's tile, not the returned one, goes into the pending list, because
          // TilePreviewCallback looks up the caller's output file name and invokes its callback.
          pendingRequests.Add(tileWithCallback);

          LantavoTracer.TraceInfo("Added preview request for {0}", tilePreviewIdentifier);

          result = new LantavoGffPreviewTileWithCallback(
            new LantavoGffPreviewTile(
                tileWithCallback.GffPreviewTile.Rectangle,
                scalingFactor,
                $"{customId}\\{Guid.NewGuid()}",
                IMAGE_EXTENSION),
              (x, y) => TilePreviewCallback(tilePreviewIdentifier, x, y));
        }
      }

      // A newly created pending list can change CheckIsBusy's result from unknown to true.
      AddOrUpdateIsBusy(customId);

      return result;
    }

    /// <summary>
    /// Key for _requestResults; must match the identifier format in AddTilePreviewRequest and the
    /// prefix test in InvalidatePreviewsFor.
    /// </summary>
    private static string CreateTilePreviewIdentifier(Guid customId, LantavoGffPreviewTileWithCallback tileWithCallback)
    {
      return $"{customId}{FILE_IDENTIFIER_SPLIT_CHARACTER}{tileWithCallback.GffPreviewTile.OutputFileName}";
    }

    /// <summary>
    /// True only during the OBSOLETE_TIME_OUT window after InvalidatePreviewsFor; afterwards the
    /// cleanup timer removes the entry.
    /// </summary>
    private bool IsCustomIdObsolete(Guid customId)
    {
      lock (_obsoleteCustomIds)
      {
        return _obsoleteCustomIds.FirstOrDefault(x => x.Item1 == customId) != null;
      }
    }

    #endregion Other Private Methods


    #region Dispose

    /// <summary>
    /// The _disposed flag makes repeated calls do nothing. Disposing stops the cleanup timer and
    /// the send timers of all ids still registered.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (_disposed == false)
      {
        if (disposing)
        {
          _cleanupObsoleteCustomIdsTimer?.Dispose();

          if (_queueTimers != null)
          {
            foreach (var item in _queueTimers.Values)
            {
              item.Dispose();
            }

            _queueTimers.Clear();
          }
        }
        _disposed = true;
      }
    }

    /// <summary>
    /// Dispose the instance.
    /// </summary>
    public void Dispose()
    {
      // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
      Dispose(true);
      // The class has no finalizer; this call follows the standard dispose pattern.
      GC.SuppressFinalize(this);
    }

    #endregion Dispose

    #endregion Private Methods


    /// <summary>
    /// Immutable record of one RequestTilePreview call, held in the per-id queue until
    /// SendTimer_Elapsed drains it.
    /// </summary>
    private class LantavoTilePreviewRequestHelper
    {
      public LantavoFileDetail FileDetail { get; }
      public int PageIndex { get; }
      public Guid CustomId { get; }
      public LantavoGffPreviewTileWithCallback TileWithCallback { get; }
      public LantavoPixelSizeWithScaling PreviewSizeWithScaling { get; }

      public LantavoTilePreviewRequestHelper(LantavoFileDetail fileDetail, int pageIndex, Guid customId, LantavoGffPreviewTileWithCallback tile, LantavoPixelSizeWithScaling previewSizeWithScaling)
      {
        this.FileDetail = fileDetail;
        this.PageIndex = pageIndex;
        this.CustomId = customId;
        this.TileWithCallback = tile;
        this.PreviewSizeWithScaling = previewSizeWithScaling;
      }
    }

    // Used to handle the regeneration of a single preview file, with different pixel sizes.
    /// <summary>
    /// Comperer for <see cref="LantavoPixelSizeWithScaling"/> objects.
    /// </summary>
    private class LantavoPixelSizeWithScalingComparer
      : IEqualityComparer<LantavoPixelSizeWithScaling>
    {
      /// <summary>
      /// Standard constructor.
      /// </summary>
      public LantavoPixelSizeWithScalingComparer()
      {
      }

      /// <summary>
      /// Two sizes are equal when original width, height and original-to-target ratio all match;
      /// two nulls are equal, and one null is unequal.
      /// </summary>
      public bool Equals(LantavoPixelSizeWithScaling x, LantavoPixelSizeWithScaling y)
      {
        if (x != null && y != null)
        {
          return
            x.OriginalPixelSize.Height == y.OriginalPixelSize.Height &&
            x.OriginalPixelSize.Width == y.OriginalPixelSize.Width &&
            x.OriginalSizeToTargetSizeRatio == y.OriginalSizeToTargetSizeRatio;
        }
        else if (x == null && y == null)
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      /// <summary>
      /// Calculate the hash code. The dimension of the actual preview (in pixels) is taken into account.
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public int GetHashCode(LantavoPixelSizeWithScaling obj)
      {
        if (obj != null)
        {
          // Hashes by the target area, truncated to int; passing null throws instead of hashing.
          return (int)obj.TargetSize.Area;
        }
        else
        {
          throw new ArgumentNullException(nameof(obj));
        }
      }
    }
  }
}
