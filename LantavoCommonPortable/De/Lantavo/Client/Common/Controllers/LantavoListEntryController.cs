/*
 * Keeps three nested read-only views of list entries (all, visible, active) in step with the
 * server. When the change registered for the concrete type fires, the execution helper runs
 * UpdateCollectionsViaExecutionHelperAsync. That method retrieves entries while logged on and
 * rebuilds all, then visible from all, then active from visible under the Synchronization lock. It
 * then may write XML files and raises update events. Writes go the other way through
 * AddOrUpdateListEntriesAsync, which renames new entries to avoid duplicate display names and
 * hands them to the transmit delegate. The change is mapped to the update only in
 * FinalizeConstructor, which derived constructors call last.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace De.Lantavo.Client.Common.Controllers
{
  public abstract class LantavoListEntryController<T> : LantavoController
                                                  , ILantavoListEntryController<T>
                                                  , ILantavoDownloadAcceptor
                                                  , INotifyPropertyChanged
                                                  where T : class, ILantavoListEntry
  {

    #region Private readonly elements

    /// <summary>
    /// Backing stores for the public read-only views; within this class only
    /// UpdateCollectionsViaExecutionHelperAsync changes them.
    /// </summary>
    private readonly ObservableCollection<T> _allListEntries = new ObservableCollection<T>();
    private readonly ObservableCollection<T> _visibleListEntries = new ObservableCollection<T>();
    private readonly ObservableCollection<T> _activeListEntries = new ObservableCollection<T>();

    /// <summary>
    /// Extra filter for the visible view: an entry for which it returns true stays in
    /// AllListEntries but never reaches VisibleListEntries or ActiveListEntries.
    /// </summary>
    private readonly Func<T, bool> _excludeFromVisibleListEntries;
    /// <summary>
    /// Either delegate may be null. Without retrieval the collections are rebuilt from an empty
    /// sequence, and without transmission add/update calls return an empty result.
    /// </summary>
    private readonly Func<ILantavoCommunicationContext, Task<IEnumerable<T>>> _retrieveListEntriesAsync;
    private readonly Func<ILantavoCommunicationContext, IEnumerable<T>, Task<IEnumerable<(string, int, bool)>>> _transmitListEntriesAsync;
    /// <summary>
    /// The change that triggers a collection update, combined with the update helper in
    /// FinalizeConstructor.
    /// </summary>
    private readonly LantavoChanges _updateChange;
    private readonly LantavoTaskExecutionHelper _executorUpdateCollections;

    #endregion //Private readonly elements

    #region Public properties

    /// <summary>
    /// Public lock object shared by every read and rebuild of the collections, so callers outside
    /// can take it too and avoid seeing an update half done.
    /// </summary>
    public object Synchronization { get; } = new object();

    /// <summary>
    /// Read-only wrappers over the private collections: consumers see every change and its
    /// notifications but cannot modify the entries lists.
    /// </summary>
    public ReadOnlyObservableCollection<T> AllListEntries { get; }

    public ReadOnlyObservableCollection<T> VisibleListEntries { get; }

    public ReadOnlyObservableCollection<T> ActiveListEntries { get; }

    #endregion //Public properties

    #region Constructor

    /// <summary>
    /// Overload without an exclusion predicate; it forwards null, so no entry is excluded.
    /// </summary>
    protected LantavoListEntryController([NotNull] ILantavoCommunicationContext communicationContext
                                   , [NotNull] ILantavoChangesManager changesManager
                                   , [NotNull] ILantavoConnectionController connectionController
                                   , Func<ILantavoCommunicationContext, Task<IEnumerable<T>>> retrieveListEntriesAsync
                                   , Func<ILantavoCommunicationContext, IEnumerable<T>, Task<IEnumerable<(string, int, bool)>>> transmitListEntriesAsync
                                   , LantavoChanges updateChange)
      : this(communicationContext
           , changesManager
           , connectionController
           , null
           , retrieveListEntriesAsync
           , transmitListEntriesAsync
           , updateChange)
    { }

    protected LantavoListEntryController([NotNull] ILantavoCommunicationContext communicationContext
                                   , [NotNull] ILantavoChangesManager changesManager
                                   , [NotNull] ILantavoConnectionController connectionController
                                   , Func<T, bool> excludeFromVisibleListEntries
                                   , Func<ILantavoCommunicationContext, Task<IEnumerable<T>>> retrieveListEntriesAsync
                                   , Func<ILantavoCommunicationContext, IEnumerable<T>, Task<IEnumerable<(string, int, bool)>>> transmitListEntriesAsync
                                   , LantavoChanges updateChange)
      : base(communicationContext, changesManager, connectionController)
    {
      AllListEntries = new ReadOnlyObservableCollection<T>(_allListEntries);
      VisibleListEntries = new ReadOnlyObservableCollection<T>(_visibleListEntries);
      ActiveListEntries = new ReadOnlyObservableCollection<T>(_activeListEntries);
      // A null predicate becomes one that excludes nothing, so the rebuild can call it without a
      // check.
      _excludeFromVisibleListEntries = excludeFromVisibleListEntries ?? (x => false);
      _retrieveListEntriesAsync = retrieveListEntriesAsync;
      _transmitListEntriesAsync = transmitListEntriesAsync;
      _updateChange = updateChange;

      // The helper runs the update worker; the change mapping built in FinalizeConstructor is what
      // starts it.
      _executorUpdateCollections = new LantavoTaskExecutionHelper("ListEntryController-UpdateCollections")
        .SetWorker(UpdateCollectionsViaExecutionHelperAsync);
    }

    protected override bool FinalizeConstructor(Func<Task> doSomethingAsync, ChangeDictionary changeDictionary, params LantavoTaskExecutionHelper[] additionalExecutionHelpers)
    {
      // The type's own change is always mapped to the collection update first, and then any pairs
      // from the derived class are added.
      var combinedChangeDictionary = new ChangeDictionary
      {
        { _updateChange, _executorUpdateCollections }
      };
      if (changeDictionary != null)
        foreach (var pair in changeDictionary)
          combinedChangeDictionary.Add(pair.Key, pair.Value);

      return base.FinalizeConstructor(doSomethingAsync, combinedChangeDictionary, additionalExecutionHelpers);
    }

    #endregion //Constructor

    #region Methods

    [CanBeNull]
    public T FindActiveListEntryById(int id)
    {
      lock (Synchronization)
        return ActiveListEntries.FirstOrDefault(x => x.Id == id);
    }

    [CanBeNull]
    public T FindAllListEntryById(int id)
    {
      lock (Synchronization)
        return AllListEntries.FirstOrDefault(x => x.Id == id);
    }

    /// <summary>
    /// Wraps the entry in a one-element array and uses the common add/update path.
    /// </summary>
    public Task<IEnumerable<(string, int, bool)>> AddOrUpdateListEntryAsync([NotNull] T entry)
    {
      if (entry == null)
        throw new ArgumentNullException(nameof(entry));

      return AddOrUpdateListEntriesAsync(new[] { entry });
    }

    public Task<IEnumerable<(string, int, bool)>> AddOrUpdateListEntriesAsync([NotNull] IEnumerable<T> entries)
    {
      if (entries == null)
        throw new ArgumentNullException(nameof(entries));

      if (_transmitListEntriesAsync == null)
      {
        LantavoTracer.TraceWarning("No transmit-delegate available!");
        return Task.FromResult(Enumerable.Empty<(string, int, bool)>());
      }

      // Null elements are dropped; if nothing is left, the service is not called and an empty
      // result is returned.
      var localEntries = entries.Where(x => x != null).ToList();
      if (!localEntries.Any())
        return Task.FromResult(Enumerable.Empty<(string, int, bool)>());

      // Renaming reads VisibleListEntries, so it holds the same lock the collection rebuild takes.
      lock (Synchronization)
        CheckAndUpdateDisplayName(localEntries);

      // Returns the transmit delegate's task as it is; the local collections are not changed here.
      return _transmitListEntriesAsync(CommunicationContext, localEntries);
    }

    public Task<IEnumerable<(string, int, bool)>> AddOrUpdateListEntriesAsync([NotNull] IEnumerable<ILantavoListEntry> entries)
    {
      if (entries == null)
        throw new ArgumentNullException(nameof(entries));

      // Elements that are not a T, null ones included, are traced and dropped before the typed
      // overload runs.
      var localEntries = new List<T>();
      foreach (var entry in entries)
        if (entry is T lantavoEntry)
          localEntries.Add(lantavoEntry);
        else
          LantavoTracer.TraceWarning("Unexpected data type");

      return AddOrUpdateListEntriesAsync(localEntries);
    }

    // Adapt the DisplayName to achieve good item naming (PREC-746).
    private void CheckAndUpdateDisplayName(List<T> entries)
    {
      foreach (var item in entries)
      {
        // Entries with an Id above 0 keep their name; only those with Id 0 or less are renamed.
        if (item.Id > 0)
          continue;

        var sequence = 1;
        var displayName = item.DisplayName;
        // Numbering restarts at 1 for each entry and checks only visible entries of the same
        // UserSid. Example: "Scan" and "Scan (1)" exist for that user, so "Scan" becomes "Scan
        // (1)", then "Scan (2)", which is free and is assigned.
        while (VisibleListEntries.FirstOrDefault(x => x.DisplayName == displayName && x.UserSid == item.UserSid) != null)
          displayName = $"{item.DisplayName} ({sequence++})";
        item.DisplayName = displayName;
      }
    }

    private async Task UpdateCollectionsViaExecutionHelperAsync()
    {
      // Retrieval needs a logged-on connection and a delegate; otherwise, as with a null result,
      // an empty sequence is used.
      var retrieve = ConnectionController.IsLoggedOn
        && _retrieveListEntriesAsync != null;
      var retrievedListEntries = (retrieve
        ? await _retrieveListEntriesAsync(CommunicationContext).ConfigureAwait(false)
        : null) ?? Enumerable.Empty<T>();

      // The rebuild runs through LantavoDispatcherHelper, and its three change flags come back in
      // the result object to be acted on after it.
      var updateResult = await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
      {
        var result = new LantavoListEntryControllerDispatcherHelperResult();

        var retrievedListEntriesAsList = retrievedListEntries.Where(x => x != null).ToList();
        lock (Synchronization)
        {
          // Entries are matched with IdComparer, and the callback calls CopyContentFrom on a
          // matched entry.
          result.AllListEntriesUpdated = _allListEntries.UpdateFrom(retrievedListEntriesAsList, LantavoListEntry.IdComparer, (entry, other) => entry.CopyContentFrom(other));
          _allListEntries.ReorderCollection(LantavoListEntry.SortComparer);

          // Order matters here. Visible is taken from the freshly updated all collection and
          // active from visible, so an active entry is always also visible and not excluded.
          var visibleListEntries = _allListEntries.Where(x => x.IsVisible && !_excludeFromVisibleListEntries(x)).ToList();
          // Visible and active receive instances taken from the all collection, so no content copy
          // callback is passed; each view is re-sorted after its update.
          result.VisibleListEntriesUpdated = _visibleListEntries.UpdateCollectionFrom(visibleListEntries, LantavoListEntry.IdComparer);
          _visibleListEntries.ReorderCollection(LantavoListEntry.SortComparer);

          var activeListEntries = _visibleListEntries.Where(x => x.IsActive).ToList();
          result.ActiveListEntriesUpdated = _activeListEntries.UpdateCollectionFrom(activeListEntries, LantavoListEntry.IdComparer);
          _activeListEntries.ReorderCollection(LantavoListEntry.SortComparer);
        }

        return result;
      }).ConfigureAwait(false);

      // XML files are considered only after a real retrieval and get the unfiltered retrieved
      // sequence; WriteXmlFiles skips its null entries.
      if (retrieve)
        WriteListEntriesIfRequired(retrievedListEntries);

      // Events are raised after the lock is released and only for views reported as changed, while
      // ListEntriesUpdated is raised on every run.
      if (updateResult.AllListEntriesUpdated)
        OnAllListEntriesUpdatedSuccessfully();
      if (updateResult.VisibleListEntriesUpdated)
        OnVisibleListEntriesUpdatedSuccessfully();
      if (updateResult.ActiveListEntriesUpdated)
        OnActiveListEntriesUpdatedSuccessfully();

      OnListEntriesUpdated();
    }

    private void WriteListEntriesIfRequired(IEnumerable<T> entries)
    {
      // Writing happens only for a client with the Preconfiguration flag whose server type is not
      // offline.
      if (!ConnectionController.ClientType.HasFlag(LantavoClientTypes.Preconfiguration)
       || CommunicationContext.ServerType.IsOffline())
        return;

      // Dispatches on the simple name of T to choose the item type written; any other type only
      // traces a debug message.
      switch (typeof(T).Name)
      {
        case nameof(LantavoScanQualityPreset):
          WriteXmlFiles<LantavoScanQualityPreset>(entries);
          break;
        case nameof(LantavoFontEntry):
          WriteXmlFiles<LantavoFontEntry>(entries);
          break;
        case nameof(LantavoImageEntry):
          WriteXmlFiles<LantavoImageEntry>(entries);
          break;
        case nameof(LantavoStampPreset):
          WriteXmlFiles<LantavoStampPreset>(entries);
          break;
        case nameof(LantavoPageSizeHelper):
          WriteXmlFiles<LantavoPageSize>(entries);
          break;
        case nameof(LantavoPageSizeGroupHelper):
          WriteXmlFiles<LantavoPageSizeGroup>(entries);
          break;
        case nameof(LantavoPageSizeMainGroup):
          WriteXmlFiles<LantavoPageSizeMainGroup>(entries);
          break;
        case nameof(LantavoFileFormatOutputPreset):
          WriteXmlFiles<LantavoFileFormatOutputPreset>(entries);
          break;
        default:
          LantavoTracer.TraceDebug($"{typeof(T).Name}: writing XML files not required.");
          break;
      }
    }

    private void WriteXmlFiles<TItem>(IEnumerable<T> entries) where TItem : class, ILantavoListEntry, new()
    {
      // Null entries are skipped, and with a null entries argument items is null too.
      var items = entries?.Select(entry =>
                     {
                       var item = default(TItem);
                       if (entry != null)
                       {
                         // Each entry is copied into a new TItem, so the written items are
                         // separate objects from the collection entries, and the list is ordered
                         // by Id.
                         item = new TItem();
                         item.CopyContentFrom(entry);
                       }
                       return item;
                     })
            .Where(x => x != null)
            .OrderBy(x => x.Id)
            .ToList();
      // A result without a value is only traced, and the trace names TItem in parentheses when it
      // differs from T.
      var result = CommunicationContext.WriteXmlFiles(items);
      if (!result.HasValue)
        LantavoTracer.TraceDebug($"{typeof(T).Name}: writing XML files not possible.{(typeof(T) == typeof(TItem) ? string.Empty : LantavoTracer.Format(" ({0})", typeof(TItem).Name))}");
    }

    #endregion //Methods

    #region Events

    /// <summary>
    /// Raised near the end of a collection update, only when UpdateFrom reported a change to the
    /// all collection.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public event EventHandler<EventArgs> AllListEntriesUpdatedSuccessfully;
    private void OnAllListEntriesUpdatedSuccessfully()
    {
      AllListEntriesUpdatedSuccessfully.Raise(this, EventArgs.Empty);
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public event EventHandler<EventArgs> VisibleListEntriesUpdatedSuccessfully;
    private void OnVisibleListEntriesUpdatedSuccessfully()
    {
      VisibleListEntriesUpdatedSuccessfully.Raise(this, EventArgs.Empty);
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public event EventHandler<EventArgs> ActiveListEntriesUpdatedSuccessfully;
    private void OnActiveListEntriesUpdatedSuccessfully()
    {
      ActiveListEntriesUpdatedSuccessfully.Raise(this, EventArgs.Empty);
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public event EventHandler<EventArgs> ListEntriesUpdated;
    private void OnListEntriesUpdated()
    {
      ListEntriesUpdated.Raise(this, EventArgs.Empty);
    }

    #endregion
  }
}
