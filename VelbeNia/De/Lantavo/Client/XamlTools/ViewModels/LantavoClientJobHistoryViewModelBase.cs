/*
 * Job history view model base that offers five commands on the selected jobs: reprint, reprint
 * only unfinished, reopen, reopen only unfinished and remove. Each command has a bool Enabled
 * property with a private setter, and PropertyChanged is raised only when that value changes. The
 * flags are recomputed on the dispatcher when the selection collection changes and when the
 * feature manager raises FeaturesChanged. Reprint and remove pass the selected job item ids, a
 * modification kind and the current authentication token to the job queues controller, while
 * reopen goes through TryReopenJob with a clone mode. The constructor subscribes to
 * FeaturesChanged, and Cleanup removes that subscription.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using CommunityToolkit.Mvvm.Input;

using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Attributes;
using Infragistics.Windows.Ribbon;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Controls;
using De.Lantavo.Client.Common.Controls.LantavoMessageBox;
using De.Lantavo.Client.Common.Helpers;
using De.Lantavo.Client.Common.Localization;
using De.Lantavo.Client.Common.ViewModels;
using De.Lantavo.Client.XamlTools.Controls.SettingPages;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.Services;
using Infragistics.Windows.DataPresenter;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    public abstract class LantavoClientJobHistoryViewModelBase : LantavoClientJobCollectionViewModelBase
    {
        #region Reprint Job Command
        private RelayCommand _reprintJobCommand;
        /// <summary>
        /// Created on first access and cached, so later reads return the same command. It is built
        /// without a can-execute predicate, so whether it is available is carried by
        /// ReprintJobCommandEnabled.
        /// </summary>
        public RelayCommand ReprintJobCommand => _reprintJobCommand ?? ( _reprintJobCommand = new RelayCommand(RePrintJob));
        private bool _reprintJobCommandEnabled;
        public bool ReprintJobCommandEnabled
        {
            get { return _reprintJobCommandEnabled; }
            private set
            {
                if (_reprintJobCommandEnabled != value)
                {
                    _reprintJobCommandEnabled = value;
                    // Notifies only on a real change, so repeated recalculations with the same
                    // result raise no binding updates.
                    OnPropertyChanged(nameof(ReprintJobCommandEnabled));
                }
            }
        }

        private void CalculateReprintJobCommandEnabled()
        {
            ReprintJobCommandEnabled = HasOnlyPrintOrCopyJobsSelected();
        }
        #endregion

        #region Reprint job command OnlyUnfinished
        private RelayCommand _reprintJobOnlyUnfinishedCommand;
        /// <summary>
        /// Cached like the other commands; its availability is carried by
        /// ReprintJobOnlyUnfinishedCommandEnabled.
        /// </summary>
        public RelayCommand ReprintJobOnlyUnfinishedCommand => _reprintJobOnlyUnfinishedCommand ?? (_reprintJobOnlyUnfinishedCommand = new RelayCommand(RePrintJobOnlyUnfinished));

        private bool _reprintJobOnlyUnfinishedCommandEnabled;
        public bool ReprintJobOnlyUnfinishedCommandEnabled
        {
            get { return _reprintJobOnlyUnfinishedCommandEnabled; }
            private set
            {
                if (_reprintJobOnlyUnfinishedCommandEnabled != value)
                {
                    _reprintJobOnlyUnfinishedCommandEnabled = value;
                    OnPropertyChanged(nameof(ReprintJobOnlyUnfinishedCommandEnabled));
                }
            }
        }

        private void CalculateReprintJobOnlyUnfinishedCommandEnabled()
        {
            // True when at least one selected subset item is a print or copy job and has an
            // unfinished status, as computed by HasSelectedUnfinishedPrintItems.
            ReprintJobOnlyUnfinishedCommandEnabled = HasSelectedUnfinishedPrintItems();
        }
        #endregion

        #region Reopen Job
        private RelayCommand _reopenJobCommand;
        public RelayCommand ReopenJobCommand => _reopenJobCommand ?? (_reopenJobCommand = new RelayCommand(ReOpenJob));
        private bool _reopenJobCommandEnabled;
        public bool ReopenJobCommandEnabled
        {
            get { return _reopenJobCommandEnabled; }
            private set
            {
                if (_reopenJobCommandEnabled != value)
                {
                    _reopenJobCommandEnabled = value;
                    OnPropertyChanged(nameof(ReopenJobCommandEnabled));
                }
            }
        }

        private void CalculateReopenJobCommandEnabled()
        {
            // Both checks must pass; the && skips the job creator type check when the first check
            // is false.
            ReopenJobCommandEnabled = HasOnlyOneJobSelectedWhichCanBeReopened() && HaveAllSelectedHistoryJobsValidJobCreatorType();
        }
        #endregion

        #region Reopen Job Only Unfinished
        private RelayCommand _reopenJobOnlyUnfinishedCommand;
        public RelayCommand ReopenJobOnlyUnfinishedCommand => _reopenJobOnlyUnfinishedCommand ?? (_reopenJobOnlyUnfinishedCommand = new RelayCommand(ReOpenJobOnlyUnfinished));

        private bool _reopenJobOnlyUnfinishedCommandEnabled;
        public bool ReopenJobOnlyUnfinishedCommandEnabled
        {
            get { return _reopenJobOnlyUnfinishedCommandEnabled; }
            private set
            {
                if (_reopenJobOnlyUnfinishedCommandEnabled != value)
                {
                    _reopenJobOnlyUnfinishedCommandEnabled = value;
                    OnPropertyChanged(nameof(ReopenJobOnlyUnfinishedCommandEnabled));
                }
            }
        }

        private void CalculateReopenJobOnlyUnfinishedCommandEnabled()
        {
            // Requires, in order, the single-selection check, an unfinished print or copy item,
            // the reopen check on the first selected item and the job creator type check.
            ReopenJobOnlyUnfinishedCommandEnabled = HasOnlyOneSelectedUnfinishedItemsWhichCanBeReopened() && HaveAllSelectedHistoryJobsValidJobCreatorType();
        }
        #endregion

        #region Remove Job
        private RelayCommand _removeJobCommand;
        public RelayCommand RemoveJobCommand => _removeJobCommand ?? (_removeJobCommand = new RelayCommand(DeleteJob));
        private bool _removeJobCommandEnabled;
        public bool RemoveJobCommandEnabled
        {
            get { return _removeJobCommandEnabled; }
            private set
            {
                if (_removeJobCommandEnabled != value)
                {
                    _removeJobCommandEnabled = value;
                    OnPropertyChanged(nameof(RemoveJobCommandEnabled));
                }
            }
        }

        private void CalculateRemoveJobCommandEnabled()
        {
            // Deleting needs nothing more than a non-empty selection check.
            RemoveJobCommandEnabled = HasJobsSelected();
        }
        #endregion

        protected LantavoClientJobHistoryViewModelBase(ILantavoConnectionController connectionController, ILantavoJobQueuesController jobQueuesController,
                                                   ILantavoSettingController settingController, ILantavoJobItemsController jobItemsController, ILantavoTargetController targetController, ILantavoScannerController scannerController, ILantavoFeatureManager featureManager, ILantavoAuthenticationProvider authenticationProvider)
            : base(LantavoJobQueue.History, connectionController, jobQueuesController, settingController, jobItemsController, targetController, scannerController, featureManager, authenticationProvider)
        {
            // Combines the four job types as flags into the inherited JobTypesForReopen.
            JobTypesForReopen = LantavoJobTypes.Print | LantavoJobTypes.Copy | LantavoJobTypes.Scan | LantavoJobTypes.Fax;

            // Cleanup detaches this handler; without that, the feature manager keeps a reference
            // to this view model.
            FeatureManager.FeaturesChanged += FeatureManager_FeaturesChanged;
        }

        private bool HasSelectedUnfinishedPrintItems()
        {
            // Items that are not LantavoJobItemSubset are skipped by OfType, and an empty
            // selection gives false. For example, an unfinished scan item does not count, but an
            // unfinished copy item does.
            return SelectedItems.OfType<LantavoJobItemSubset>().Any(x => x.JobType.HasAny(LantavoJobTypes.Print | LantavoJobTypes.Copy) && x.UnitaryStatus.HasAny(LantavoProcessingStatuses.Unfinished));
        }

        private bool HasOnlyOneSelectedUnfinishedItemsWhichCanBeReopened()
        {
            // The && operators stop at the first failing check, so later checks run only when the
            // earlier ones pass.
            return HasOnlyOneJobSelected() && HasSelectedUnfinishedPrintItems() && FirstSelectedItemCanBeReopened();
        }

        private void RePrintJob()
        {
            try
            {
                // When there is no authentication the command does nothing and reports nothing,
                // because ModifyJobs needs a token.
                var authenticationContainer = AuthenticationProvider.Authentication;
                if (authenticationContainer != null)
                {
                    JobQueuesController.ModifyJobs(SelectedJobItemIds(), LantavoJobItemModification.RePrint, authenticationContainer.AuthenticationToken);
                }
            }
            catch (Exception ex)
            {
                // Any failure is traced and swallowed, so nothing propagates out of the command
                // into the UI.
                LantavoTracer.TraceException(ex);
            }
        }

        private void RePrintJobOnlyUnfinished()
        {
            try
            {
                var authenticationContainer = AuthenticationProvider.Authentication;
                if (authenticationContainer != null)
                {
                    // Same flow as RePrintJob, but it asks for the RePrintOnlyUnfinished
                    // modification.
                    JobQueuesController.ModifyJobs(SelectedJobItemIds(), LantavoJobItemModification.RePrintOnlyUnfinished, authenticationContainer.AuthenticationToken);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ReOpenJob()
        {
            try
            {
                // Reopens with a full clone of the job; ReOpenJobOnlyUnfinished passes
                // CloneJobUnfinished instead.
                TryReopenJob(LantavoJobReopenMode.CloneJobCompletely);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ReOpenJobOnlyUnfinished()
        {
            try
            {
                // Clones only the unfinished part of the job; exceptions are traced like the other
                // commands.
                TryReopenJob(LantavoJobReopenMode.CloneJobUnfinished);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void DeleteJob()
        {
            try
            {
                var authenticationContainer = AuthenticationProvider.Authentication;
                if (authenticationContainer != null)
                {
                    // Sends the Delete modification for all selected job item ids in one call.
                    JobQueuesController.ModifyJobs(SelectedJobItemIds(), LantavoJobItemModification.Delete, authenticationContainer.AuthenticationToken);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Left empty, so connection property changes cause no flag recalculation in this class.
        /// </summary>
        protected override void HandleConnectionControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs the five recalculations one after another on the dispatcher at normal priority.
        /// Each one is awaited before the next, and ConfigureAwait(true) resumes on the captured
        /// context.
        /// </summary>
        protected override async void HandleSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateReprintJobCommandEnabled).ConfigureAwait(true);
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateReprintJobOnlyUnfinishedCommandEnabled).ConfigureAwait(true);
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateReopenJobCommandEnabled).ConfigureAwait(true);
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateReopenJobOnlyUnfinishedCommandEnabled).ConfigureAwait(true);
            await LantavoDispatcherHelper.RunNormalPriorityAsync(CalculateRemoveJobCommandEnabled).ConfigureAwait(true);
        }

        /// <summary>
        /// Left empty, so property changes on a selected item do not refresh the enabled flags.
        /// Only selection changes and feature changes do.
        /// </summary>
        protected override void HandleSelectedItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public override void Cleanup()
        {
            // Detached before base.Cleanup so the handler is no longer attached while base cleanup
            // runs.
            FeatureManager.FeaturesChanged -= FeatureManager_FeaturesChanged;
            base.Cleanup();
        }

        private async void FeatureManager_FeaturesChanged(object sender, EventArgs e)
        {
            try
            {
                // One dispatcher call recomputes all five flags, because a feature change can
                // affect any command. An exception from the dispatch is traced and not rethrown,
                // which matters in an async void handler.
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        CalculateReprintJobCommandEnabled();
                        CalculateReprintJobOnlyUnfinishedCommandEnabled();
                        CalculateReopenJobCommandEnabled();
                        CalculateReopenJobOnlyUnfinishedCommandEnabled();
                        CalculateRemoveJobCommandEnabled();
                    }).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
