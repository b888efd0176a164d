/*
 * Holds the state of the client's main window: client-type flags, login state, the visibility of
 * each docked pane, and a header text that reports the pending job queue status. The constructor
 * subscribes to change events from the connection, job-queue, setting and feature controllers, to
 * culture changes, and to pane-visibility messages. Each incoming event refreshes the matching
 * property. The job queue and job history panes keep two values: the visibility the user asked
 * for, and the effective visibility. The effective value also depends on the queue features, and
 * for history on the configured queue size. Cleanup detaches the connection, job-queue and
 * localization handlers, and closing the window logs the user off.
 */
using System;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Abstract base for the main window view model; it also implements
    /// ILantavoClaimSetProviderReceiver through the ClaimSetProvider property.
    /// </summary>
    public abstract class LantavoAppMainViewModelBase
        : LantavoWindowViewModel
        , ILantavoClaimSetProviderReceiver
    {
        /// <summary>
        /// Starting text of the queue header: a single space. Status parts are appended to it, so
        /// with no status flags the header is just " ".
        /// </summary>
        private const string _queueNormalText = " ";

        /// <summary>
        /// Supplies HistoryQueueSetting, whose QueueSize decides whether the history pane can show.
        /// </summary>
        private readonly ILantavoSettingController _settingController;
        /// <summary>
        /// Source of the client type and the login state; LogOff is called on it when the window
        /// closes.
        /// </summary>
        private readonly ILantavoConnectionController _connectionController;

        /// <summary>
        /// Source of PendingJobsQueueStatus, which drives PaneHeaderWithQueueStatus.
        /// </summary>
        private readonly ILantavoJobQueuesController _jobQueuesController;

        /// <summary>
        /// Asked whether the queue features are active; its FeaturesChanged event re-evaluates both
        /// queue pane visibilities.
        /// </summary>
        private readonly ILantavoFeatureManager _featureManager;

        public const string IsImageClientPropertyName = "IsImageClient";
        /// <summary>
        /// Set once in the constructor from the ClientDriver flag of the connection's client type.
        /// </summary>
        private bool _isImageClient = default(bool);
        public bool IsImageClient
        {
            get { return _isImageClient; }
            set
            {
                // Notifies only on a real change, so setting the same value raises nothing.
                if (_isImageClient != value)
                {
                    _isImageClient = value;
                    OnPropertyChanged(IsImageClientPropertyName);
                }
            }
        }

        public const string IsCadClientPropertyName = "IsCadClient";
        /// <summary>
        /// Set once in the constructor from the ClientXpsCad flag; it can be true together with
        /// IsImageClient.
        /// </summary>
        private bool _isCadClient = default(bool);
        public bool IsCadClient
        {
            get { return _isCadClient; }
            set
            {
                if (_isCadClient != value)
                {
                    _isCadClient = value;
                    OnPropertyChanged(IsCadClientPropertyName);
                }
            }
        }

        /// <summary>
        /// Visibility requested through pane messages, kept apart from the effective visibility. A
        /// later feature or queue-size change can then restore the user's choice without a new
        /// message.
        /// </summary>
        private bool _jobQueuePaneRequestedVisibility = true;
        private bool _jobHistoryPaneRequestedVisibility = true;

        /// <summary>
        /// Unlike the queue panes, this pane's visibility comes straight from the message with no
        /// further condition.
        /// </summary>
        private bool _jobCreatorPaneVisibility = true;
        public const string JobCreatorPaneVisibilityPropertyName = "JobCreatorPaneVisibility";
        public bool JobCreatorPaneVisibility
        {
            get { return _jobCreatorPaneVisibility; }
            private set
            {
                if (value != _jobCreatorPaneVisibility)
                {
                    _jobCreatorPaneVisibility = value;
                    OnPropertyChanged(JobCreatorPaneVisibilityPropertyName);
                }
            }
        }

        private bool _jobQueuePaneVisibility = true;
        public const string JobQueuePaneVisibilityPropertyName = "JobQueuePaneVisibility";
        /// <summary>
        /// Effective value: the requested visibility AND the queue feature being active, as
        /// computed in RefreshJobQueuePaneVisibility.
        /// </summary>
        public bool JobQueuePaneVisibility
        {
            get { return _jobQueuePaneVisibility; }
            private set
            {
                if (_jobQueuePaneVisibility != value)
                {
                    _jobQueuePaneVisibility = value;
                    OnPropertyChanged(JobQueuePaneVisibilityPropertyName);
                }
            }
        }

        private bool _jobHistoryPaneVisibility = true;
        public const string JobHistoryPaneVisibilityPropertyName = "JobHistoryPaneVisibility";
        /// <summary>
        /// Effective value: the requested visibility AND the queue feature being active AND a
        /// history queue size above zero.
        /// </summary>
        public bool JobHistoryPaneVisibility
        {
            get { return _jobHistoryPaneVisibility; }
            private set
            {
                if (_jobHistoryPaneVisibility != value)
                {
                    _jobHistoryPaneVisibility = value;
                    OnPropertyChanged(JobHistoryPaneVisibilityPropertyName);
                }
            }
        }

        private bool _previewPaneVisibility = true;
        public const string PreviewPaneVisibilityPropertyName = "PreviewPaneVisibility";
        /// <summary>
        /// The only pane visibility with a public setter; the message handler also writes it.
        /// </summary>
        public bool PreviewPaneVisibility
        {
            get { return _previewPaneVisibility; }
            set
            {
                if (_previewPaneVisibility != value)
                {
                    _previewPaneVisibility = value;
                    OnPropertyChanged(PreviewPaneVisibilityPropertyName);
                }
            }
        }

        private bool _scannerStatusPaneVisibility = true;
        private bool _printerStatusPaneVisibility = true;
        public const string ScannerStatusPaneVisibilityPropertyName = "ScannerStatusPaneVisibility";
        public bool ScannerStatusPaneVisibility
        {
            get 
            { 
                return _scannerStatusPaneVisibility; 
            }
            private set
            {
                if (_scannerStatusPaneVisibility != value)
                {
                    _scannerStatusPaneVisibility = value;
                    OnPropertyChanged(ScannerStatusPaneVisibilityPropertyName);
                }
            }
        }
        public const string PrinterStatusPaneVisibilityPropertyName = "PrinterStatusPaneVisibility";
        public bool PrinterStatusPaneVisibility
        {
            get
            {
                return _printerStatusPaneVisibility;
            }
            private set
            {
                if (_printerStatusPaneVisibility != value)
                {
                    _printerStatusPaneVisibility = value;
                    OnPropertyChanged(PrinterStatusPaneVisibilityPropertyName);
                }
            }
        }

        private bool _isLoggedOn = default(bool);
        public const string IsLoggedOnPropertyName = "IsLoggedOn";
        /// <summary>
        /// Mirrors the connection controller's IsLoggedOn and follows its changes through
        /// ConnectionController_PropertyChanged.
        /// </summary>
        public bool IsLoggedOn
        {
            get { return _isLoggedOn; }
            private set
            {
                if (_isLoggedOn != value)
                {
                    _isLoggedOn = value;
                    OnPropertyChanged(IsLoggedOnPropertyName);
                }
            }
        }

        /// <summary>
        /// Holds " " until the first queue status or culture change rebuilds it.
        /// </summary>
        private string _paneHeaderWithQueueStatus = _queueNormalText;
        public const string PaneHeaderWithQueueStatusPropertyName = "PaneHeaderWithQueueStatus";
        public string PaneHeaderWithQueueStatus
        {
            get { return _paneHeaderWithQueueStatus; }
            private set
            {
                // The comparison ignores case, so a new text that differs only in letter case
                // keeps the old text and raises no notification.
                if (!string.Equals(_paneHeaderWithQueueStatus, value, StringComparison.OrdinalIgnoreCase))
                {
                    _paneHeaderWithQueueStatus = value;
                    OnPropertyChanged(PaneHeaderWithQueueStatusPropertyName);
                }
            }
        }

        protected LantavoAppMainViewModelBase(
            bool isClosingCancelEnabled,
            ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController,
            ILantavoConnectionController connectionController,
            ILantavoJobQueuesController jobQueuesController,
            ILantavoSettingController settingController,
            ILantavoFeatureManager featureManager)
            : base(isClosingCancelEnabled)
        {
            if (clientSettingController is null)
            {
                throw new ArgumentNullException(nameof(clientSettingController));
            }

            _connectionController = connectionController ?? throw new ArgumentNullException(nameof(connectionController));
            _jobQueuesController = jobQueuesController ?? throw new ArgumentNullException(nameof(jobQueuesController));
            _featureManager = featureManager ?? throw new ArgumentNullException(nameof(featureManager));

            _settingController = settingController ?? throw new ArgumentNullException(nameof(settingController));
            // QueueSize changes on this setting re-evaluate the history pane, since a size of 0
            // hides it.
            _settingController.Setting.HistoryQueueSetting.PropertyChanged += HistoryQueueSetting_PropertyChanged;

            // HasFlag checks each client type bit on its own, so both properties can be true at
            // once.
            IsImageClient = _connectionController.ClientType.HasFlag(LantavoClientTypes.ClientDriver);
            IsCadClient = _connectionController.ClientType.HasFlag(LantavoClientTypes.ClientXpsCad);

            _connectionController.PropertyChanged += ConnectionController_PropertyChanged;
            _jobQueuesController.PropertyChanged += JobQueuesController_PropertyChanged;

            _featureManager.FeaturesChanged += FeatureManager_FeaturesChanged;

            // First evaluation uses the default requested visibility of true, so the result here
            // depends only on the features and the queue size.
            RefreshJobQueuePaneVisibility();
            RefreshJobHistoryPaneVisibility();
            // Writes the backing field directly, so no PropertyChanged is raised during
            // construction.
            _isLoggedOn = _connectionController.IsLoggedOn;

            // Every LantavoContentPaneVisibilityMessageObject sent through the default messenger
            // reaches HandleMessageObject on this instance.
            WeakReferenceMessenger.Default.Register<LantavoContentPaneVisibilityMessageObject>(this, (r, m) =>
            {
                HandleMessageObject(m);
            });

            // A static event keeps a reference to this instance until the handler is removed,
            // which Cleanup does.
            LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;
        }

        private void ConnectionController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only the login property is mirrored; other connection property changes are
                // ignored. Exceptions are traced, not rethrown, so they never reach the object
                // raising the event.
                if (e.PropertyName == IsLoggedOnPropertyName)
                {
                    IsLoggedOn = _connectionController.IsLoggedOn;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobQueuesController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only a change of the pending status flags rebuilds the header text.
                if (e.PropertyName == nameof(ILantavoJobQueuesController.PendingJobsQueueStatus))
                {
                    UpdatePaneHeaderWithQueueStatus();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void Localization_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A culture switch rebuilds the header so the appended status words use the new
                // language.
                if (e.PropertyName == nameof(LantavoLocalization.CurrentCulture))
                {
                    UpdatePaneHeaderWithQueueStatus();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// An async void event handler; the try/catch is what keeps an exception from the awaited
        /// dispatcher call from escaping the handler.
        /// </summary>
        private async void FeatureManager_FeaturesChanged(object sender, EventArgs e)
        {
            try
            {
                // Both refreshes run through LantavoDispatcherHelper at normal priority, not on
                // the thread that raised FeaturesChanged.
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    RefreshJobQueuePaneVisibility();
                    RefreshJobHistoryPaneVisibility();
                });
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void HistoryQueueSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Matched against a literal name, so renaming QueueSize on the setting would stop
                // this refresh.
                if (e.PropertyName == "QueueSize")
                {
                    RefreshJobHistoryPaneVisibility();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Null messages and unknown pane names do nothing. Pane names must match these literals
        /// exactly.
        /// </summary>
        private void HandleMessageObject(LantavoContentPaneVisibilityMessageObject messageObject)
        {
            if (messageObject is not null)
            {
                var paneName = messageObject.PaneName;
                switch (paneName)
                {
                    case ("conpJobCreator"):
                        JobCreatorPaneVisibility = messageObject.Visibility;
                        break;

                    case ("conpJobQueue"):
                        // Stores the request, then re-evaluates. A request for true can still
                        // leave the pane hidden while the queue feature is inactive.
                        _jobQueuePaneRequestedVisibility = messageObject.Visibility;
                        RefreshJobQueuePaneVisibility();
                        break;

                    case ("conpJobHistory"):
                        // Same as the queue pane, but the refresh also needs QueueSize above 0;
                        // for example, a request of true with QueueSize 0 gives false.
                        _jobHistoryPaneRequestedVisibility = messageObject.Visibility;
                        RefreshJobHistoryPaneVisibility();
                        break;

                    case ("conpPreviewPane"):
                        PreviewPaneVisibility = messageObject.Visibility;
                        break;

                    case ("conpScannerStatus"):
                        ScannerStatusPaneVisibility = messageObject.Visibility;
                        break;

                    case ("conpPrinterStatus"):
                        PrinterStatusPaneVisibility = messageObject.Visibility;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the header from the current status flags and culture; the setter raises a
        /// notification only if the text changed.
        /// </summary>
        private void UpdatePaneHeaderWithQueueStatus()
        {
            var newText = _queueNormalText;

            // Each flag is checked on its own and appended in a fixed order. With both flags set,
            // the text is " - <JobIdsReceived text> - <DetailsReceived text>"; with neither, it
            // stays " ".
            if (_jobQueuesController.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.JobIdsReceivedFromServer))
            {
                newText += LantavoLocalization.Format(" - {0}",
                                                  LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForEnum(
                                                      LantavoPendingJobsQueueStatus.JobIdsReceivedFromServer,
                                                      LantavoLocalizationPurpose.Display,
                                                      LantavoLocalizationContext.None));
            }

            if (_jobQueuesController.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.DetailsReceivedFromServer))
            {
                newText += LantavoLocalization.Format(" - {0}",
                                                  LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForEnum(
                                                      LantavoPendingJobsQueueStatus.DetailsReceivedFromServer,
                                                      LantavoLocalizationPurpose.Display,
                                                      LantavoLocalizationContext.None));
            }

            PaneHeaderWithQueueStatus = newText;
        }

        private void RefreshJobQueuePaneVisibility()
        {
            // Same FeatureActive query with the three queue feature names as in
            // RefreshJobHistoryPaneVisibility.
            bool queueViewFeatureActive = _featureManager.FeatureActive("QueueView", "QueueEdit", "QueueAdmin");
            JobQueuePaneVisibility = _jobQueuePaneRequestedVisibility && queueViewFeatureActive;
        }

        private void RefreshJobHistoryPaneVisibility()
        {
            bool queueViewFeatureActive = _featureManager.FeatureActive("QueueView", "QueueEdit", "QueueAdmin");
            // Example: requested true, feature active and QueueSize 5 gives true; QueueSize 0
            // gives false whatever was requested.
            JobHistoryPaneVisibility =
                _jobHistoryPaneRequestedVisibility &&
                queueViewFeatureActive &&
                _settingController.Setting.HistoryQueueSetting.QueueSize > 0;
        }

        public void HandleLayoutLoadedFromXml()
        {
            // IMPORTANT: Property changed is only raised if values change during RefreshJobQueuePaneVisibility or RefreshJobHistoryPaneVisibility.
            // This workaround ensures that property changed for both properties are raised for sure.
            var oldValueJobQueuePaneVisibility = JobQueuePaneVisibility;
            // Values are captured before the refresh. If the refresh changes a value, the setter
            // has already notified; otherwise the code below raises the notification. Either way
            // each property gets exactly one notification.
            var oldValueJobHistoryPaneVisibility = JobHistoryPaneVisibility;

            RefreshJobQueuePaneVisibility();
            RefreshJobHistoryPaneVisibility();

            if (oldValueJobQueuePaneVisibility == JobQueuePaneVisibility)
            {
                LantavoTracer.TraceDebug($"{nameof(HandleLayoutLoadedFromXml)}: Raise PropertyChanged for {JobQueuePaneVisibilityPropertyName} although value {JobQueuePaneVisibility} didn't change.");
                OnPropertyChanged(JobQueuePaneVisibilityPropertyName);
            }

            if (oldValueJobHistoryPaneVisibility == JobHistoryPaneVisibility)
            {
                LantavoTracer.TraceDebug($"{nameof(HandleLayoutLoadedFromXml)}: Raise PropertyChanged for {JobHistoryPaneVisibilityPropertyName} although value {JobHistoryPaneVisibility} didn't change.");
                OnPropertyChanged(JobHistoryPaneVisibilityPropertyName);
            }
        }

        /// <summary>
        /// Required by ILantavoClaimSetProviderReceiver.
        /// </summary>
        public ILantavoClaimSetProvider ClaimSetProvider { get; set; }

        /// <summary>
        /// Detaches the connection, job-queue and localization handlers before the base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            _connectionController.PropertyChanged -= ConnectionController_PropertyChanged;
            _jobQueuesController.PropertyChanged -= JobQueuesController_PropertyChanged;

            LantavoLocalization.StaticPropertyChanged -= Localization_StaticPropertyChanged;

            base.Cleanup();
        }

        protected override bool DoWorkWhenClosing()
        {
            // Logs off before the base closing work, whose result is returned unchanged.
            _connectionController.LogOff();
            return base.DoWorkWhenClosing();
        }
    }
}
