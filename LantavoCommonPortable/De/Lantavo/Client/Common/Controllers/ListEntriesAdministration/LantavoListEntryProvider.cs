/*
 * Keeps a read-only copy of the controller's active list entries that holds public entries and the
 * private entries owned by the signed-in user. The copy is rebuilt on construction, after each
 * successful update reported by the controller, and whenever the authentication provider's
 * Authentication property changes. Each rebuild snapshots the filtered entries under the
 * controller's Synchronization lock. It then hands the snapshot to LantavoDispatcherHelper, which
 * applies it under this provider's own Synchronization lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using JetBrains.Annotations;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration
{
    /// <summary>
    /// LantavoListEntryProvider is the base class providing a collection of ILantavoListEntry-derived objects.
    /// </summary>
    /// <typeparam name="T">The element type.</typeparam>
    public class LantavoListEntryProvider<T> : ILantavoListEntryProvider<T>
        where T : class, ILantavoListEntry
    {
        /// <summary>
        /// Backing collection of ActiveListEntries; it is changed only inside the dispatched action
        /// in UpdateActiveList.
        /// </summary>
        private readonly ObservableCollection<T> _activeListEntries = new ObservableCollection<T>();
        private readonly ILantavoListEntryController<T> _controller;
        private readonly ILantavoAuthenticationProvider _authenticationProvider;

        /// <summary>
        /// Read-only view over _activeListEntries; derived finders lock Synchronization while they
        /// search it.
        /// </summary>
        public ReadOnlyObservableCollection<T> ActiveListEntries { get; }

        public object Synchronization { get; } = new object();

        /// <summary>
        /// Constructor:
        /// </summary>
        /// <param name="controller">The ILantavoListEntryController</param>
        /// <param name="authenticationProvider">The ILantavoAuthenticationProvider</param>
        public LantavoListEntryProvider(
            [NotNull] ILantavoListEntryController<T> controller,
            [NotNull] ILantavoAuthenticationProvider authenticationProvider)
        {
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));
            _authenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));
            ActiveListEntries = new ReadOnlyObservableCollection<T>(_activeListEntries);

            // Both subscriptions are made before the first UpdateActiveList, so a change raised
            // during construction still triggers a rebuild.
            _authenticationProvider.PropertyChanged += AuthenticationProvider_PropertyChanged;
            _controller.ActiveListEntriesUpdatedSuccessfully += Controller_ActiveListEntriesUpdatedSuccessfully;

            UpdateActiveList();
        }

        public T FindActiveListEntryById(int id)
        {
            return ActiveListEntries.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Searches the controller's AllListEntries under the controller's lock; the privacy filter
        /// of the active copy is not applied here.
        /// </summary>
        public T FindAllListEntryById(int id)
        {
            lock (_controller.Synchronization)
            {
                return _controller.AllListEntries.FirstOrDefault(x => x.Id == id);
            }
        }

        /// <summary>
        /// Exceptions are traced rather than rethrown, so a failed rebuild does not propagate into
        /// the controller that raised the event.
        /// </summary>
        private void Controller_ActiveListEntriesUpdatedSuccessfully(object sender, EventArgs e)
        {
            try
            {
                UpdateActiveList();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void AuthenticationProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only a change of Authentication triggers a rebuild, because the current user SID
                // used by the filter comes from it.
                if (e.PropertyName == nameof(ILantavoAuthenticationProvider.Authentication))
                {
                    UpdateActiveList();
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void UpdateActiveList()
        {
            // Falls back to "-1" when there is no authentication, user or SID. In that case a
            // private entry is kept only if its UserSid is "-1", while public entries are always
            // kept.
            var currentUserSid = _authenticationProvider.Authentication?.User?.Sid ?? "-1";

            IEnumerable<T> filteredList;
            lock (_controller.Synchronization)
            {
                // ToList runs the query inside the controller lock; without it, the lazy Where
                // would be evaluated later on the dispatcher, outside that lock.
                filteredList =
                    _controller.ActiveListEntries.Where(
                        x => !x.IsPrivate || x.UserSid == currentUserSid).ToList();
            }

            // The returned task is not awaited, so ActiveListEntries reflects the new snapshot
            // only after the dispatcher runs the action.
            LantavoDispatcherHelper.RunNormalPriorityAsync(
                () =>
                {
                    lock (Synchronization)
                    {
                        // Brings the collection in line with the snapshot, with items compared by
                        // LantavoListEntry.IdComparer.
                        _activeListEntries.UpdateCollectionFrom(filteredList, LantavoListEntry.IdComparer);
                    }
                });
        }
    }
}
