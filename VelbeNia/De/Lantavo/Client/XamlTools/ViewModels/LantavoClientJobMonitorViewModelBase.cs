using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Helpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    #region using
    #endregion using

    /// <summary>
    /// Base type for the job monitor view models
    /// </summary>
    public abstract class LantavoClientJobMonitorViewModelBase : LantavoClientJobCollectionViewModelBase, ILantavoAllowDragDrop
    {
        /// <summary>
        /// Raise the OnPropertyChanged with this string for PendingJobsQueueStatus
        /// </summary>
        public const string PendingJobsQueueStatusPropertyName = "PendingJobsQueueStatus";

        #region AllowDragDrop property

        /// <summary>
        /// Backing field for <see cref="AllowDragDrop"/>
        /// </summary>
        private bool _allowDragDrop;

        /// <summary>
        /// Raise the OnPropertyChanged with this string for AllowDragDrop
        /// </summary>
        public const string AllowDragDropPropertyName = "AllowDragDrop";

        /// <summary>
        /// Gets the status of the pending jobs queue
        /// </summary>
        public LantavoPendingJobsQueueStatus PendingJobsQueueStatus => JobQueuesController.PendingJobsQueueStatus;

        /// <inheritdoc />
        public bool AllowDragDrop
        {
            get => _allowDragDrop;
            private set
            {
                // Only a real change raises the notification, so bindings are not refreshed when
                // the feature state is recalculated to the same value.
                if (_allowDragDrop != value)
                {
                    _allowDragDrop = value;
                    OnPropertyChanged(AllowDragDropPropertyName);
                }
            }
        }

        #endregion AllowDragDrop property

        #region MoveBottomCommand property

        /// <summary>
        /// Command "Move Bottom on jobs, if applicable"
        /// </summary>
        private RelayCommand _moveBottomCommand;

        /// <summary>
        /// Enable state for command <see cref="MoveBottomCommand"/>
        /// </summary>
        private bool _moveBottomCommandEnabled;

        /// <summary>
        /// Gets the command "Move Bottom on jobs, if applicable"
        /// </summary>
        public RelayCommand MoveBottomCommand => _moveBottomCommand ?? (_moveBottomCommand = new RelayCommand(MoveSelectedItemsBottom));

        /// <summary>
        /// Gets the enable state for command <see cref="MoveBottomCommand"/>
        /// </summary>
        public bool MoveBottomCommandEnabled
        {
            get => _moveBottomCommandEnabled;
            private set
            {
                if (_moveBottomCommandEnabled != value)
                {
                    _moveBottomCommandEnabled = value;
                    OnPropertyChanged(nameof(MoveBottomCommandEnabled));
                }
            }
        }

        /// <summary>
        /// Calculate the property <see cref="MoveBottomCommandEnabled"/>
        /// </summary>
        private void CalculateMoveBottomCommandEnabled()
        {
            // Move Bottom, Down, Up and Top share this one rule, so all four buttons are always
            // enabled or disabled together.
            MoveBottomCommandEnabled = HasSelectedMoveableItems();
        }

        #endregion MoveBottomCommand property

        #region MoveDownCommand property

        /// <summary>
        /// Command "Move Down on jobs, if applicable"
        /// </summary>
        private RelayCommand _moveDownCommand;

        /// <summary>
        /// Enable state for command <see cref="MoveDownCommand"/>
        /// </summary>
        private bool _moveDownCommandEnabled;

        /// <summary>
        /// Gets the command "Move Down on jobs, if applicable"
        /// </summary>
        public RelayCommand MoveDownCommand => _moveDownCommand ?? (_moveDownCommand = new RelayCommand(MoveSelectedItemsDown));

        /// <summary>
        /// Gets the enable state for command <see cref="MoveDownCommand"/>
        /// </summary>
        public bool MoveDownCommandEnabled
        {
            get => _moveDownCommandEnabled;
            private set
            {
                if (_moveDownCommandEnabled != value)
                {
                    _moveDownCommandEnabled = value;
                    OnPropertyChanged(nameof(MoveDownCommandEnabled));
                }
            }
        }

        /// <summary>
        /// Calculate the property <see cref="MoveDownCommandEnabled"/>
        /// </summary>
        private void CalculateMoveDownCommandEnabled()
        {
            MoveDownCommandEnabled = HasSelectedMoveableItems();
        }

        #endregion MoveDownCommand property

        #region MoveUpCommand property

        /// <summary>
        /// Command "Move Up on jobs, if applicable"
        /// </summary>
        private RelayCommand _moveUpCommand;

        /// <summary>
        /// Enable state for command <see cref="MoveUpCommand"/>
        /// </summary>
        private bool _moveUpCommandEnabled;

        /// <summary>
        /// Gets the command "Move Up on jobs, if applicable"
        /// </summary>
        public RelayCommand MoveUpCommand => _moveUpCommand ?? (_moveUpCommand = new RelayCommand(MoveSelectedItemsUp));

        /// <summary>
        /// Gets the enable state for command <see cref="MoveUpCommand"/>
        /// </summary>
        public bool MoveUpCommandEnabled
        {
            get => _moveUpCommandEnabled;
            private set
            {
                if (_moveUpCommandEnabled != value)
                {
                    _moveUpCommandEnabled = value;
                    OnPropertyChanged(nameof(MoveUpCommandEnabled));
                }
            }
        }

        /// <summary>
        /// Calculate the property <see cref="MoveUpCommandEnabled"/>
        /// </summary>
        private void CalculateMoveUpCommandEnabled()
        {
            MoveUpCommandEnabled = HasSelectedMoveableItems();
        }

        #endregion MoveUpCommand property

        #region MoveTopCommand property

        /// <summary>
        /// Command "Move Top on jobs, if applicable"
        /// </summary>
        private RelayCommand _moveTopCommand;

        /// <summary>
        /// Enable state for command <see cref="MoveTopCommand"/>
        /// </summary>
        private bool _moveTopCommandEnabled;

        /// <summary>
        /// Gets the command "Move Top on jobs, if applicable"
        /// </summary>
        public RelayCommand MoveTopCommand => _moveTopCommand ?? (_moveTopCommand = new RelayCommand(MoveSelectedItemsTop));

        /// <summary>
        /// Gets the enable state for command <see cref="MoveTopCommand"/>
        /// </summary>
        public bool MoveTopCommandEnabled
        {
            get => _moveTopCommandEnabled;
            private set
            {
                if (_moveTopCommandEnabled != value)
                {
                    _moveTopCommandEnabled = value;
                    OnPropertyChanged(nameof(MoveTopCommandEnabled));
                }
            }
        }

        /// <summary>
        /// Calculate the property <see cref="MoveTopCommandEnabled"/>
        /// </summary>
        private void CalculateMoveTopCommandEnabled()
        {
            MoveTopCommandEnabled = HasSelectedMoveableItems();
        }

        #endregion MoveTopCommand property

        #region ReverseOrderCommand property

        /// <summary>
        /// Command "Reverse Order on jobs, if applicable"
        /// </summary>
        private RelayCommand _reverseOrderCommand;

        /// <summary>
        /// Enable state for command <see cref="ReverseOrderCommand"/>
        /// </summary>
        private bool _reverseOrderCommandEnabled;

        /// <summary>
        /// Gets the command "Reverse Order on jobs, if applicable"
        /// </summary>
        public RelayCommand ReverseOrderCommand => _reverseOrderCommand ?? (_reverseOrderCommand = new RelayCommand(ReverseOrder));

        /// <summary>
        /// Gets the enable state for command <see cref="ReverseOrderCommand"/>
        /// </summary>
        public bool ReverseOrderCommandEnabled
        {
            get => _reverseOrderCommandEnabled;
            private set
            {
                if (_reverseOrderCommandEnabled != value)
                {
                    _reverseOrderCommandEnabled = value;
                    OnPropertyChanged(nameof(ReverseOrderCommandEnabled));
                }
            }
        }

        /// <summary>
        /// Calculate the property <see cref="ReverseOrderCommandEnabled"/>
        /// </summary>
        private void CalculateReverseOrderCommandEnabled()
        {
            // Reversing works on the whole queue, not the selection, so this depends only on the
            // queue holding at least one subset.
            ReverseOrderCommandEnabled = HasJobItemSubsets();
        }

        #endregion ReverseOrderCommand property

        #region PausePlayToggleCommand property

        /// <summary>
        /// Command "Pauses/plays the current JobQueue if possible"
        /// </summary>
        private RelayCommand _pausePlayToggleCommand;

        /// <summary>
        /// Enable state for command <see cref="PausePlayToggleCommand"/>
        /// </summary>
        private bool _pausePlayToggleCommandEnabled;

        /// <summary>
        /// Gets the command "Pauses/plays the current JobQueue if possible"
        /// </summary>
        public RelayCommand PausePlayToggleCommand => _pausePlayToggleCommand ?? (_pausePlayToggleCommand = new RelayCommand(PausePlayAction));

        /// <summary>
        /// Gets the enable state for command <see cref="PausePlayToggleCommand"/>
        /// </summary>
        public bool PausePlayToggleCommandEnabled
        {
            get => _pausePlayToggleCommandEnabled;
            private set
            {
                if (_pausePlayToggleCommandEnabled != value)
                {
                    _pausePlayToggleCommandEnabled = value;
                    OnPropertyChanged(nameof(PausePlayToggleCommandEnabled));
                }
            }
        }

        /// <summary>
        /// Calculate the property <see cref="PausePlayToggleCommandEnabled"/>
        /// </summary>
        private void CalculatePausePlayToggleCommandEnabled()
        {
            // Recalculated on login changes and feature changes only, not on selection changes,
            // because the rule ignores the selection.
            PausePlayToggleCommandEnabled = PauseResumeQueueAllowed();
        }

        #endregion PausePlayToggleCommand property

        #region ReopenCommand property

        /// <summary>
        /// Command "Reopen Job, if applicable"
        /// </summary>
        private RelayCommand _reopenCommand;

        /// <summary>
        /// Enable state for command <see cref="ReopenCommand"/>
        /// </summary>
        private bool _reopenCommandEnabled;

        /// <summary>
        /// Gets the command "Reopen Job, if applicable"
        /// </summary>
        public RelayCommand ReopenCommand => _reopenCommand ?? (_reopenCommand = new RelayCommand(ReopenJob));

        /// <summary>
        /// Gets the enable state for command <see cref="ReopenCommand"/>
        /// </summary>
        public bool ReopenCommandEnabled
        {
            get => _reopenCommandEnabled;
            private set
            {
                if (_reopenCommandEnabled != value)
                {
                    _reopenCommandEnabled = value;
                    OnPropertyChanged(nameof(ReopenCommandEnabled));
                }
            }
        }

        /// <summary>
        /// Calculate the property <see cref="ReopenCommandEnabled"/>
        /// </summary>
        private void CalculateReopenCommandEnabled()
        {
            // Recalculated on selection changes and on UnitaryStatus changes of a selected item,
            // since a job can become reopenable while it stays selected.
            ReopenCommandEnabled = HasSelectedReopenableItem();
        }

        #endregion ReopenCommand property

        #region HoldCommand property

        /// <summary>
        /// Command "Hold Job, if applicable"
        /// </summary>
        private RelayCommand _holdCommand;

        /// <summary>
        /// Enable state for command <see cref="HoldCommand"/>
        /// </summary>
        private bool _holdCommandEnabled;

        /// <summary>
        /// Gets the command "Hold Job, if applicable"
        /// </summary>
        public RelayCommand HoldCommand => _holdCommand ?? (_holdCommand = new RelayCommand(HoldJob));

        /// <summary>
        /// Gets the enable state for command <see cref="HoldCommand"/>
        /// </summary>
        public bool HoldCommandEnabled
        {
            get => _holdCommandEnabled;
            private set
            {
                if (_holdCommandEnabled != value)
                {
                    _holdCommandEnabled = value;
                    OnPropertyChanged(nameof(HoldCommandEnabled));
                }
            }
        }

        /// <summary>
        /// Calculate the property <see cref="HoldCommandEnabled"/>
        /// </summary>
        private void CalculateHoldCommandEnabled()
        {
            HoldCommandEnabled = HasSelectedHoldableItems();
        }

        #endregion HoldCommand property

        #region ReleaseCommand property

        /// <summary>
        /// Command "Release Job, if applicable"
        /// </summary>
        private RelayCommand _releaseCommand;

        /// <summary>
        /// Enable state for command <see cref="ReleaseCommand"/>
        /// </summary>
        private bool _releaseCommandEnabled;

        /// <summary>
        /// Gets the command "Release Job, if applicable"
        /// </summary>
        public RelayCommand ReleaseCommand => _releaseCommand ?? (_releaseCommand = new RelayCommand(ReleaseJob));

        /// <summary>
        /// Gets the enable state for command <see cref="ReleaseCommand"/>
        /// </summary>
        public bool ReleaseCommandEnabled
        {
            get => _releaseCommandEnabled;
            private set
            {
                if (_releaseCommandEnabled != value)
                {
                    _releaseCommandEnabled = value;
                    OnPropertyChanged(nameof(ReleaseCommandEnabled));
                }
            }
        }

        /// <summary>
        /// Calculate the property <see cref="ReleaseCommandEnabled"/>
        /// </summary>
        private void CalculateReleaseCommandEnabled()
        {
            ReleaseCommandEnabled = HasSelectedReleaseableItems();
        }

        #endregion ReleaseCommand property

        #region RemoveJobCommand property

        /// <summary>
        /// Command "Remove Job, if applicable"
        /// </summary>
        private RelayCommand _removeJobCommand;

        /// <summary>
        /// Enable state for command <see cref="RemoveJobCommand"/>
        /// </summary>
        private bool _removeJobCommandEnabled;

        /// <summary>
        /// Gets the command "Remove Job, if applicable"
        /// </summary>
        public RelayCommand RemoveJobCommand => _removeJobCommand ?? (_removeJobCommand = new RelayCommand(RemoveJob));

        /// <summary>
        /// Gets the enable state for command <see cref="RemoveJobCommand"/>
        /// </summary>
        public bool RemoveJobCommandEnabled
        {
            get => _removeJobCommandEnabled;
            private set
            {
                if (_removeJobCommandEnabled != value)
                {
                    _removeJobCommandEnabled = value;
                    OnPropertyChanged(nameof(RemoveJobCommandEnabled));
                }
            }
        }

        /// <summary>
        /// Calculate the property <see cref="RemoveJobCommandEnabled"/>
        /// </summary>
        private void CalculateRemoveJobCommandEnabled()
        {
            RemoveJobCommandEnabled = HasSelectedRemovableItems();
        }

        #endregion RemoveJobCommand property

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoClientJobMonitorViewModelBase" /> class.
        /// </summary>
        /// <param name="connectionController">The <see cref="ILantavoConnectionController" /> to use.</param>
        /// <param name="jobQueuesController">The <see cref="ILantavoJobQueuesController" /> to use.</param>
        /// <param name="settingController">The <see cref="ILantavoSettingController" />to use.</param>
        /// <param name="jobItemsController">The <see cref="ILantavoJobItemsController" /> to use.</param>
        /// <param name="targetController">The <see cref="ILantavoTargetController" /> to use.</param>
        /// <param name="scannerController">The <see cref="ILantavoScannerController" /> to use.</param>
        /// <param name="featureManager">The <see cref="ILantavoFeatureManager" /> to use.</param>
        /// <param name="authenticationProvider">The <see cref="ILantavoAuthenticationProvider"/> to use.</param>
        protected LantavoClientJobMonitorViewModelBase(
            ILantavoConnectionController connectionController,
            ILantavoJobQueuesController jobQueuesController,
            ILantavoSettingController settingController,
            ILantavoJobItemsController jobItemsController,
            ILantavoTargetController targetController,
            ILantavoScannerController scannerController,
            ILantavoFeatureManager featureManager,
            ILantavoAuthenticationProvider authenticationProvider)
            : base(LantavoJobQueue.PendingJobsQueue, connectionController, jobQueuesController, settingController, jobItemsController, targetController, scannerController, featureManager, authenticationProvider)
        {
            // Both subscriptions are removed again in Cleanup; a handler added here must be
            // removed there too, or the controllers keep this view model alive.
            FeatureManager.FeaturesChanged += FeatureManager_FeaturesChanged;
            JobQueuesController.PropertyChanged += JobQueuesController_PropertyChanged;

            // Only these job types may be reopened from the pending queue; the job store sets the
            // same set.
            JobTypesForReopen = LantavoJobTypes.Scan | LantavoJobTypes.FMC | LantavoJobTypes.Cleaning;
            // Written to the field, not the property, because no view is bound yet during
            // construction and no notification is needed.
            _allowDragDrop = FeatureManager.FeatureActive("QueueAdmin");
        }

        /// <summary>
        /// Forward the notify property changed for the <see cref="PendingJobsQueueStatus"/>.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JobQueuesController_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only this one property is forwarded; other controller changes are ignored here.
            if (e.PropertyName == PendingJobsQueueStatusPropertyName)
                OnPropertyChanged(PendingJobsQueueStatusPropertyName);
        }

        /// <summary>
        /// Called when the active features changed.
        /// </summary>
        /// <param name="sender">The <see cref="object" /> which raised the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private async void FeatureManager_FeaturesChanged(object sender, System.EventArgs e)
        {
            // The handler is async void, so an exception escaping it could not be observed by the
            // caller; it is traced here instead.
            try
            {
                // The feature change can arrive off the UI thread, so the enable states and
                // AllowDragDrop are recalculated through the dispatcher, where the bindings read
                // them.
                await LantavoDispatcherHelper.RunNormalPriorityAsync(
                    () =>
                    {
                        CalculateMoveDownCommandEnabled();
                        CalculateMoveBottomCommandEnabled();
                        CalculateMoveUpCommandEnabled();
                        CalculateMoveTopCommandEnabled();
                        CalculateReverseOrderCommandEnabled();
                        CalculateReopenCommandEnabled();
                        CalculateHoldCommandEnabled();
                        CalculateReleaseCommandEnabled();
                        CalculateRemoveJobCommandEnabled();
                        CalculatePausePlayToggleCommandEnabled();
                        // Drag and drop reordering needs the QueueAdmin feature, the same check
                        // the constructor uses for the first value.
                        AllowDragDrop = FeatureManager.FeatureActive("QueueAdmin");
                    })
                    .ConfigureAwait(true);
            }
            catch (System.Exception exception)
            {
                exception.TraceException();
            }
        }

        /// <inheritdoc />
        public void MovePendingJobs(IEnumerable<LantavoJobItemSubset> items, int targetIndex)
        {
            // A null sequence, an empty sequence, or one holding only nulls does nothing, so the
            // controller is never called with an empty id list.
            if (items == null || !items.Any(x => x != null))
            {
                return;
            }

            // This is evaluated lazily; the ids are read when the controller enumerates them, not
            // here.
            IEnumerable<long> subsetToMove = items.Where(x => x != null).Select(x => x.Id);
            // targetIndex is an absolute position, so moveRelative is false here.
            JobQueuesController.MovePendingJobs(subsetToMove, targetIndex, false);
        }

        #endregion ctor

        #region private members

        /// <summary>
        /// Checks whether there are any job item subsets, used for <see cref="ReverseOrderCommandEnabled"/>
        /// </summary>
        private bool HasJobItemSubsets()
        {
            return JobItemSubsets != null && JobItemSubsets.Any();
        }

        /// <summary>
        /// Get the enable state for the UI button to Pause or Resume the queue
        /// </summary>
        /// <returns>True, if the button is allowed to be enabled, false when not.</returns>
        private bool PauseResumeQueueAllowed()
        {
            // Pause and resume need a logged on user and either the QueueEdit or the QueueAdmin
            // feature.
            return ConnectionController.IsLoggedOn && FeatureManager.FeatureActive(
                "QueueEdit",
                "QueueAdmin");
        }

        /// <summary>
        /// Validate if there is only one item selected in the list, which is treated and has a status which can be reopened.
        /// </summary>
        /// <returns><c>True</c> if there is only one job item selected which is treated and has a reopenable status, else <c>False</c>.</returns>
        private bool HasSelectedReopenableItem()
        {
            // Exactly one selected subset is required; selecting two jobs disables reopen even if
            // both qualify.
            return SelectedItems.OfType<LantavoJobItemSubset>().Count() == 1 &&
                   SelectedItemStatusValidation(
                       LantavoProcessingStatuses.Treated | LantavoProcessingStatuses.Error |
                       LantavoProcessingStatuses.Canceled, true) && FirstSelectedItemCanBeReopened();
        }

        /// <summary>
        /// Validate if there is at least one item selected in the list, which can be put onHold
        /// </summary>
        /// <returns><c>True</c> if there is at least one job item selected which can be put onHold, else <c>False</c>.</returns>
        private bool HasSelectedHoldableItems()
        {
            if (SelectedItems != null)
            {
                // Only items the user may act on are looped over, so selected jobs outside the
                // user's rights never enable the command.
                foreach (LantavoJobItemSubset item in SelectedItemsAllowedForUser())
                {
                    if (item == null)
                    {
                        continue;
                    }

                    var unitarySubset = item;

                    // One holdable item is enough; the loop stops at the first match.
                    if (unitarySubset.CanPutOnHold())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Validate if there is at least one item selected in the list, which can be released
        /// </summary>
        /// <returns><c>True</c> if there is at least one job item selected which can be resumed, else <c>False</c>.</returns>
        private bool HasSelectedReleaseableItems()
        {
            if (SelectedItems != null)
            {
                foreach (LantavoJobItemSubset item in SelectedItemsAllowedForUser())
                {
                    if (item == null)
                    {
                        continue;
                    }

                    var unitarySubset = item;

                    // One releasable item is enough; the loop stops at the first match.
                    if (unitarySubset.CanResume())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Validate if there is at least one item selected in the list, which has a status that can be modified
        /// </summary>
        /// <returns><c>True</c> if there is at least one job item selected which can be removed, else <c>False</c>.</returns>
        private bool HasSelectedRemovableItems()
        {
            if (SelectedItems != null)
            {
                foreach (LantavoJobItemSubset item in SelectedItemsAllowedForUser())
                {
                    if (item == null)
                    {
                        continue;
                    }

                    var unitarySubset = item;

                    // One removable item is enough; the loop stops at the first match.
                    if (unitarySubset.CanRemove())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Validate if there is at least one item selected in the list, which can be moved
        /// </summary>
        /// <returns><c>True</c> if there is at least one job item selected which can be moved, else <c>False</c>.</returns>
        private bool HasSelectedMoveableItems()
        {
            if (SelectedItems != null)
            {
                foreach (LantavoJobItemSubset item in SelectedItemsAllowedForUser())
                {
                    if (item == null)
                    {
                        continue;
                    }

                    var unitarySubset = item;

                    // One movable item is enough; the loop stops at the first match.
                    if (unitarySubset.CanMove())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the status validity for the available statuses based upon the conditionType selected
        /// </summary>
        /// <param name="statusFilter">The bitFlag status filter.</param>
        /// <param name="conditionType">Must all selected items status match with the type condition or just one single item in the selected items list</param>
        /// <returns>A <see cref="bool"/> with the desired condition if respects the status filter, else the opposite.</returns>
        private bool SelectedItemStatusValidation(LantavoProcessingStatuses statusFilter, bool conditionType)
        {
            // An empty selection, or one with no subsets, gives false in either mode.
            bool result = false;

            foreach (ILantavoJobMonitorListItem item in SelectedItems)
            {
                if (item is LantavoJobItemSubset)
                {
                    // With conditionType false, the result is true as soon as one subset has a
                    // status outside the filter.
                    if (!conditionType)
                    {
                        if (statusFilter.HasFlag(item.UnitaryStatus))
                        {
                            continue;
                        }

                        result = true;
                        break;
                    }

                    // With conditionType true, the result is true as soon as one subset has a
                    // status inside the filter.
                    if (statusFilter.HasFlag(item.UnitaryStatus))
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        #endregion private members

        #region command handling

        /// <summary>
        /// Toggles the pause/play queue state. Pauses if state is playing and vice versa.
        /// </summary>
        private void PausePlayAction()
        {
            try
            {
                // Any status with the Playing flag set leads to a pause; every other status leads
                // to resume.
                if (PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.Playing))
                {
                    JobQueuesController.SetPendingJobsQueueStatusPaused(true);
                }
                else
                {
                    JobQueuesController.SetPendingJobsQueueStatusPaused(false);
                }
            }
            catch (System.Exception exception)
            {
                exception.TraceException();
            }
        }

        /// <summary>
        /// Reopen a job
        /// </summary>
        private void ReopenJob()
        {
            try
            {
                TryReopenJob(LantavoJobReopenMode.ReopenJob);
            }
            catch (System.Exception exception)
            {
                exception.TraceException();
            }
        }

        /// <summary>
        /// Hold a job
        /// </summary>
        private void HoldJob()
        {
            try
            {
                // Without an authentication container the command does nothing and nothing is
                // traced.
                LantavoAuthenticationContainer authenticationContainer = AuthenticationProvider.Authentication;
                if (authenticationContainer != null)
                {
                    // Every selected id is sent, not only those that passed the hold check; the
                    // controller has to deal with the rest.
                    JobQueuesController.ModifyJobs(SelectedJobItemIds(), LantavoJobItemModification.Hold, authenticationContainer.AuthenticationToken);
                }
            }
            catch (System.Exception exception)
            {
                exception.TraceException();
            }
        }

        /// <summary>
        /// Release a job
        /// </summary>
        private void ReleaseJob()
        {
            try
            {
                LantavoAuthenticationContainer authenticationContainer = AuthenticationProvider.Authentication;
                if (authenticationContainer != null)
                {
                    JobQueuesController.ModifyJobs(SelectedJobItemIds(), LantavoJobItemModification.Release, authenticationContainer.AuthenticationToken);
                }
            }
            catch (System.Exception exception)
            {
                exception.TraceException();
            }
        }

        /// <summary>
        /// Remove a job
        /// </summary>
        private void RemoveJob()
        {
            try
            {
                LantavoAuthenticationContainer authenticationContainer = AuthenticationProvider.Authentication;
                if (authenticationContainer != null)
                {
                    JobQueuesController.ModifyJobs(SelectedJobItemIds(), LantavoJobItemModification.Remove, authenticationContainer.AuthenticationToken);
                }
            }
            catch (System.Exception exception)
            {
                exception.TraceException();
            }
        }

        /// <summary>
        /// Moves the selected job items to the end of the queue
        /// </summary>
        private void MoveSelectedItemsBottom()
        {
            // int.MaxValue is an absolute target beyond any queue length and is meant as "end of
            // queue".
            MoveSelectedItems(int.MaxValue, false);
        }

        /// <summary>
        /// Moves the selected job items one entry towards the end of the queue
        /// </summary>
        private void MoveSelectedItemsDown()
        {
            // With moveRelative true, the value is an offset: 1 moves each job one place toward
            // the end.
            MoveSelectedItems(1, true);
        }

        /// <summary>
        /// Moves the selected job items one entry towards the start of the queue
        /// </summary>
        private void MoveSelectedItemsUp()
        {
            // With moveRelative true, -1 moves each job one place toward the start.
            MoveSelectedItems(-1, true);
        }

        /// <summary>
        /// Moves the selected job items to the beginning of the queue
        /// </summary>
        private void MoveSelectedItemsTop()
        {
            // Absolute position 0 is the top of the queue.
            MoveSelectedItems(0, false);
        }

        /// <summary>
        /// Move the selected <see cref="LantavoJobItemSubset"/> according to the criteria selected in the method
        /// </summary>
        /// <param name="value">The target position, or the offset when moving relative</param>
        /// <param name="moveRelative">Move target is absolute or relative</param>
        private void MoveSelectedItems(int value, bool moveRelative)
        {
            try
            {
                // The ids are copied into an array, so later selection changes do not affect the
                // move request.
                long[] selectedIds = SelectedItems.OfType<LantavoJobItemSubset>().Select(x => x.Id).ToArray();
                JobQueuesController.MovePendingJobs(selectedIds, value, moveRelative);
            }
            catch (System.Exception exception)
            {
                exception.TraceException();
            }
        }

        /// <summary>
        /// Reverses the order of the pending jobs with all status (Pending/On Hold)
        /// </summary>
        private void ReverseOrder()
        {
            try
            {
                JobQueuesController.ReversePendingJobsOrder();
            }
            catch (System.Exception exception)
            {
                exception.TraceException();
            }
        }

        #endregion command handling

        #region handling base

        /// <summary>
        /// Called when property on <see cref="LantavoClientJobCollectionViewModelBase.ConnectionController" /> raised the
        /// notify property changed event.
        /// </summary>
        /// <param name="sender">The <see cref="object" /> on which the notified property change got raised.</param>
        /// <param name="e">
        /// The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event
        /// data.
        /// </param>
        protected override async void HandleConnectionControllerPropertyChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The pause/play button depends on IsLoggedOn, so only that property triggers a
            // recalculation.
            if (e.PropertyName == "IsLoggedOn")
            {
                await LantavoDispatcherHelper.RunNormalPriorityAsync(
                        CalculatePausePlayToggleCommandEnabled)
                    .ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        protected override async void HandleSelectedItemsCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // The calls are awaited one after another, so the enable states are recalculated in
            // this order on the UI thread.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateMoveBottomCommandEnabled)
                .ConfigureAwait(true);
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateMoveTopCommandEnabled)
                .ConfigureAwait(true);
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateMoveUpCommandEnabled)
                .ConfigureAwait(true);
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateMoveDownCommandEnabled)
                .ConfigureAwait(true);
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateReverseOrderCommandEnabled)
                .ConfigureAwait(true);
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateReopenCommandEnabled)
                .ConfigureAwait(true);
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateHoldCommandEnabled)
                .ConfigureAwait(true);
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateReleaseCommandEnabled)
                .ConfigureAwait(true);
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateRemoveJobCommandEnabled)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Recalculate the Boolean if the <see cref="LantavoJobItemSubset"/> are in states which allow changes
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override async void HandleSelectedItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a status change of a selected item can change these four states; the move and
            // reverse states are not recalculated here.
            if (e.PropertyName == nameof(LantavoJobItemSubset.UnitaryStatus))
            {
                // Each step catches a cancelled dispatcher operation on its own, so one
                // cancellation does not skip the remaining recalculations.
                try
                {
                    await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateReopenCommandEnabled)
                        .ConfigureAwait(true);
                }
                catch (TaskCanceledException exception)
                {
                    exception.Message.TraceWarning();
                }

                try
                {
                    await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateHoldCommandEnabled)
                        .ConfigureAwait(true);
                }
                catch (TaskCanceledException exception)
                {
                    exception.Message.TraceWarning();
                }

                try
                {
                    await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateReleaseCommandEnabled)
                        .ConfigureAwait(true);
                }
                catch (TaskCanceledException exception)
                {
                    exception.Message.TraceWarning();
                }

                try
                {
                    await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateRemoveJobCommandEnabled)
                        .ConfigureAwait(true);
                }
                catch (TaskCanceledException exception)
                {
                    exception.Message.TraceWarning();
                }
            }
        }

        /// <summary>
        /// Handle the housekeeping tasks for cleaning of the ViewModel and deletion of the temporary instantiated objects
        /// </summary>
        public override void Cleanup()
        {
            // Unhook the LantavoJobQueuesController.PropertyChanged - then unhook this ViewModel from listening to the events
            JobQueuesController.PropertyChanged -= JobQueuesController_PropertyChanged;
            // Unhooked before base.Cleanup so no feature event reaches this view model during or
            // after the base cleanup.
            FeatureManager.FeaturesChanged -= FeatureManager_FeaturesChanged;

            base.Cleanup();
        }
        #endregion handling base
    }
}
