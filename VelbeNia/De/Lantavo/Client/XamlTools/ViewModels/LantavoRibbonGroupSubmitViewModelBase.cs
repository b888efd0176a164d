/*
 * Abstract ribbon view model that submits the current job normally or paused, or stores it under a
 * user-chosen name, and keeps an ordered, summarized list of the job's enabled validation checks.
 * Events from the connection controller, history queue setting, stored queue status, job info and
 * job pages recompute the three command-enabled flags, mostly on the UI thread via
 * LantavoDispatcherHelper. Changes to check results or to the set of checks restart a one-shot
 * one-second timer, so a burst of changes ends in a single UpdateJobValidations run on the
 * dispatcher. Storing is two-step: StoreJobItemCommand sends a job-name request through
 * WeakReferenceMessenger, and HandleMessageObject, on the reply, sets the title and submits in
 * Stored mode. Cleanup stops the timer and detaches the controller, setting, provider and
 * messenger subscriptions, while Dispose releases the timer.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Overrides the Register/Unregister and Handle...Changed hooks of LantavoJobAwareViewModelBase
    /// so per-job handlers follow whichever job is current.
    /// </summary>
    public abstract class LantavoRibbonGroupSubmitViewModelBase : LantavoJobAwareViewModelBase, IDisposable
    {
        /// <summary>
        /// Milliseconds, as System.Timers.Timer expects, so validation updates wait one second
        /// after the last triggering change.
        /// </summary>
        private const int JOB_VALIDATIONS_DELAY_TIMER_INTERVAL = 1000;

        private readonly ILantavoConnectionController _connectionController;
        private readonly ILantavoJobItemsController _jobItemsController;
        private readonly ILantavoAuthenticationProvider _authenticationProvider;
        private readonly ILantavoSettingController _settingController;
        private readonly ILantavoClientSettingController<LantavoWpfClientSettingBase> _clientSettingController;
        private readonly ILantavoJobQueuesController _jobQueuesController;
        /// <summary>
        /// Built from the client setting's JobValidationSettings; UpdateJobValidations points its
        /// SimpleChecks at the current job's validations, and its aggregate Result drives
        /// EnabledJobValidationsPassed and the SelectedJob... queries.
        /// </summary>
        private readonly LantavoEnabledSimpleCheckCollection _enabledJobValidationsProvider;
        /// <summary>
        /// True when the aggregate result is NoCheckExecuted, Success or Warning; see
        /// UpdateEnabledJobValidationsPassed.
        /// </summary>
        private bool _enabledJobValidationsPassed;
        /// <summary>
        /// Newline-joined ResultStrings of EnabledJobValidations in their displayed order, or a
        /// placeholder text when there is nothing to show.
        /// </summary>
        private string _enabledJobValidationsString;
        /// <summary>
        /// Selected check; UpdateJobValidations keeps it only while a matching entry is still in
        /// EnabledJobValidations, otherwise it becomes null.
        /// </summary>
        private LantavoSimpleCheckBase _enabledJobValidation;
        private LantavoWpfClientSettingBase _clientSetting;
        /// <summary>
        /// Commands are created lazily on first access; their optional Func&lt;bool?&gt; parameter
        /// acts as a caller-supplied confirmation.
        /// </summary>
        private RelayCommand<Func<bool?>> _submitJobItemCommand;
        private bool _submitJobItemCommandEnabled;
        private RelayCommand<Func<bool?>> _submitJobItemPausedCommand;
        private bool _submitJobItemPausedEnabled;
        private RelayCommand<Func<bool?>> _storeJobItemCommand;
        private bool _storeJobItemCommandEnabled;

        public bool EnabledJobValidationsPassed
        {
            get => _enabledJobValidationsPassed;
            private set
            {
                if (_enabledJobValidationsPassed == value)
                {
                    return;
                }

                _enabledJobValidationsPassed = value;
                OnPropertyChanged();
            }
        }

        public string EnabledJobValidationsString
        {
            get => _enabledJobValidationsString;
            private set
            {
                if (_enabledJobValidationsString == value)
                {
                    return;
                }

                _enabledJobValidationsString = value;
                OnPropertyChanged();
            }
        }

        public LantavoSimpleCheckBase EnabledJobValidation
        {
            get => _enabledJobValidation;
            set
            {
                if (ReferenceEquals(_enabledJobValidation, value))
                {
                    return;
                }

                _enabledJobValidation = value;
                OnPropertyChanged();
            }
        }

        public LantavoWpfClientSettingBase ClientSetting
        {
            get => _clientSetting;
            set
            {
                if (ReferenceEquals(_clientSetting, value))
                {
                    return;
                }

                _clientSetting = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// If the caller passes a function it decides; otherwise JobValidation() does. Only an
        /// explicit false cancels: null or true both submit. For example, a function returning null
        /// still submits in Default mode. Exceptions are traced and not rethrown.
        /// </summary>
        public RelayCommand<Func<bool?>> SubmitJobItemCommand =>
            _submitJobItemCommand ?? (_submitJobItemCommand = new RelayCommand<Func<bool?>>(x =>
            {
                try
                {
                    var execute = x != null ? x() : JobValidation();
                    if (!execute.HasValue || execute == true)
                    {
                        SubmitJobItem(LantavoSubmissionMode.Default);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }));

        /// <summary>
        /// Kept as a separate bindable flag rather than as the command's CanExecute; the setter
        /// raises PropertyChanged only when the value really changes.
        /// </summary>
        public bool SubmitJobItemCommandEnabled
        {
            get => _submitJobItemCommandEnabled;
            private set
            {
                if (_submitJobItemCommandEnabled == value)
                {
                    return;
                }

                _submitJobItemCommandEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Uses the same predicate as the paused flag, so both submit buttons are always enabled
        /// together.
        /// </summary>
        private void CalculateSubmitJobItemCommandEnabled()
        {
            SubmitJobItemCommandEnabled = CanSubmitJob();
        }

        /// <summary>
        /// Same gate as SubmitJobItemCommand, but submits in Paused mode.
        /// </summary>
        public RelayCommand<Func<bool?>> SubmitJobItemPausedCommand =>
            _submitJobItemPausedCommand ??
            (_submitJobItemPausedCommand = new RelayCommand<Func<bool?>>(x =>
            {
                try
                {
                    var execute = x != null ? x() : JobValidation();
                    if (!execute.HasValue || execute == true)
                    {
                        SubmitJobItem(LantavoSubmissionMode.Paused);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }));

        public bool SubmitJobItemPausedEnabled
        {
            get => _submitJobItemPausedEnabled;
            private set
            {
                if (_submitJobItemPausedEnabled == value)
                {
                    return;
                }

                _submitJobItemPausedEnabled = value;
                OnPropertyChanged();
            }
        }

        private void CalculateSubmitJobItemPausedEnabled()
        {
            SubmitJobItemPausedEnabled = CanSubmitJob();
        }

        /// <summary>
        /// Does not submit directly: it asks for a job name, offering the current title as the
        /// default, and the reply is handled by HandleMessageObject, which performs the Stored
        /// submission.
        /// </summary>
        public RelayCommand<Func<bool?>> StoreJobItemCommand =>
            _storeJobItemCommand ?? (_storeJobItemCommand = new RelayCommand<Func<bool?>>(x =>
            {
                try
                {
                    var execute = x != null ? x() : JobValidation();
                    if (!execute.HasValue || execute == true)
                    {
                        var askUserForStringMessageObject = new LantavoAskUserForStringMessageObject(
                            LantavoAskUserForStringRequestType.JobName,
                            null, CurrentJobItem.JobTitle);
                        WeakReferenceMessenger.Default.Send(askUserForStringMessageObject);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }));

        public bool StoreJobItemCommandEnabled
        {
            get => _storeJobItemCommandEnabled;
            private set
            {
                if (_storeJobItemCommandEnabled == value)
                {
                    return;
                }

                _storeJobItemCommandEnabled = value;
                OnPropertyChanged();
            }
        }

        private void CalculateStoreJobItemCommandEnabled()
        {
            StoreJobItemCommandEnabled = CanStoreJob();
        }

        /// <summary>
        /// Guards reconciling, sorting and summarizing EnabledJobValidations; C# lock is reentrant,
        /// so UpdateJobValidations can call UpdateEnabledJobValidationsSortingAndString while
        /// already holding it.
        /// </summary>
        private readonly object _enabledJobValidationsLock = new();
        private readonly StringBuilder _enabledJobValidationsStringBuilder = new();
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handler
        /// hands the update to the dispatcher.
        /// </summary>
        private readonly Timer _updateJobValidationsDelayTimer = new(JOB_VALIDATIONS_DELAY_TIMER_INTERVAL);
        /// <summary>
        /// Serializes Stop/Start in UpdateJobValidationsDelayed with the Elapsed handler so a
        /// restart and a firing cannot interleave.
        /// </summary>
        private readonly object _updateJobValidationsDelayTimerLock = new();
        /// <summary>
        /// One instance for the view model's lifetime; it is reconciled in place rather than
        /// replaced, so existing items and bindings survive an update.
        /// </summary>
        public ObservableCollection<LantavoSimpleCheckBase> EnabledJobValidations { get; } = new();

        /// <summary>
        /// Every dependency except jobItemsController is null-checked here; jobItemsController goes
        /// to the base and is stored unchecked. Subscriptions made here are detached in Cleanup.
        /// </summary>
        protected LantavoRibbonGroupSubmitViewModelBase(ILantavoConnectionController connectionController,
            ILantavoJobItemsController jobItemsController, ILantavoAuthenticationProvider authenticationProvider,
            ILantavoSettingController settingController, ILantavoJobQueuesController jobQueuesController,
            ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController) : base(
            jobItemsController)
        {
            _connectionController = connectionController ??
                                    throw new ArgumentNullException(nameof(connectionController));
            _connectionController.PropertyChanged += ConnectionController_PropertyChanged;

            _settingController = settingController ?? throw new ArgumentNullException(nameof(settingController));
            _settingController.Setting.HistoryQueueSetting.PropertyChanged += HistoryQueueSetting_PropertyChanged;

            _jobItemsController = jobItemsController;

            _jobQueuesController = jobQueuesController ?? throw new ArgumentNullException(nameof(jobQueuesController));
            _jobQueuesController.StoredJobQueueStatus.PropertyChanged += StoredJobQueueStatus_PropertyChanged;

            _authenticationProvider = authenticationProvider ??
                                      throw new ArgumentNullException(nameof(authenticationProvider));

            _clientSettingController = clientSettingController ??
                                       throw new ArgumentNullException(nameof(clientSettingController));
            // Assigns the field directly, so no PropertyChanged is raised during construction.
            _clientSetting = clientSettingController.ClientSetting;

            _enabledJobValidationsProvider =
                new LantavoEnabledSimpleCheckCollection(_clientSettingController.ClientSetting.JobValidationSettings,
                    false);
            _enabledJobValidationsProvider.ItemPropertyChanged += EnabledJobValidationsProvider_ItemPropertyChanged;
            _enabledJobValidationsProvider.CollectionChanged += EnabledJobValidationsProvider_CollectionChanged;

            // One-shot timer: each change stops and restarts it, so only the last change in a
            // burst produces an update.
            _updateJobValidationsDelayTimer.AutoReset = false;
            _updateJobValidationsDelayTimer.Elapsed += UpdateJobValidationsDelayTimer_Elapsed;

            // The handler receives every LantavoAskUserForStringMessageObject, including the
            // requests this class sends itself; HandleMessageObject filters for replies.
            WeakReferenceMessenger.Default.Register<LantavoAskUserForStringMessageObject>(this,
                (_, m) => { HandleMessageObject(m); });
        }

        /// <summary>
        /// Default gate for the commands when no function is passed; overrides may return false to
        /// cancel, or true or null to proceed.
        /// </summary>
        protected virtual bool? JobValidation()
        {
            return true;
        }

        /// <summary>
        /// Runs the first validation update at once (queued on the dispatcher) instead of waiting
        /// for the timer.
        /// </summary>
        public void Initialize()
        {
            UpdateJobValidationsDelayed(false);
        }

        /// <summary>
        /// Any result other than NoCheckExecuted or Success counts, so a Warning returns true here
        /// even though EnabledJobValidationsPassed treats it as passed.
        /// </summary>
        public bool SelectedJobContainsErrorsOrWarnings()
        {
            switch (_enabledJobValidationsProvider.Result)
            {
                case LantavoSimpleCheckResult.NoCheckExecuted:
                case LantavoSimpleCheckResult.Success:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Stricter than the check above: NoCheckExecuted also returns false, so only a positive
        /// Success counts as OK.
        /// </summary>
        public bool SelectedJobIsOk()
        {
            return _enabledJobValidationsProvider.Result == LantavoSimpleCheckResult.Success;
        }

        /// <summary>
        /// Stop always cancels a pending run. With doDelayed true the one-second wait restarts; for
        /// example, three result changes 300 ms apart lead to one update about a second after the
        /// third. With false the update is queued immediately.
        /// </summary>
        private void UpdateJobValidationsDelayed(bool doDelayed)
        {
            lock (_updateJobValidationsDelayTimerLock)
            {
                _updateJobValidationsDelayTimer.Stop();
                if (doDelayed)
                {
                    _updateJobValidationsDelayTimer.Start();
                }
                else
                {
                    UpdateJobValidationsInUIThread();
                }
            }
        }

        private void UpdateJobValidationsInUIThread()
        {
            // The returned task is not awaited, so callers, including code holding the timer lock,
            // return before the update runs.
            LantavoDispatcherHelper.RunNormalPriorityAsync(UpdateJobValidations);
        }

        /// <summary>
        /// Sets the provider's checks to the current job's validations (null when there is no job),
        /// then reconciles EnabledJobValidations against a snapshot of the provider. For example,
        /// [A,B] against provider [B,C]: the intersection is [B], A is removed and C is appended,
        /// giving [B,C]. Because Except yields distinct elements, a check listed twice in the
        /// provider is added once.
        /// </summary>
        private void UpdateJobValidations()
        {
            _enabledJobValidationsProvider.SimpleChecks = CurrentJobItem?.JobValidations;

            lock (_enabledJobValidationsLock)
            {
                // Snapshot, so the set operations below do not enumerate the provider while it
                // might change.
                var enabledJobValidationsProviderCopy = new List<LantavoSimpleCheckBase>(_enabledJobValidationsProvider);
                var intersection = enabledJobValidationsProviderCopy.Intersect(EnabledJobValidations).ToList();
                foreach (var jobValidation in EnabledJobValidations.Except(intersection).ToList())
                {
                    EnabledJobValidations.Remove(jobValidation);
                }

                foreach (var jobValidation in enabledJobValidationsProviderCopy.Except(intersection).ToList())
                {
                    EnabledJobValidations.Add(jobValidation);
                }

                // Drops the selection when its check is no longer listed; FirstOrDefault yields
                // null in that case.
                if (EnabledJobValidation != null)
                {
                    EnabledJobValidation = EnabledJobValidations.FirstOrDefault(x => x == EnabledJobValidation);
                }

                // Sorting runs before the summary string so the text follows page order; the pass
                // flag comes from the provider's aggregate result.
                UpdateEnabledJobValidationsSortingAndString();
                UpdateEnabledJobValidationsPassed();
            }
        }

        /// <summary>
        /// Takes the lock itself because the JobPages Move handler calls it outside
        /// UpdateJobValidations.
        /// </summary>
        private void UpdateEnabledJobValidationsSortingAndString()
        {
            lock (_enabledJobValidationsLock)
            {
                SortEnabledJobValidations();
                UpdateEnabledJobValidationsString();
            }
        }

        /// <summary>
        /// Orders checks by the index of their owning page in the job's JobPages; checks not owned
        /// by a page get -1 and come first, and OrderBy keeps ties in their current order. Only
        /// runs when there are more than one page and more than one check. Example: pages [P1,P2],
        /// checks [vP2, vP1, w] get keys [1,0,-1]; the moves give [w,vP2,vP1], then [w,vP1,vP2].
        /// </summary>
        private void SortEnabledJobValidations()
        {
            var jobPages = CurrentJobInfo?.JobItem?.JobPages;
            if (jobPages is { Count: > 1 } && EnabledJobValidations.Count > 1)
            {
                var sortedEnabledJobValidations = EnabledJobValidations.OrderBy(x =>
                    x.Owner is LantavoJobPage jobPage ? jobPages.IndexOf(jobPage) : -1).ToList();
                foreach (var jobValidation in sortedEnabledJobValidations)
                {
                    // Moving each item to its sorted index in turn leaves the collection in sorted
                    // order while raising Move notifications instead of a Reset.
                    EnabledJobValidations.Move(EnabledJobValidations.IndexOf(jobValidation),
                        sortedEnabledJobValidations.IndexOf(jobValidation));
                }
            }
        }

        /// <summary>
        /// Appends each ResultString with a newline, then strips the final newline. Example on
        /// Windows: "a" and "b" give "a\r\nb\r\n" (length 6), trimmed to "a\r\nb". An empty list,
        /// or one check with an empty ResultString, leaves at most one newline, so the placeholder
        /// is shown instead.
        /// </summary>
        private void UpdateEnabledJobValidationsString()
        {
            _enabledJobValidationsStringBuilder.Clear();

            foreach (var jobValidation in EnabledJobValidations)
            {
                _enabledJobValidationsStringBuilder.AppendLine(jobValidation.ResultString);
            }

            if (_enabledJobValidationsStringBuilder.Length > Environment.NewLine.Length)
            {
                _enabledJobValidationsStringBuilder.Remove(
                    _enabledJobValidationsStringBuilder.Length - Environment.NewLine.Length,
                    Environment.NewLine.Length);
                EnabledJobValidationsString = _enabledJobValidationsStringBuilder.ToString();
            }
            else
            {
                EnabledJobValidationsString = "No entries available";
            }
        }

        /// <summary>
        /// Warning counts as passed here; any result not listed goes to the default branch and
        /// fails.
        /// </summary>
        private void UpdateEnabledJobValidationsPassed()
        {
            switch (_enabledJobValidationsProvider.Result)
            {
                case LantavoSimpleCheckResult.NoCheckExecuted:
                case LantavoSimpleCheckResult.Success:
                case LantavoSimpleCheckResult.Warning:
                    EnabledJobValidationsPassed = true;
                    break;
                default:
                    EnabledJobValidationsPassed = false;
                    break;
            }
        }

        /// <summary>
        /// Silently does nothing without a current job or an authentication. The preview message is
        /// sent before the accounting check, so it goes out even when an invalid accounting setting
        /// prevents the submission.
        /// </summary>
        private void SubmitJobItem(LantavoSubmissionMode submissionMode)
        {
            var authentication = _authenticationProvider.Authentication;

            if (CurrentJobItem != null && authentication != null)
            {
                var lantavoUnitaryJobPagePreviewMessageObject =
                    LantavoUnitaryJobPagePreviewMessageObject.CreateFromUnitaryJobPage(null, false,
                        CurrentJobItem.JobType);
                WeakReferenceMessenger.Default.Send(lantavoUnitaryJobPagePreviewMessageObject);
                if (CurrentJobItem.AccountingSetting.Valid)
                {
                    _jobItemsController.SubmitJobItem(JobKey, submissionMode, authentication.AuthenticationToken);
                }
            }
        }

        /// <summary>
        /// Conditions are short-circuited, so JobItem is read only when JobInfo exists. The job
        /// type needs at least one of the File or ClipboardText flags; for example, a
        /// ClipboardText-only job qualifies if it is also submittable and the user is logged on.
        /// </summary>
        private bool CanSubmitJob()
        {
            return (CurrentJobInfo != null) && (CurrentJobInfo.IsSubmittable) &&
                   (CurrentJobInfo.JobItem.JobType.HasAny(LantavoJobTypes.File | LantavoJobTypes.ClipboardText)) &&
                   (_connectionController.IsLoggedOn);
        }

        /// <summary>
        /// Storing additionally requires secure file shredding to be off and the stored-job queue
        /// to be under quota.
        /// </summary>
        private bool CanStoreJob()
        {
            return CanSubmitJob() && !_settingController.Setting.HistoryQueueSetting.SecureFileShredding &&
                   !_jobQueuesController.StoredJobQueueStatus.QueueOverQuota;
        }

        /// <summary>
        /// Recomputes the flags only when the job changed or the IsLoggedOn property changed; other
        /// connection property names are ignored. The recomputation runs on the dispatcher, and
        /// ConfigureAwait(true) resumes on the captured context.
        /// </summary>
        private async Task EvaluateCanSubmitJobAsync(bool currentJobItemChanged, string connectionControllerPropertyName)
        {
            if (currentJobItemChanged || connectionControllerPropertyName == nameof(_connectionController.IsLoggedOn))
            {
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    CalculateSubmitJobItemCommandEnabled();
                    CalculateSubmitJobItemPausedEnabled();
                    CalculateStoreJobItemCommandEnabled();
                }).ConfigureAwait(true);
            }
        }

        private void HandleMessageObject(LantavoAskUserForStringMessageObject messageObject)
        {
            try
            {
                // The pattern also rejects null; this instance's own outgoing requests (IsRequest
                // true) and replies of other request types are ignored.
                if (messageObject is not { IsRequest: false } ||
                    messageObject.RequestType != LantavoAskUserForStringRequestType.JobName)
                {
                    return;
                }

                // An invalid reply is ignored, so no Stored submission happens; a valid one
                // renames the job before submitting it.
                if (messageObject.IsValid)
                {
                    if (CurrentJobItem != null)
                    {
                        CurrentJobItem.JobTitle = messageObject.RequestedString;
                        SubmitJobItem(LantavoSubmissionMode.Stored);
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Only reordering pages affects the sort order of the checks; this handler ignores other
        /// page actions.
        /// </summary>
        private void JobItem_JobPages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // ReSharper disable once SwitchStatementHandlesSomeKnownEnumValuesWithDefault
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Move:
                        UpdateEnabledJobValidationsSortingAndString();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Only a change to a check's Result restarts the delay; other property changes are
        /// ignored.
        /// </summary>
        private void EnabledJobValidationsProvider_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(LantavoSimpleCheckBase.Result):
                        UpdateJobValidationsDelayed(true);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Add, Remove and Reset restart the delay; Replace and Move are ignored.
        /// </summary>
        private void EnabledJobValidationsProvider_CollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // ReSharper disable once SwitchStatementHandlesSomeKnownEnumValuesWithDefault
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Reset:
                        UpdateJobValidationsDelayed(true);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; holding the same lock as UpdateJobValidationsDelayed keeps
        /// a concurrent restart from interleaving with the hand-off to the UI thread.
        /// </summary>
        private void UpdateJobValidationsDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                lock (_updateJobValidationsDelayTimerLock)
                {
                    UpdateJobValidationsInUIThread();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// async void event handler, so the try/catch is the only place its exceptions can be
        /// observed.
        /// </summary>
        private async void ConnectionController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                await EvaluateCanSubmitJobAsync(false, e.PropertyName).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// A change of IsSubmittable schedules a validation refresh only when the job has become
        /// submittable, but the three flags are recomputed on the dispatcher in either case.
        /// </summary>
        private async void JobInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(ILantavoClientJobInfoReadOnly.IsSubmittable):

                        if (CurrentJobInfo != null && CurrentJobInfo.IsSubmittable)
                        {
                            UpdateJobValidationsDelayed(true);
                        }

                        await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                        {
                            CalculateSubmitJobItemCommandEnabled();
                            CalculateSubmitJobItemPausedEnabled();
                            CalculateStoreJobItemCommandEnabled();
                        }).ConfigureAwait(true);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Only the store flag depends on the quota; it is recomputed on the thread that raised the
        /// event, without going through the dispatcher.
        /// </summary>
        private void StoredJobQueueStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(ILantavoJobQueueStatus.QueueOverQuota):
                        CalculateStoreJobItemCommandEnabled();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Turning secure file shredding on or off changes only whether storing is allowed.
        /// </summary>
        private void HistoryQueueSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(LantavoHistoryQueueSetting.SecureFileShredding):
                        CalculateStoreJobItemCommandEnabled();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Passes true so the flags are recomputed whatever the connection state, handing the task
        /// and a caller name to LantavoTaskExtensions.WaitNot.
        /// </summary>
        protected override void HandleJobInfoChanged()
        {
            base.HandleJobInfoChanged();

            LantavoTaskExtensions.WaitNot(EvaluateCanSubmitJobAsync(true, null),
                $"{nameof(LantavoRibbonGroupSubmitViewModelBase)}.{nameof(HandleJobInfoChanged)}");
        }

        /// <summary>
        /// A new job item gets its checks listed after the one-second delay rather than at once.
        /// </summary>
        protected override void HandleJobItemChanged()
        {
            base.HandleJobItemChanged();

            UpdateJobValidationsDelayed(true);
        }

        /// <summary>
        /// Paired with RegisterJobInfo so JobInfo_PropertyChanged only follows the current job
        /// info; null means there was no job.
        /// </summary>
        protected override void UnregisterJobInfo(ILantavoClientJobInfoReadOnly jobInfo)
        {
            base.UnregisterJobInfo(jobInfo);

            if (jobInfo != null)
            {
                jobInfo.PropertyChanged -= JobInfo_PropertyChanged;
            }
        }

        /// <summary>
        /// Attaches to the new job info; the matching detach is in UnregisterJobInfo.
        /// </summary>
        protected override void RegisterJobInfo(ILantavoClientJobInfoReadOnly jobInfo)
        {
            base.RegisterJobInfo(jobInfo);

            if (jobInfo != null)
            {
                jobInfo.PropertyChanged += JobInfo_PropertyChanged;
            }
        }

        /// <summary>
        /// Paired with RegisterJobItem so page-move handling follows only the current job item.
        /// </summary>
        protected override void UnregisterJobItem(LantavoJobItem jobItem)
        {
            base.UnregisterJobItem(jobItem);

            if (jobItem != null)
            {
                jobItem.JobPages.CollectionChanged -= JobItem_JobPages_CollectionChanged;
            }
        }

        /// <summary>
        /// Attaches to the new job item's pages; the matching detach is in UnregisterJobItem.
        /// </summary>
        protected override void RegisterJobItem(LantavoJobItem jobItem)
        {
            base.RegisterJobItem(jobItem);

            if (jobItem != null)
            {
                jobItem.JobPages.CollectionChanged += JobItem_JobPages_CollectionChanged;
            }
        }

        /// <summary>
        /// Stops the timer first so no pending update is queued after the handlers are detached;
        /// the timer itself is released only by Dispose.
        /// </summary>
        public override void Cleanup()
        {
            _updateJobValidationsDelayTimer.Stop();

            if (_connectionController != null)
            {
                _connectionController.PropertyChanged -= ConnectionController_PropertyChanged;
            }

            if (_settingController != null)
            {
                _settingController.Setting.HistoryQueueSetting.PropertyChanged -= HistoryQueueSetting_PropertyChanged;
            }

            if (_jobQueuesController != null)
            {
                _jobQueuesController.StoredJobQueueStatus.PropertyChanged -= StoredJobQueueStatus_PropertyChanged;
            }

            if (_enabledJobValidationsProvider != null)
            {
                _enabledJobValidationsProvider.ItemPropertyChanged -= EnabledJobValidationsProvider_ItemPropertyChanged;
                _enabledJobValidationsProvider.CollectionChanged -= EnabledJobValidationsProvider_CollectionChanged;
            }

            // Ends the job-name reply handling registered in the constructor.
            WeakReferenceMessenger.Default.Unregister<LantavoAskUserForStringMessageObject>(this);

            base.Cleanup();
        }

        #region IDisposable

        /// <summary>
        /// Makes repeated Dispose calls return without disposing the timer again.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The timer is disposed only when disposing is true, that is, when called from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _updateJobValidationsDelayTimer?.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// Calls Dispose(true), then GC.SuppressFinalize so a finalizer in a derived class does not
        /// run the cleanup again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
