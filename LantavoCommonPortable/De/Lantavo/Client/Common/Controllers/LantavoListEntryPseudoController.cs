/*
 * Keeps three nested read-only views of list entries, rebuilt from whatever RetrieveListEntries
 * returns: all entries, the visible ones among them, and the active ones among the visible.
 * Subclasses supply RetrieveListEntries and the batch AddOrUpdateListEntriesAsync, and call
 * UpdateCollectionsAsync to refresh. That call goes through a task execution helper whose worker
 * fetches the entries and rebuilds the collections inside a dispatcher callback under the
 * Synchronization lock. It then raises one event for each collection that reports a change,
 * followed by a general ListEntriesUpdated event. Lookups by id take the same lock.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace De.Lantavo.Client.Common.Controllers
{
   /// <summary>
   /// Carries the three change flags out of the dispatcher callback, so the events can be raised
   /// after the callback has returned and the lock is released.
   /// </summary>
   internal sealed class LantavoListEntryControllerDispatcherHelperResult
   {
      public bool AllListEntriesUpdated { get; set; }
      public bool VisibleListEntriesUpdated { get; set; }
      public bool ActiveListEntriesUpdated { get; set; }
   }

   public abstract class LantavoListEntryPseudoController<T> : LantavoControllerBase, ILantavoListEntryController<T>
      where T : class, ILantavoListEntry
   {
      /// <summary>
      /// Predicate that keeps an entry out of the visible collection, and therefore out of the
      /// active one too; a null argument becomes a predicate that excludes nothing.
      /// </summary>
      private readonly Func<T, bool> _excludeFromVisibleListEntries;
      private readonly ObservableCollection<T> _allListEntries = new();
      private readonly ObservableCollection<T> _visibleListEntries = new();
      private readonly ObservableCollection<T> _activeListEntries = new();
      /// <summary>
      /// Its worker is UpdateCollectionsViaExecutionHelperAsync, and UpdateCollectionsAsync is the
      /// only code here that runs it.
      /// </summary>
      private readonly LantavoTaskExecutionHelper _executorUpdateCollections;

      public ReadOnlyObservableCollection<T> AllListEntries { get; }
      public ReadOnlyObservableCollection<T> VisibleListEntries { get; }
      public ReadOnlyObservableCollection<T> ActiveListEntries { get; }
      /// <summary>
      /// Lock object shared by the id lookups and the rebuild step.
      /// </summary>
      public object Synchronization { get; } = new();

      protected LantavoListEntryPseudoController()
         : this(null)
      {
      }

      protected LantavoListEntryPseudoController(Func<T, bool> excludeFromVisibleListEntries)
         : base(true)
      {
         _excludeFromVisibleListEntries = excludeFromVisibleListEntries ?? (_ => false);
         AllListEntries = new ReadOnlyObservableCollection<T>(_allListEntries);
         VisibleListEntries = new ReadOnlyObservableCollection<T>(_visibleListEntries);
         ActiveListEntries = new ReadOnlyObservableCollection<T>(_activeListEntries);
         _executorUpdateCollections = new LantavoTaskExecutionHelper("ListEntryPseudoController-UpdateCollections")
            .SetWorker(UpdateCollectionsViaExecutionHelperAsync);
      }

      /// <summary>
      /// Clears the three backing collections directly, without taking the Synchronization lock and
      /// without raising any update event.
      /// </summary>
      public void Reset()
      {
         _allListEntries.Clear();
         _visibleListEntries.Clear();
         _activeListEntries.Clear();
      }

      public T FindActiveListEntryById(int id)
      {
         lock (Synchronization)
         {
            // Searches only the active view, so an entry that exists but is hidden or inactive
            // gives null; with duplicate ids the first match wins.
            return ActiveListEntries
               .FirstOrDefault(x => x.Id == id);
         }
      }

      public T FindAllListEntryById(int id)
      {
         lock (Synchronization)
         {
            return AllListEntries
               .FirstOrDefault(x => x.Id == id);
         }
      }

      public abstract Task<IEnumerable<(string, int, bool)>> AddOrUpdateListEntriesAsync(IEnumerable<T> entries);

      public Task<IEnumerable<(string, int, bool)>> AddOrUpdateListEntryAsync(T entry)
      {
         if (entry == null)
            throw new ArgumentNullException(nameof(entry));

         // Wraps the single entry in a one-element array and forwards it to the abstract batch
         // overload.
         return AddOrUpdateListEntriesAsync(new[] { entry });
      }

      public Task<IEnumerable<(string, int, bool)>> AddOrUpdateListEntriesAsync(IEnumerable<ILantavoListEntry> entries)
      {
         if (entries == null)
            throw new ArgumentNullException(nameof(entries));

         var convertedEntries = new List<T>();
         foreach (var entry in entries)
         {
            // Items that are not of type T, null items included, are skipped with a warning
            // instead of failing the batch, so the result covers only the entries that matched.
            if (entry is T converted)
               convertedEntries.Add(converted);
            else
               LantavoTracer.TraceWarning("Unexpected data type");
         }
         return AddOrUpdateListEntriesAsync(convertedEntries);
      }

      public abstract IEnumerable<T> RetrieveListEntries();
      protected Task UpdateCollectionsAsync()
         => _executorUpdateCollections.RunAsync(nameof(UpdateCollectionsAsync));

      private async Task UpdateCollectionsViaExecutionHelperAsync()
      {
         // A null result is treated as an empty list, which empties all three collections.
         var retrievedListEntries = RetrieveListEntries() ?? Array.Empty<T>();
         var updateCollectionResult = await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
         {
            lock (Synchronization)
            {
            var result = new LantavoListEntryControllerDispatcherHelperResult();
            // Holds all non-null retrieved entries, not only the active ones.
            var activeEntries = retrievedListEntries.Where(x => x != null).ToList();
            // The lambda copies content from a retrieved entry into the existing entry with the
            // same id.
            result.AllListEntriesUpdated = _allListEntries.UpdateFrom(activeEntries, LantavoListEntry.IdComparer, (entry, other) => entry.CopyContentFrom(other));
            // Reads _allListEntries after its merge, so the visible set is built from the merged
            // instances; for example, an entry with IsVisible true and IsActive false ends up in
            // all and visible but not in active.
            var visibleEntries = _allListEntries.Where(x => x.IsVisible && !_excludeFromVisibleListEntries(x)).ToList();
            result.VisibleListEntriesUpdated = _visibleListEntries.UpdateFrom(visibleEntries, LantavoListEntry.IdComparer);
            // Active is taken from visible, so an entry with IsActive true but IsVisible false
            // appears only in the all collection.
            var activeVisibleEntries = _visibleListEntries.Where(x => x.IsActive).ToList();
            result.ActiveListEntriesUpdated = _activeListEntries.UpdateFrom(activeVisibleEntries, LantavoListEntry.IdComparer);
            return result;
            }
         }).ConfigureAwait(false);
         // Because of ConfigureAwait(false), these events may be raised on a thread other than the
         // dispatcher's.
         if (updateCollectionResult.AllListEntriesUpdated)
            OnAllListEntriesUpdatedSuccessfully();
         if (updateCollectionResult.VisibleListEntriesUpdated)
            OnVisibleListEntriesUpdatedSuccessfully();
         if (updateCollectionResult.ActiveListEntriesUpdated)
            OnActiveListEntriesUpdatedSuccessfully();
         // Raised on every run, even when none of the three collections changed.
         OnListEntriesUpdated();
      }

      public event EventHandler<EventArgs> AllListEntriesUpdatedSuccessfully;
      private void OnAllListEntriesUpdatedSuccessfully()
         => AllListEntriesUpdatedSuccessfully.Raise(this, EventArgs.Empty);

      public event EventHandler<EventArgs> VisibleListEntriesUpdatedSuccessfully;
      private void OnVisibleListEntriesUpdatedSuccessfully()
         => VisibleListEntriesUpdatedSuccessfully.Raise(this, EventArgs.Empty);

      public event EventHandler<EventArgs> ListEntriesUpdated;
      private void OnListEntriesUpdated()
         => ListEntriesUpdated.Raise(this, EventArgs.Empty);

      public event EventHandler<EventArgs> ActiveListEntriesUpdatedSuccessfully;
      private void OnActiveListEntriesUpdatedSuccessfully()
         => ActiveListEntriesUpdatedSuccessfully.Raise(this, EventArgs.Empty);
   }
}
