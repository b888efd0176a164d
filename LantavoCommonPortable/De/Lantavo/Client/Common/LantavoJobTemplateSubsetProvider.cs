using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Provides a <see cref="LantavoJobTemplateSubset" />-<see cref="ObservableCollection{T}" /> which contains all
    /// subsets currently available in the <see cref="ILantavoJobItemsController" />.
    /// </summary>
    public class LantavoJobTemplateSubsetProvider : ILantavoJobTemplateSubsetProvider
    {
        /// <summary>
        /// The collection of <see cref="LantavoJobTemplateSubset" /> items.
        /// </summary>
        public ObservableCollection<LantavoJobTemplateSubset> JobTemplateSubsets { get; } = new ObservableCollection<LantavoJobTemplateSubset>();

        private readonly ILantavoJobItemsController _controller;
        private readonly ILantavoAuthenticationProvider _authenticationProvider;

        /// <summary>
        /// Creates a new instance of <see cref="LantavoJobTemplateSubsetProvider" />.
        /// </summary>
        /// <param name="controller">The controller to use.</param>
        /// <param name="authenticationProvider">The authentication provider to use.</param>
        public LantavoJobTemplateSubsetProvider(ILantavoJobItemsController controller, ILantavoAuthenticationProvider authenticationProvider)
        {
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));
            _authenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));

            // The list is filled once before subscribing. After that, every handler below rebuilds
            // the whole filtered list instead of patching single entries.
            UpdateActiveList();
            _authenticationProvider.PropertyChanged += AuthenticationProvider_PropertyChanged;
            _controller.JobTemplateSubsets.CollectionChanged += JobTemplateSubsets_CollectionChanged;
            // Subsets that are already present are hooked here. Subsets added later are hooked in
            // the collection handler, so an IsPrivate change on any of them triggers a re-filter.
            foreach (LantavoJobTemplateSubset subset in _controller.JobTemplateSubsets)
            {
                subset.PropertyChanged += JobTemplateSubset_PropertyChanged;
            }
        }

        /// <summary>
        /// Event handler for <see cref="ILantavoJobItemsController.JobTemplateSubsets" />.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="e">The event arguments.</param>
        private void JobTemplateSubsets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // The list is re-filtered for every action. Item handlers are only hooked on Add
                // and unhooked on Remove; Replace, Move and Reset only re-filter.
                UpdateActiveList();
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (object newItem in e.NewItems)
                    {
                        ((INotifyPropertyChanged)newItem).PropertyChanged += JobTemplateSubset_PropertyChanged;
                    }
                }
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (object oldItem in e.OldItems)
                    {
                        ((INotifyPropertyChanged)oldItem).PropertyChanged -= JobTemplateSubset_PropertyChanged;
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions are traced and swallowed, so a failure here never propagates into the
                // code that raised the event.
                LantavoTracer.TraceException(exception);
            }
        }
        /// <summary>
        /// Event handler for <see cref="ILantavoAuthenticationProvider.Authentication" />.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="e">The event arguments.</param>
        private void AuthenticationProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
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
        /// <summary>
        /// Event handler for <see cref="LantavoJobTemplateSubset.IsPrivate" />.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="e">The event arguments.</param>
        private void JobTemplateSubset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(LantavoJobTemplateSubset.IsPrivate))
                {
                    UpdateActiveList();
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Occurs when the contents of <see cref="JobTemplateSubsets" /> have changed.
        /// </summary>
        public event EventHandler<EventArgs> JobTemplateSubsetsChanged;
        /// <summary>
        /// Raises <see cref="JobTemplateSubsetsChanged" />.
        /// </summary>
        private void OnJobTemplateSubsetsChanged()
        {
            LantavoNewToolsPortable.Raise(JobTemplateSubsetsChanged, this, EventArgs.Empty);
        }
        /// <summary>
        /// Updates the <see cref="JobTemplateSubsets" /> contents.
        /// </summary>
        private void UpdateActiveList()
        {
            // With no authenticated user the id "-1" is used. A private subset is then shown only
            // if its UserSid is "-1", while public subsets stay visible.
            string currentUserSid = _authenticationProvider.Authentication?.User?.Sid ?? "-1";
            // ToList takes the snapshot now, on the calling thread. The dispatched callback then
            // applies this result rather than evaluating the query later against a changed source.
            List<LantavoJobTemplateSubset> filteredList = _controller.JobTemplateSubsets
                .Where(x => !x.IsPrivate || x.UserSid == currentUserSid)
                .ToList();

            // The collection update and JobTemplateSubsetsChanged run together on the dispatcher,
            // so the event is raised only after JobTemplateSubsets holds the new contents.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                JobTemplateSubsets.UpdateCollectionFrom(filteredList, LantavoJobTemplateSubset.IdComparer);
                OnJobTemplateSubsetsChanged();
            });
        }
    }
}
