using System.Collections.Specialized;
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
    /// Base type for the job store view models
    /// </summary>
    public abstract class LantavoClientJobStoreViewModelBase : LantavoClientJobCollectionViewModelBase
    {
        #region RemoveJobCommand Property

        /// <summary>
        /// Enable state for command <see cref="RemoveJobCommand"/>
        /// </summary>
        private bool _removeJobCommandEnabled;

        /// <summary>
        /// Command "Remove Job, if Applicable"
        /// </summary>
        public RelayCommand RemoveJobCommand { get; private set; }

        /// <summary>
        /// Gets the enable state for command <see cref="RemoveJobCommand"/>
        /// </summary>
        public bool RemoveJobCommandEnabled
        {
            // The getter returns the value last calculated, not a fresh check, so it is only
            // current after a recalculation.
            get => _removeJobCommandEnabled;

            private set
            {
                // Only a real change raises the notification.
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
        private void CalculateRemoveJobCommandEnabled() { RemoveJobCommandEnabled = HasJobsSelected(); }

        #endregion RemoveJobCommand Property

        #region ReopenJobCommand Property

        /// <summary>
        /// Enable state for command <see cref="ReopenJobCommand"/>
        /// </summary>
        private bool _reopenJobCommandEnabled;

        /// <summary>
        /// Command "Reopen one Job, if Applicable"
        /// </summary>
        public RelayCommand<Window> ReopenJobCommand { get; private set; }

        /// <summary>
        /// Gets the enable state for command <see cref="ReopenJobCommand"/>
        /// </summary>
        public bool ReopenJobCommandEnabled
        {
            get => _reopenJobCommandEnabled;

            private set
            {
                if (_reopenJobCommandEnabled != value)
                {
                    _reopenJobCommandEnabled = value;
                    OnPropertyChanged(nameof(ReopenJobCommandEnabled));
                }
            }
        }

        /// <summary>
        /// Calculate the property <see cref="ReopenJobCommandEnabled"/>
        /// </summary>
        private void CalculateReopenJobCommandEnabled() { ReopenJobCommandEnabled = HasOnlyOneJobSelectedWhichCanBeReopened(); }

        #endregion ReopenJobCommand Property

        #region ClearSelectionAndCloseWindowCommand Property

        /// <summary>
        /// Enable state for command <see cref="ClearSelectionAndCloseWindowCommand"/>
        /// </summary>
        private bool _clearSelectionAndCloseWindowCommandEnabled = true;

        /// <summary>
        /// Command which closes the window
        /// </summary>
        public RelayCommand<Window> ClearSelectionAndCloseWindowCommand { get; private set; }

        /// <summary>
        /// Gets the enable state for command <see cref="ClearSelectionAndCloseWindowCommand"/>
        /// </summary>
        public bool ClearSelectionAndCloseWindowCommandEnabled
        {
            get => _clearSelectionAndCloseWindowCommandEnabled;

            private set
            {
                if (_clearSelectionAndCloseWindowCommandEnabled != value)
                {
                    _clearSelectionAndCloseWindowCommandEnabled = value;
                    OnPropertyChanged(nameof(ClearSelectionAndCloseWindowCommandEnabled));
                }
            }
        }

        #endregion ClearSelectionAndCloseWindowCommand Property

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoClientJobStoreViewModelBase" /> class.
        /// </summary>
        /// <param name="connectionController">The <see cref="ILantavoConnectionController" /> to use.</param>
        /// <param name="jobQueuesController">The <see cref="ILantavoJobQueuesController" /> to use.</param>
        /// <param name="settingController">The <see cref="ILantavoSettingController" />to use.</param>
        /// <param name="jobItemsController">The <see cref="ILantavoJobItemsController" /> to use.</param>
        /// <param name="targetController">The <see cref="ILantavoTargetController" /> to use.</param>
        /// <param name="scannerController">The <see cref="ILantavoScannerController" /> to use.</param>
        /// <param name="featureManager">The <see cref="ILantavoFeatureManager" /> to use.</param>
        /// <param name="authenticationProvider">The <see cref="ILantavoAuthenticationProvider"/> to use.</param>
        protected LantavoClientJobStoreViewModelBase(
            ILantavoConnectionController connectionController, 
            ILantavoJobQueuesController jobQueuesController, 
            ILantavoSettingController settingController, 
            ILantavoJobItemsController jobItemsController, 
            ILantavoTargetController targetController, 
            ILantavoScannerController scannerController,
            ILantavoFeatureManager featureManager,
            ILantavoAuthenticationProvider authenticationProvider)
            : base(LantavoJobQueue.JobStore, connectionController, jobQueuesController, settingController, jobItemsController, targetController, scannerController, featureManager, authenticationProvider)
        {
            // The same job types can be reopened here as in the pending job monitor.
            JobTypesForReopen = LantavoJobTypes.Scan | LantavoJobTypes.FMC | LantavoJobTypes.Cleaning;
            FeatureManager.FeaturesChanged += FeatureManager_FeaturesChanged;

            RemoveJobCommand = new RelayCommand(DeleteJob);
            // The window parameter comes from the command binding; the window closes after the
            // reopen attempt, also when that attempt failed and was only traced.
            ReopenJobCommand = new RelayCommand<Window>(
                x =>
                {
                    ReOpenJob();
                    // A null window parameter throws here, because no null check is made.
                    x.Close();
                });
            ClearSelectionAndCloseWindowCommand = new RelayCommand<Window>(x => { x.Close(); });
        }

        /// <summary>
        /// Reopens a job
        /// </summary>
        private void ReOpenJob()
        {
            try
            {
                // In the job store a reopen clones the stored job completely instead of reopening
                // it in place.
                TryReopenJob(LantavoJobReopenMode.CloneJobCompletely);
            }
            catch (System.Exception exception)
            {
                exception.TraceException();
            }
        }

        /// <summary>
        /// Remove the selected job
        /// </summary>
        private void DeleteJob()
        {
            try
            {
                LantavoAuthenticationContainer authenticationContainer = AuthenticationProvider.Authentication;
                if (authenticationContainer != null)
                {
                    // Every selected id is sent to be deleted from the job store.
                    JobQueuesController.ModifyJobs(
                        SelectedJobItemIds(), LantavoJobItemModification.DeleteFromJobStore,
                        authenticationContainer.AuthenticationToken);
                }
            }
            catch (System.Exception exception)
            {
                exception.TraceException();
            }
        }
        #endregion ctor

        #region handling base
        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void HandleConnectionControllerPropertyChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        protected override async void HandleSelectedItemsCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // Both states are recalculated in order on the UI thread after every selection change.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateRemoveJobCommandEnabled).ConfigureAwait(true);
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateReopenJobCommandEnabled).ConfigureAwait(true);
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void HandleSelectedItemPropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handle the housekeeping tasks for cleaning of the ViewModel and deletion of the temporary instantiated objects
        /// </summary>
        public override void Cleanup()
        {
            FeatureManager.FeaturesChanged -= FeatureManager_FeaturesChanged;

            base.Cleanup();
        }
        #endregion handling base

        #region private members
        /// <summary>
        /// Called when the active features changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private async void FeatureManager_FeaturesChanged(
            object sender,
            System.EventArgs e)
        {
            try
            {
                // The features may change off the UI thread, so the enable states are recalculated
                // through the dispatcher.
                await LantavoDispatcherHelper.RunNormalPriorityAsync(
                    () =>
                    {
                        CalculateRemoveJobCommandEnabled();
                        CalculateReopenJobCommandEnabled();
                    })
                    .ConfigureAwait(true);
            }
            catch (System.Exception exception)
            {
                exception.TraceException();
            }
        }
        #endregion private members
    }
}
