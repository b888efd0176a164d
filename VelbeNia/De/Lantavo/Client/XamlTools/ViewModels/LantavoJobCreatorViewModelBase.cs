/*
 * Base view model for screens that build a job: it holds the job type, the list of selected items,
 * an active flag and a color flag. It turns host-printer and feature changes into calls to the
 * abstract color hooks. Its own PropertyChanged feeds back into itself. A change of the active
 * flag or the job key broadcasts the job key through the weak-reference messenger while active and
 * recomputes ResetJobEnabled, whose change then recomputes ResetJobCommandEnabled. Only an active
 * instance answers messenger queries for the active job key or the selected items. The constructor
 * attaches controller events and messenger registrations, and Cleanup detaches them.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    public abstract class LantavoJobCreatorViewModelBase : LantavoJobAwareViewModelBase
    {
        #region Properties

        private LantavoJobTypes _jobType;
        /// <summary>
        /// The setter raises a notification only when the value actually changes. ResetJob passes
        /// this value to the job items controller.
        /// </summary>
        protected LantavoJobTypes JobType
        {
            get { return _jobType; }
            set
            {
                if (_jobType != value)
                {
                    _jobType = value;
                    OnPropertyChanged(JobTypePropertyName);
                }
            }
        }
        public const string JobTypePropertyName = "JobType";

        protected ILantavoTargetController TargetController { get; }
        protected ILantavoFeatureManager FeatureManager { get; }
        protected ILantavoConnectionController ConnectionController { get; }
        protected ILantavoUserAccountingController UserAccountingController { get; }
        public ILantavoProviders Providers { get; }

        /// <summary>
        /// The collection instance never changes. The selected-items reply message hands out this
        /// same object, so whoever receives it sees later edits.
        /// </summary>
        public LantavoObservableCollection<ILantavoJobCreationListItem> SelectedItems { get; } = [];
        public const string SelectedItemsPropertyName = "SelectedItems";
        /// <summary>
        /// ResetJob takes this lock around Clear. Any other code that changes SelectedItems must
        /// lock the same object for its edits to be serialized with that clear.
        /// </summary>
        protected object SelectedItemsLock { get; } = new();

        private bool _isActive;
        /// <summary>
        /// A change raises IsActivePropertyName, which This_PropertyChanged uses to broadcast the
        /// job key and recompute ResetJobEnabled.
        /// </summary>
        protected bool IsViewModelActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged(IsActivePropertyName);
                }
            }
        }
        /// <summary>
        /// The value must stay equal to the property name, because the switch in
        /// This_PropertyChanged matches the raised name against this constant.
        /// </summary>
        public const string IsActivePropertyName = "IsViewModelActive";

        /// <summary>
        /// A change is caught by This_PropertyChanged, which then recomputes
        /// ResetJobCommandEnabled.
        /// </summary>
        public bool ResetJobEnabled
        {
            get { return _resetJobEnabled; }
            protected set
            {
                if (_resetJobEnabled != value)
                {
                    _resetJobEnabled = value;
                    OnPropertyChanged(ResetJobEnabledPropertyName);
                }
            }
        }
        public const string ResetJobEnabledPropertyName = "ResetJobEnabled";
        private bool _resetJobEnabled;

        /// <summary>
        /// A null value disables ShowEnhancedPreviewCommand. Setting it raises no notification, and
        /// the command reads it only when its CanExecute is evaluated.
        /// </summary>
        protected string ShowEnhancedPreviewSpecifier { get; set; }

        public bool IsColor
        {
            get { return _isColor; }
            protected set
            {
                if (_isColor != value)
                {
                    _isColor = value;
                    OnPropertyChanged(IsColorPropertyName);
                }
            }
        }
        public const string IsColorPropertyName = "IsColor";
        private bool _isColor;

        #endregion

        #region Description

        private RelayCommand? _resetJobCommand;
        public RelayCommand ResetJobCommand
        {
            get
            {
                // The command is created on first access and cached. An exception from DoResetJob
                // is traced and not rethrown.
                return _resetJobCommand ??= new(() =>
                {
                    try
                    {
                        DoResetJob();
                    }
                    catch (Exception ex) { LantavoTracer.TraceException(ex); }
                });
            }
        }

        private bool _resetJobCommandEnabled;
        public bool ResetJobCommandEnabled
        {
            get => _resetJobCommandEnabled;
            private set
            {
                if (_resetJobCommandEnabled != value)
                {
                    _resetJobCommandEnabled = value;
                    OnPropertyChanged(nameof(ResetJobCommandEnabled));
                }
            }
        }

        /// <summary>
        /// This mirrors IsViewModelActive, not ResetJobEnabled, even though it runs when
        /// ResetJobEnabled changes. If UpdateResetJobEnabled is overridden to diverge from the
        /// active flag, this command state still follows activity.
        /// </summary>
        protected void CalculateResetJobCommandEnabled()
        {
            ResetJobCommandEnabled = IsViewModelActive;
        }

        #endregion

        #region Preview

        private RelayCommand? _showEnhancedPreviewCommand;
        public RelayCommand ShowEnhancedPreviewCommand
        {
            get
            {
                // The command sends a visibility message with the specifier and true, then calls
                // the DoWorkAfterSelectedItemsChanged hook. It does both only when a specifier is
                // set.
                return _showEnhancedPreviewCommand ??= new(() =>
                {
                    try
                    {
                        if (ShowEnhancedPreviewSpecifier != null)
                        {
                            WeakReferenceMessenger.Default.Send(new LantavoEnhancedPreviewVisibilityMessageObject(ShowEnhancedPreviewSpecifier, true));
                            DoWorkAfterSelectedItemsChanged();
                        }
                    }
                    catch (Exception ex) { LantavoTracer.TraceException(ex); }
                },
                () =>
                {
                    // CanExecute uses the same null test as the execute body.
                    return ShowEnhancedPreviewSpecifier != null;
                });
            }
        }

        #endregion

        /// <summary>
        /// The job items controller goes to the base class. Each other argument is checked in
        /// order, and a null one throws ArgumentNullException naming it.
        /// </summary>
        protected LantavoJobCreatorViewModelBase(
            ILantavoJobItemsController jobItemsController,
            ILantavoProviders providers,
            ILantavoTargetController targetController,
            ILantavoFeatureManager featureManager,
            ILantavoConnectionController connectionController,
            ILantavoUserAccountingController userAccountingController)
            : base(jobItemsController)
        {
            Providers = providers ?? throw new ArgumentNullException(nameof(providers));
            TargetController = targetController ?? throw new ArgumentNullException(nameof(targetController));
            FeatureManager = featureManager ?? throw new ArgumentNullException(nameof(featureManager));
            ConnectionController = connectionController ?? throw new ArgumentNullException(nameof(connectionController));
            UserAccountingController = userAccountingController ?? throw new ArgumentNullException(nameof(userAccountingController));

            // These subscriptions stay in place until Cleanup removes them.
            this.TargetController.PropertyChanged += TargetController_PropertyChanged;
            this.FeatureManager.FeaturesChanged += FeatureManager_FeaturesChanged;
            this.PropertyChanged += This_PropertyChanged;

            // Registering with this as recipient lets Cleanup unregister by recipient. The
            // weak-reference messenger holds the recipient weakly.
            WeakReferenceMessenger.Default.Register<LantavoRequestingSelectedItemsMessageObject>(this, (r, m) => HandleSelectedItemsRequested(m));
            WeakReferenceMessenger.Default.Register<LantavoQueryActiveJobKeyMessageObject>(this, (r, m) => HandleQueryActiveJobKey(m));
        }

        private void FeatureManager_FeaturesChanged(object? sender, EventArgs? e)
        {
            try
            {
                // The feature-change work is queued on the dispatcher at normal priority. It calls
                // UpdateIsColor first, then AdjustJobItemToColorMode.
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    UpdateIsColor();
                    AdjustJobItemToColorMode();
                });
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        private void TargetController_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs? e)
        {
            try
            {
                // Only a HostPrinter change matters here. Unlike the feature handler, this runs
                // the two hooks directly on the thread that raised the event.
                if (e.PropertyName == nameof(ILantavoTargetController.HostPrinter))
                {
                    UpdateIsColor();
                    AdjustJobItemToColorMode();
                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        protected abstract void UpdateIsColor();
        protected abstract void AdjustJobItemToColorMode();

        private void This_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs? e)
        {
            try
            {
                // For example, when IsViewModelActive goes from false to true, the job key is sent
                // and ResetJobEnabled becomes true. That raises ResetJobEnabledPropertyName and
                // re-enters this handler, which sets ResetJobCommandEnabled to true.
                switch (e.PropertyName)
                {
                    case IsActivePropertyName:
                    case JobKeyPropertyName:
                        if (IsViewModelActive)
                        {
                            WeakReferenceMessenger.Default.Send(new LantavoActiveJobKeyMessageObject(JobKey));
                        }
                        UpdateResetJobEnabled();
                        break;
                    case ResetJobEnabledPropertyName:
                        CalculateResetJobCommandEnabled();
                        break;

                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        /// <summary>
        /// The default implementation only marks the instance active, which starts the notification
        /// chain in This_PropertyChanged.
        /// </summary>
        protected virtual void UpdateIsActive()
        {
            IsViewModelActive = true;
        }

        /// <summary>
        /// This empty hook runs after the enhanced preview message is sent.
        /// </summary>
        protected virtual void DoWorkAfterSelectedItemsChanged()
        {
        }

        /// <summary>
        /// By default the flag follows IsViewModelActive. An override decides when resetting is
        /// offered.
        /// </summary>
        protected virtual void UpdateResetJobEnabled()
        {
            ResetJobEnabled = IsViewModelActive;
        }

        /// <summary>
        /// Inactive instances stay silent. If several are active, each one replies with its own
        /// key.
        /// </summary>
        private void HandleQueryActiveJobKey(LantavoQueryActiveJobKeyMessageObject messageObject)
        {
            try
            {
                if (IsViewModelActive)
                {
                    WeakReferenceMessenger.Default.Send(new LantavoActiveJobKeyMessageObject(JobKey));
                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        /// <summary>
        /// The reply carries the live SelectedItems collection together with the requester's Target
        /// from the incoming message.
        /// </summary>
        private void HandleSelectedItemsRequested(LantavoRequestingSelectedItemsMessageObject messageObject)
        {
            try
            {
                if (IsViewModelActive)
                {
                    WeakReferenceMessenger.Default.Send(new LantavoJobCreationListItemReplacedMessageObject(SelectedItems, messageObject.Target));
                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        protected override void HandleJobInfoChanged()
        {
            base.HandleJobInfoChanged();
        }

        /// <summary>
        /// The empty override ignores active-job-key broadcasts, including the ones this class
        /// sends itself.
        /// </summary>
        protected override void HandleActiveJobKeyChanged(LantavoActiveJobKeyMessageObject messageObject)
        {
        }

        /// <summary>
        /// The items are cleared under the lock, and the controller is called outside it. True
        /// resets the job item through ResetJobItem with a null third argument. False constructs a
        /// new job item through ConstructNewJobItem with both flags false.
        /// </summary>
        protected virtual void ResetJob(bool resetToDefault)
        {
            lock (SelectedItemsLock)
            {
                SelectedItems.Clear();
            }
            if (resetToDefault)
            {
                JobItemsController.ResetJobItem(JobKey, JobType, null);
            }
            else
            {
                JobItemsController.ConstructNewJobItem(JobKey, JobType, false, false);
            }
        }

        /// <summary>
        /// This removes both controller handlers and both messenger registrations. The handler on
        /// this instance's own PropertyChanged stays attached.
        /// </summary>
        public override void Cleanup()
        {
            this.TargetController.PropertyChanged -= TargetController_PropertyChanged;
            this.FeatureManager.FeaturesChanged -= FeatureManager_FeaturesChanged;
            WeakReferenceMessenger.Default.Unregister<LantavoRequestingSelectedItemsMessageObject>(this);
            WeakReferenceMessenger.Default.Unregister<LantavoQueryActiveJobKeyMessageObject>(this);
            base.Cleanup();
        }

        /// <summary>
        /// ResetJobCommand calls this. The default resets the job to its defaults.
        /// </summary>
        protected virtual void DoResetJob()
        {
            ResetJob(resetToDefault: true);
        }
    }
}
