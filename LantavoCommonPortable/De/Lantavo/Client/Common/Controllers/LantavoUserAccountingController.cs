namespace De.Lantavo.Client.Common.Controllers
{
    using De.Lantavo.Common;
    using De.Lantavo.Common.Crypto;
    using De.Lantavo.Common.Model;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Controller class for communication with the server.
    /// </summary>
    public sealed class LantavoUserAccountingController
        : LantavoController
        , ILantavoUserAccountingController,
          ILantavoUserAccountingProvider, ILantavoAccountingValidationProvider, ILantavoSecurePrintingValidationProvider,
          ILantavoChangingSessionSalt, IDisposable
    {
        #region Fields
        /// <summary>
        /// Holds one of two values
        /// </summary>
        private bool _updateUsersRolesAndFeaturesViaExecutionHelperAsyncSuccessful;

        /// <summary>
        /// Holds one of two values
        /// </summary>
        private bool _updateSessionSaltsViaExecutionHelperAsyncSuccessful;

        /// <summary>
        /// Holds one of two values
        /// </summary>
        private bool _domainConnectionStateViaExecutionHelperAsyncSuccessful;

        /// <summary>
        /// Holds one of two values
        /// </summary>
        private bool _keyCodeDataValid;

        /// <summary>
        /// The updates the useres roles and features via execution helper async.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdateUsersRolesAndFeatures;

        /// <summary>
        /// The updates the sessions salts execution helper
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdateSessionSalts;

        /// <summary>
        /// The updates the domain connection state execution helper
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorDomainConnectionState;

        /// <summary>
        /// The executor accounting tiers.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorAccountingTiers;

        /// <summary>
        /// The master secret encrypt provider
        /// </summary>
        private readonly ILantavoMasterSecretEncryptionProvider _masterSecretEncryptionProvider;

        /// <summary>
        /// The setting controller
        /// </summary>
        private readonly ILantavoSettingController _settingController;

        /// <summary>
        /// The connection controller
        /// </summary>
        private readonly ILantavoConnectionController _connectionController;

        /// <summary>
        /// The trigger authentication async is running
        /// </summary>
        private int _triggerAuthenticationAsyncIsRunning;

        /// <summary>
        /// The name of the <see cref="EnforceSecuredPrint"/> property.
        /// </summary>
        public const string EnforceSecuredPrintPropertyName = nameof(EnforceSecuredPrint);

        /// <summary>
        /// Backing store for the <see cref="EnforceSecuredPrint"/> property.
        /// </summary>
        private bool _enforceSecuredPrint;

        /// <summary>
        /// The name of the <see cref="ClearAccountingAfterSubmitPrint"/> property.
        /// </summary>
        public const string ClearAccountingAfterSubmitPrintPropertyName = nameof(ClearAccountingAfterSubmitPrint);

        /// <summary>
        /// Backing store for the <see cref="ClearAccountingAfterSubmitPrint"/> property.
        /// </summary>
        private bool _clearAccountingAfterSubmitPrint;

        /// <summary>
        /// The name of the <see cref="ClearAccountingAfterSubmitCopy"/> property.
        /// </summary>
        public const string ClearAccountingAfterSubmitCopyPropertyName = nameof(ClearAccountingAfterSubmitCopy);

        /// <summary>
        /// Backing store for the <see cref="ClearAccountingAfterSubmitCopy"/> property.
        /// </summary>
        private bool _clearAccountingAfterSubmitCopy;

        /// <summary>
        /// The name of the <see cref="ClearAccountingAfterSubmitScan"/> property.
        /// </summary>
        public const string ClearAccountingAfterSubmitScanPropertyName = nameof(ClearAccountingAfterSubmitScan);

        /// <summary>
        /// Backing store for the <see cref="ClearAccountingAfterSubmitScan"/> property.
        /// </summary>
        private bool _clearAccountingAfterSubmitScan;

        /// <summary>
        /// Backing store for the <see cref="DomainServerPollingInterval"/> property.
        /// </summary>
        private int _domainServerPollingInterval;

        /// <summary>
        /// Backing store for the <see cref="DomainServerName"/> property.
        /// </summary>
        private string _domainServerName;

        /// <summary>
        /// Backing store for the <see cref="DomainContainer"/> property.
        /// </summary>
        private string _domainContainer;

        /// <summary>
        /// Backing store for the <see cref="DomainUserName"/> property.
        /// </summary>
        private string _domainUserName;

        /// <summary>
        /// Backing store for the <see cref="DomainPassword"/> property.
        /// </summary>
        private string _domainPassword;

        /// <summary>
        /// The name of the <see cref="Authentication"/> property.
        /// </summary>
        public const string AuthenticationPropertyName = nameof(Authentication);

        /// <summary>
        /// Backing store for the <see cref="Authentication"/> property.
        /// </summary>
        private LantavoAuthenticationContainer _authentication;

        /// <summary>
        /// The name of the <see cref="AccountingFields"/> property.
        /// </summary>
        public const string AccountingFieldsPropertyName = nameof(AccountingFields);

        /// <summary>
        /// The name of the <see cref="DomainConnectionState"/> property.
        /// </summary>
        public const string DomainConnectionStatePropertyName = nameof(DomainConnectionState);

        /// <summary>
        /// Backing store for the <see cref="DomainConnectionState"/> property.
        /// </summary>
        private LantavoConnectionState _domainConnectionState;

        /// <summary>
        /// The name of the <see cref="DomainSslUsage"/> property.
        /// </summary>
        public const string DomainSslUsagePropertyName = nameof(DomainSslUsage);

        /// <summary>
        /// The name of the <see cref="DomainAllowAuthenticateByCard"/> property.
        /// </summary>
        public const string DomainAllowAuthenticateByCardPropertyName = nameof(DomainAllowAuthenticateByCard);

        /// <summary>
        /// Backing store for the <see cref="DomainAllowAuthenticateByCard"/> property.
        /// </summary>
        private bool _domainAllowAuthenticateByCard;

        /// <summary>
        /// The name of the <see cref="AccountingTierInfos"/> property.
        /// </summary>
        public const string AccountingTierInfosPropertyName = nameof(AccountingTierInfos);

        /// <summary>
        /// The name of the <see cref="SessionSalts"/> property.
        /// </summary>
        public const string SessionSaltsPropertyName = nameof(SessionSalts);

        /// <summary>
        /// Backing store for the <see cref="SessionSalts"/> property.
        /// </summary>
        private List<byte[]> _sessionSalts;
        #endregion

        /// <summary>
        /// Gets a value indicating whether the guest user is active
        /// </summary>
        public bool GuestUserIsActive { get; private set; }

        /// <summary>
        /// Gets the user SID guest.
        /// </summary>
        /// <value>The user SID guest.</value>
        public string UserSidGuest { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether enforce secured print
        /// </summary>
        public bool EnforceSecuredPrint
        {
            get
            {
                return _enforceSecuredPrint;
            }

            private set
            {
                if (value != _enforceSecuredPrint)
                {
                    _enforceSecuredPrint = value;
                    OnPropertyChanged(EnforceSecuredPrintPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether clear accounting after submit print
        /// </summary>
        public bool ClearAccountingAfterSubmitPrint
        {
            get
            {
                return _clearAccountingAfterSubmitPrint;
            }

            private set
            {
                if (value != _clearAccountingAfterSubmitPrint)
                {
                    _clearAccountingAfterSubmitPrint = value;
                    OnPropertyChanged(ClearAccountingAfterSubmitPrintPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether clear accounting after submit copy
        /// </summary>
        public bool ClearAccountingAfterSubmitCopy
        {
            get
            {
                return _clearAccountingAfterSubmitCopy;
            }

            private set
            {
                if (value != _clearAccountingAfterSubmitCopy)
                {
                    _clearAccountingAfterSubmitCopy = value;
                    OnPropertyChanged(ClearAccountingAfterSubmitCopyPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether clear accounting after submit scan
        /// </summary>
        public bool ClearAccountingAfterSubmitScan
        {
            get
            {
                return _clearAccountingAfterSubmitScan;
            }

            private set
            {
                if (value != _clearAccountingAfterSubmitScan)
                {
                    _clearAccountingAfterSubmitScan = value;
                    OnPropertyChanged(ClearAccountingAfterSubmitScanPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the domain server polling interval
        /// </summary>
        public int DomainServerPollingInterval
        {
            get
            {
                return _domainServerPollingInterval;
            }

            set
            {
                if (value != _domainServerPollingInterval)
                {
                    _domainServerPollingInterval = value;
                    OnPropertyChanged(nameof(DomainServerPollingInterval));
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the domain server
        /// </summary>
        public string DomainServerName
        {
            get
            {
                return _domainServerName;
            }

            set
            {
                if (value != _domainServerName)
                {
                    _domainServerName = value;
                    OnPropertyChanged(nameof(DomainServerName));
                }
            }
        }

        /// <summary>
        /// Gets or sets the domain container
        /// </summary>
        public string DomainContainer
        {
            get
            {
                return _domainContainer;
            }

            set
            {
                if (value != _domainContainer)
                {
                    _domainContainer = value;
                    OnPropertyChanged(nameof(DomainContainer));
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the domain user
        /// </summary>
        public string DomainUserName
        {
            get
            {
                return _domainUserName;
            }

            set
            {
                if (value != _domainUserName)
                {
                    _domainUserName = value;
                    OnPropertyChanged(nameof(DomainUserName));
                }
            }
        }

        /// <summary>
        /// Gets or sets the domain password
        /// </summary>
        public string DomainPassword
        {
            get
            {
                return _domainPassword;
            }

            set
            {
                if (value != _domainPassword)
                {
                    _domainPassword = value;
                    OnPropertyChanged(nameof(DomainPassword));
                }
            }
        }

        /// <summary>
        /// Gets the domain group to role dictionary.
        /// </summary>
        /// <value>The domain group to role dictionary.</value>
        public Dictionary<string, string> DomainGroupToRoleDictionary
        {
            get
            {
                lock (_domainGroupToRoleDictionaryLock)
                {
                    return new Dictionary<string, string>(_domainGroupToRoleDictionary);
                }
            }
        }

        /// <summary>
        /// Gets the domain attribute to property dictionary.
        /// </summary>
        /// <value>The domain attribute to property dictionary.</value>
        public Dictionary<string, string> DomainAttributeToPropertyDictionary
        {
            get
            {
                lock (_domainAttributeToPropertyDictionaryLock)
                {
                    return new Dictionary<string, string>(_domainAttributeToPropertyDictionary);
                }
            }
        }

        /// <summary>
        /// Gets the domain groups.
        /// </summary>
        /// <value>The domain groups.</value>
        public Collection<string> DomainGroups
        {
            get
            {
                lock (_domainGroupsLock)
                {
                    return new Collection<string>(_domainGroups);
                }
            }
        }

        /// <summary>
        /// Gets the authentication container
        /// </summary>
        /// <value>The authentication container.</value>
        public LantavoAuthenticationContainer Authentication
        {
            get
            {
                return _authentication;
            }

            private set
            {
                if (!ReferenceEquals(_authentication, value))
                {
                    _authentication = value;

                    OnPropertyChanged(AuthenticationPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the domain connection state
        /// </summary>
        /// <value>The domain connection state.</value>
        public LantavoConnectionState DomainConnectionState
        {
            get
            {
                return _domainConnectionState;
            }

            private set
            {
                if (value != _domainConnectionState)
                {
                    _domainConnectionState = value;

                    OnPropertyChanged(DomainConnectionStatePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the domain ssl usage.
        /// </summary>
        /// <value>The domain ssl usage.</value>
        public LantavoSslUsage DomainSslUsage
        {
            get
            {
                return _domainSslUsage;
            }
            private set
            {
                if (value != _domainSslUsage)
                {
                    _domainSslUsage = value;

                    OnPropertyChanged(DomainSslUsagePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether domain allow authenticate by card
        /// </summary>
        public bool DomainAllowAuthenticateByCard
        {
            get
            {
                return _domainAllowAuthenticateByCard;
            }

            private set
            {
                if (value != _domainAllowAuthenticateByCard)
                {
                    _domainAllowAuthenticateByCard = value;

                    OnPropertyChanged(DomainAllowAuthenticateByCardPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is automatic guest usage allowed by client
        /// </summary>
        public bool IsAutomaticGuestUsageAllowedByClient
        {
            get;
            set;
        } = true;

        /// <summary>
        /// Gets or sets a value indicating whether is automatic current windows user usage allowed by client
        /// </summary>
        public bool IsAutomaticCurrentWindowsUserUsageAllowedByClient
        {
            get;
            set;
        } = true;

        /// <summary>
        /// Gets the ALL users
        /// </summary>
        public ObservableCollection<LantavoUser> AllUsers
        {
            get;
        }
        = new ObservableCollection<LantavoUser>();

        /// <summary>
        /// Gets the visible users
        /// </summary>
        public ObservableCollection<LantavoUser> VisibleUsers
        {
            get;
        }
        = new ObservableCollection<LantavoUser>();

        /// <summary>
        /// Gets the active users
        /// </summary>
        public ObservableCollection<LantavoUser> ActiveUsers
        {
            get;
        }
        = new ObservableCollection<LantavoUser>();

        /// <summary>
        /// Gets the available roles
        /// </summary>
        public ObservableCollection<LantavoRole> AvailableRoles
        {
            get;
        }
        = new ObservableCollection<LantavoRole>();

        /// <summary>
        /// Gets the active roles
        /// </summary>
        public ObservableCollection<LantavoRole> ActiveRoles
        {
            get;
        }
        = new ObservableCollection<LantavoRole>();

        /// <summary>
        /// Gets the available features
        /// </summary>
        public ObservableCollection<LantavoFeature> AvailableFeatures
        {
            get;
        }
        = new ObservableCollection<LantavoFeature>();
        #region Locks

        /// <summary>
        /// Synchronizes access to <see cref="_domainGroupToRoleDictionary"/>.
        /// </summary>
        private readonly object _domainGroupToRoleDictionaryLock = new object();

        /// <summary>
        /// The wrapped user to role dictionary for setting and getting.
        /// </summary>
        private readonly Dictionary<string, string> _domainGroupToRoleDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Synchronizes access to <see cref="_domainAttributeToPropertyDictionary"/>.
        /// </summary>
        private readonly object _domainAttributeToPropertyDictionaryLock = new object();

        /// <summary>
        /// The wrapped user group dictionary.
        /// </summary>
        private readonly Dictionary<string, string> _domainAttributeToPropertyDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Synchronizes access to <see cref="_domainGroups"/>.
        /// </summary>
        private readonly object _domainGroupsLock = new object();

        /// <summary>
        /// The wrapped user groups.
        /// </summary>
        private readonly Collection<string> _domainGroups = new Collection<string>();
        #endregion

        /// <summary>
        /// Gets the accounting fields
        /// </summary>
        public ObservableCollection<LantavoAccountingFieldContainer> AccountingFields
        {
            get;
        }
        = new ObservableCollection<LantavoAccountingFieldContainer>();

        /// <summary>
        /// Gets the allowed secure printing modes
        /// </summary>
        public ObservableCollection<LantavoSecurePrintingMode> AllowedSecurePrintingModes
        {
            get;
        }
        = new ObservableCollection<LantavoSecurePrintingMode>();

        /// <summary>
        /// Gets the <see cref="LantavoAccountingTierInfo"/> collection.
        /// </summary>
        /// <value>The tier info collection.</value>
        public ICollection<LantavoAccountingTierInfo> AccountingTierInfos
        {
            get;
        }
        = new List<LantavoAccountingTierInfo>();

        /// <summary>
        /// Backing storage for the <see cref="DomainSslUsage"/> property.
        /// </summary>
        private LantavoSslUsage _domainSslUsage = LantavoSslUsage.Request;

        /// <summary>
        /// Gets the sync object used to lock access to <see cref="SessionSalts"/>.
        /// </summary>
        public object SessionSaltLock
        {
            get;
        }
        = new object();

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the LantavoUserAccountingController class
        /// </summary>
        /// <param name="communicationContext">Context of the communication.</param>
        /// <param name="changesManager">The changes manager</param>
        /// <param name="connectionController">The connection controller</param>
        /// <param name="settingController">The setting controller.</param>
        /// <param name="masterSecretEncryptProvider">The master secret encryption provider.</param>
        /// <param name="providers">The providers.</param>
        /// <exception cref="ArgumentNullException"><paramref name="connectionController"/> is nullptr.
        /// - or -
        /// <paramref name="settingController"/> is nullptr.
        /// - or -
        /// <paramref name="masterSecretEncryptProvider"/> is nullptr
        /// - or -
        /// <paramref name="providers"/> is nullptr</exception>
        public LantavoUserAccountingController(
            ILantavoCommunicationContext communicationContext,
            ILantavoChangesManager changesManager,
            ILantavoConnectionController connectionController,
            ILantavoSettingController settingController,
            ILantavoMasterSecretEncryptionProvider masterSecretEncryptProvider,
            ILantavoProviders providers)
            : base(
                  communicationContext,
                  changesManager,
                  connectionController)
        {
            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }
            _connectionController = connectionController ?? throw new ArgumentNullException(nameof(connectionController));
            _settingController = settingController ?? throw new ArgumentNullException(nameof(settingController));
            // KeyCodeData.ObjectChanged is subscribed here but not removed in Dispose.
            _settingController.KeyCodeData.ObjectChanged += KeyCodeData_ObjectChanged;
            _masterSecretEncryptionProvider = masterSecretEncryptProvider
                ?? throw new ArgumentNullException(nameof(masterSecretEncryptProvider));
            _executorUpdateUsersRolesAndFeatures
                = new LantavoTaskExecutionHelper("UserAccountingController-UpdateUsersRolesAndFeatures")
                .SetWorker(UpdateUsersRolesAndFeaturesViaExecutionHelperAsync);
            _executorUpdateSessionSalts
                = new LantavoTaskExecutionHelper("UserAccountingController-UpdateSessionSalts")
                .SetWorker(UpdateSessionSaltsViaExecutionHelperAsync);
            _executorDomainConnectionState
                = new LantavoTaskExecutionHelper("UserAccountingController-DomainConnectionState")
                .SetWorker(DomainConnectionStateViaExecutionHelperAsync);
            _executorAccountingTiers
                = new LantavoTaskExecutionHelper("UserAccountingController-AccountingTiers")
                .SetWorker(AccountingTiersViaExecutionHelperAsync);

            PropertyChanged += This_PropertyChanged;
            _connectionController.LogOffSuccessful += ConnectionController_LogOffSuccessful;
            _settingController.PropertyChanged += SettingController_PropertyChanged;

            // The modes are filled before any authentication exists, so New, Normal and Safe are
            // present from the start.
            UpdateAllowedSecurePrintingModes();

            // The controller registers itself as all four providers before the executors are wired
            // to change notifications.
            providers.AccountingValidationProvider = this;
            providers.SecurePrintingValidationProvider = this;
            providers.UserAccountingProvider = this;
            providers.ChangingSessionSaltProvider = this;

            // Initialization - BEGIN
            FinalizeConstructor(
                null,
                new ChangeDictionary
                {
                        { LantavoChanges.Users, _executorUpdateUsersRolesAndFeatures },
                        { LantavoChanges.Settings, _executorUpdateSessionSalts },
                        { LantavoChanges.Domain, _executorDomainConnectionState },
                        { LantavoChanges.AccountingTiers, _executorAccountingTiers },
                });
        }
        #endregion

        /// <summary>
        /// Occurs when [available features updated successfully].
        /// </summary>
        public event EventHandler<EventArgs> AvailableFeaturesUpdatedSuccessfully;
        #region Methods

        private void OnAvailableFeaturesUpdatedSuccessfully()
        {
            LantavoNewToolsPortable.Raise(AvailableFeaturesUpdatedSuccessfully, this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [available roles updated successfully].
        /// </summary>
        public event EventHandler<EventArgs> AvailableRolesUpdatedSuccessfully;

        private void OnAvailableRolesUpdatedSuccessfully()
        {
            LantavoNewToolsPortable.Raise(AvailableRolesUpdatedSuccessfully, this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [users updated successfully].
        /// </summary>
        public event EventHandler<EventArgs> UsersUpdatedSuccessfully;

        private void OnUsersUpdatedSuccessfully()
        {
            LantavoNewToolsPortable.Raise(UsersUpdatedSuccessfully, this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [all users updated successfully].
        /// </summary>
        public event EventHandler<EventArgs> AllUsersUpdatedSuccessfully;

        private void OnAllUsersUpdatedSuccessfully()
        {
            LantavoNewToolsPortable.Raise(AllUsersUpdatedSuccessfully, this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [visible users updated successfully].
        /// </summary>
        public event EventHandler<EventArgs> VisibleUsersUpdatedSuccessfully;

        private void OnVisibleUsersUpdatedSuccessfully()
        {
            LantavoNewToolsPortable.Raise(VisibleUsersUpdatedSuccessfully, this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [active users updated successfully].
        /// </summary>
        public event EventHandler<EventArgs> ActiveUsersUpdatedSuccessfully;

        private void OnActiveUsersUpdatedSuccessfully()
        {
            LantavoNewToolsPortable.Raise(ActiveUsersUpdatedSuccessfully, this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [accounting fields updated successfully].
        /// </summary>
        public event EventHandler<EventArgs> AccountingFieldsUpdatedSuccessfully;

        private void OnAccountingFieldsUpdatedSuccessfully()
        {
            LantavoNewToolsPortable.Raise(AccountingFieldsUpdatedSuccessfully, this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [user authentication required].
        /// </summary>
        public event EventHandler<EventArgs> UserAuthenticationRequired;

        private void OnUserAuthenticationRequired()
        {
            LantavoNewToolsPortable.Raise(UserAuthenticationRequired, this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [domain attribute to property dictionary updated].
        /// </summary>
        public event EventHandler<EventArgs> DomainAttributeToPropertyDictionaryUpdated;

        /// <summary>
        /// Called when [domain attribute to property dictionary updated].
        /// </summary>
        private void OnDomainAttributeToPropertyDictionaryUpdated()
        {
            LantavoNewToolsPortable.Raise(DomainAttributeToPropertyDictionaryUpdated, this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [domain group to role dictionary updated].
        /// </summary>
        public event EventHandler<EventArgs> DomainGroupToRoleDictionaryUpdated;

        /// <summary>
        /// Called when [domain group to role dictionary updated].
        /// </summary>
        private void OnDomainGroupToRoleDictionaryUpdated()
        {
            LantavoNewToolsPortable.Raise(DomainGroupToRoleDictionaryUpdated, this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [domain groups updated].
        /// </summary>
        public event EventHandler<EventArgs> DomainGroupsUpdated;

        /// <summary>
        /// Called when [domain groups updated].
        /// </summary>
        private void OnDomainGroupsUpdated()
        {
            LantavoNewToolsPortable.Raise(DomainGroupsUpdated, this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [domain settings updated].
        /// </summary>
        public event EventHandler<EventArgs> DomainSettingsUpdated;

        /// <summary>
        /// Called when [domain settings updated].
        /// </summary>
        private void OnDomainSettingsUpdated()
        {
            LantavoNewToolsPortable.Raise(DomainSettingsUpdated, this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [accounting tiers updated].
        /// </summary>
        public event EventHandler<EventArgs> AccountingTiersUpdated;

        /// <summary>
        /// Called when [accounting tiers updated].
        /// </summary>
        private void OnAccountingTiersUpdated()
        {
            LantavoNewToolsPortable.Raise(AccountingTiersUpdated, this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the change of a setting
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private async void SettingController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(ILantavoSettingController.KeyCodeDataValid):
                        {
                            _keyCodeDataValid = _settingController.KeyCodeDataValid;
                            // A change in key code validity can complete the preconditions, so
                            // authentication is tried again here.
                            await TriggerAuthenticationIfPossibleAsync(true).ConfigureAwait(false);
                            break;
                        }
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the LogOffSuccessful event of the ConnectionController control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">
        /// The <see cref="EventArgs"/>
        /// instance  containing the event data.
        /// </param>
        private void ConnectionController_LogOffSuccessful(
            object sender,
            EventArgs e)
        {
            try
            {
                // After a log-off all three flags are cleared, so no automatic log-in happens
                // until each worker has completed a new logged-on pass.
                _updateUsersRolesAndFeaturesViaExecutionHelperAsyncSuccessful = false;
                _updateSessionSaltsViaExecutionHelperAsyncSuccessful = false;
                _domainConnectionStateViaExecutionHelperAsyncSuccessful = false;
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the ObjectChanged event of the _settingController.KeyCodeData control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void KeyCodeData_ObjectChanged(object sender, EventArgs e)
        {
            try
            {
                LantavoTracer.TraceInfo("Reconnecting user due to license change");
                // A license change drops the current user without a guest log-in, then goes
                // through the guarded trigger, which re-checks every precondition.
                await DisconnectCurrentUserAsync(false).ConfigureAwait(false);
                await TriggerAuthenticationIfPossibleAsync(true).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the change of this instance
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case EnforceSecuredPrintPropertyName:
                        UpdateAllowedSecurePrintingModes();
                        break;
                    case AuthenticationPropertyName:
                        UpdateAllowedSecurePrintingModes();
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Updates the allowed secure printing modes
        /// </summary>
        private void UpdateAllowedSecurePrintingModes()
        {
            // New is always allowed. Normal is removed only while secured print is enforced, and
            // Safe is removed only while the guest is the authenticated user.
            if (!AllowedSecurePrintingModes.Contains(LantavoSecurePrintingMode.New))
            {
                AllowedSecurePrintingModes.Add(LantavoSecurePrintingMode.New);
            }

            if (_enforceSecuredPrint)
            {
                AllowedSecurePrintingModes.Remove(LantavoSecurePrintingMode.Normal);
            }
            else
            {
                if (!AllowedSecurePrintingModes.Contains(LantavoSecurePrintingMode.Normal))
                {
                    AllowedSecurePrintingModes.Add(LantavoSecurePrintingMode.Normal);
                }
            }

            var authenticationUserSid = Authentication?.User?.Sid;

            // Both SIDs must be non-null. Otherwise two null SIDs would compare equal and wrongly
            // treat a user with no SID as the guest.
            if (
                UserSidGuest != null
                && authenticationUserSid != null
                && authenticationUserSid == UserSidGuest)
            {
                AllowedSecurePrintingModes.Remove(LantavoSecurePrintingMode.Safe);
            }
            else
            {
                if (!AllowedSecurePrintingModes.Contains(LantavoSecurePrintingMode.Safe))
                {
                    AllowedSecurePrintingModes.Add(LantavoSecurePrintingMode.Safe);
                }
            }
        }

        /// <summary>
        /// Called when <see cref="LantavoTaskExecutionHelper"/> instance call the execution helper.
        /// </summary>
        /// <remarks>
        /// Do not use <see cref="ConnectionController"/> properties: this code is executed in a different context.
        /// Especially <see cref="ConnectionController.IsLoggedOn"/> will possibly be incorrect due time shift.</remarks>
        /// <returns>Task</returns>
        private async Task UpdateSessionSaltsViaExecutionHelperAsync()
        {
            // IsLoggedOn is read once and cached. Every later step and the success flag use this
            // one value, so a log-off during the awaits cannot leave the salts from one state
            // paired with the flag from another.
            var getLatest = ConnectionController.IsLoggedOn;

            // Retrieve
            IEnumerable<byte[]> latestSessionSalts;
            latestSessionSalts = getLatest
                ? await GetSessionSaltsAsync().ConfigureAwait(false)
                : null;

            // If empty fill
            latestSessionSalts = latestSessionSalts ?? new List<byte[]>();

            // Dispatch
            lock (SessionSaltLock)
            {
                _sessionSalts = new List<byte[]>(latestSessionSalts);
                // The salts and the success flag are set under the same lock, so a reader never
                // sees new salts with an old flag. After a logged-off pass the list is empty and
                // the flag is false.
                _updateSessionSaltsViaExecutionHelperAsyncSuccessful = getLatest;
            }

            // The event is raised outside the lock, so handlers can read SessionSalts without
            // nesting the lock.
            OnSessionSaltChanged();
            await TriggerAuthenticationIfPossibleAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Called when <see cref="LantavoTaskExecutionHelper"/> instance call the execution helper.
        /// </summary>
        /// <remarks>
        /// Do not use <see cref="ConnectionController"/> properties: this code is executed in a different context.
        /// Especially <see cref="ConnectionController.IsLoggedOn"/> will possibly be incorrect due time shift.</remarks>
        /// <returns>Task</returns>
        private async Task DomainConnectionStateViaExecutionHelperAsync()
        {
            // Cache
            var getLatest = ConnectionController.IsLoggedOn;

            // Retrieve
            var latestState = getLatest
                ? await DomainConnectionStateAsync().ConfigureAwait(false)
                : LantavoConnectionState.LoggedOff;

            // Dispatch
            DomainConnectionState = latestState;
            // Clearing this flag when logged off keeps TriggerAuthenticationIfPossibleAsync from
            // starting a log-in until a logged-on pass has run.
            _domainConnectionStateViaExecutionHelperAsyncSuccessful = getLatest;
            await TriggerAuthenticationIfPossibleAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Called when accounting tiers should be updates.
        /// </summary>
        private async Task AccountingTiersViaExecutionHelperAsync()
        {
            // Cache
            var getLatest = ConnectionController.IsLoggedOn;

            // Retrieve
            var latestTiers = getLatest
                ? GetAccountingTiers(null)
                : null;

            // If empty fill
            latestTiers = latestTiers ?? new List<LantavoAccountingTierInfo>();

            // Dispatch
            await LantavoDispatcherHelper.RunNormalPriorityAsync(
                () =>
                {
                    // Locking on SyncRoot means other code that locks on the same root sees either
                    // the old list or the new one, never a half-filled list.
                    lock (((ICollection)AccountingTierInfos).SyncRoot)
                    {
                        // The null test cannot be true after the fill above. Only the empty case
                        // matters here.
                        if (latestTiers == null || !latestTiers.Any())
                        {
                            AccountingTierInfos.Clear();
                        }
                        else
                        {
                            AccountingTierInfos.ClearAndAdd(latestTiers);
                        }
                    }

                    OnAccountingTiersUpdated();
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Called when <see cref="LantavoTaskExecutionHelper"/> instance call the execution helper.
        /// </summary>
        /// <remarks>
        /// Do not use <see cref="ConnectionController"/> properties: this code is executed in a different context.
        /// Especially <see cref="ConnectionController.IsLoggedOn"/> will possibly be incorrect due time shift.</remarks>
        /// <returns>Task</returns>
        private async Task UpdateUsersRolesAndFeaturesViaExecutionHelperAsync()
        {
            var getLatest = ConnectionController.IsLoggedOn;

            //Retrieve
            var latestUsersRolesAndFeatures = getLatest
                ? await GetAvailableUsersRolesAndFeaturesAsync().ConfigureAwait(false)
                : null;

            //If empty fill
            latestUsersRolesAndFeatures = latestUsersRolesAndFeatures
                ?? new Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>(
                    Array.Empty<LantavoUser>(),
                    Array.Empty<LantavoRole>(),
                    Array.Empty<LantavoFeature>());

            //Dispatch available users, roles, features and features
            var helperResult = await LantavoDispatcherHelper.RunNormalPriorityAsync(
                () =>
                {
                    // All changes to the observable collections happen inside this dispatcher
                    // call. Features are merged first, then roles, then users, because each later
                    // step resolves its references against the collections already updated.
                    var result = new LantavoUserAccountingUserPartControllerDispatcherHelperResult
                    {
                        AvailableFeaturesUpdated = AvailableFeatures.UpdateFrom(
                            latestUsersRolesAndFeatures.Item3,
                            LantavoFeature.IdComparer,
                            (entry, otherEntry) =>
                            {
                                // Features and users are copied only when their content differs.
                                // Roles below are always copied but report a change only when
                                // their content differed.
                                var changed = !entry.ContentEquals(otherEntry, false);
                                if (changed)
                                {
                                    entry.CopyContentFrom(otherEntry, false);
                                }

                                return changed;
                            }),
                        AvailableRolesUpdated = AvailableRoles.UpdateFrom(
                            latestUsersRolesAndFeatures.Item2,
                            LantavoRole.IdComparer,
                            (entry, otherEntry) =>
                            {
                                var changed = !entry.ContentEquals(
                                    otherEntry,
                                    false,
                                    false);
                                entry.CopyContentFrom(otherEntry, false, false);

                                return changed;
                            })
                    };

                    // Update roles references of available roles
                    foreach (var role in AvailableRoles)
                    {
                        // Role feature references are rebound after every merge, so they point to
                        // the instances in AvailableFeatures, even when a feature was replaced.
                        role.UpdateFeatureReferences(AvailableFeatures);
                    }

                    // Update collection of active roles
                    var newActiveRoles = AvailableRoles.Where(x => !x.IsDeleted && x.IsActive);
                    ActiveRoles.UpdateCollectionFrom(
                        newActiveRoles,
                        new LantavoTransformationComparer<ILantavoAccountingItem, long>(
                            item => item.Id));

                    result.AllUsersUpdated = AllUsers.UpdateFrom(
                        latestUsersRolesAndFeatures.Item1,
                        LantavoUser.IdComparer,
                        (entry, otherEntry) =>
                        {
                            var changed = !entry.ContentEquals(
                                otherEntry,
                                false,
                                false);

                            if (changed)
                            {
                                entry.CopyContentFrom(otherEntry, false, false);
                            }

                            return changed;
                        });

                    // Update roles references of users
                    foreach (var user in AllUsers)
                    {
                        // User role references are rebound to the current AvailableRoles instances
                        // after every merge.
                        user.UpdateRoleReferences(AvailableRoles);
                    }

                    // VisibleUsers hides deleted users. ActiveUsers is the visible users that are
                    // also active, so every active user is also visible.
                    var visibleUsers = AllUsers.Where(x => !x.IsDeleted);
                    result.VisibleUsersUpdated = VisibleUsers.UpdateCollectionFrom(visibleUsers, LantavoUser.IdComparer);
                    var activeUsers = visibleUsers.Where(x => x.IsActive);
                    result.ActiveUsersUpdated = ActiveUsers.UpdateCollectionFrom(activeUsers, LantavoUser.IdComparer);

                    return result;
                }).ConfigureAwait(false);

            //Trigger events as necessary
            if (helperResult.AvailableFeaturesUpdated)
            {
                OnAvailableFeaturesUpdatedSuccessfully();
            }

            if (helperResult.AvailableRolesUpdated)
            {
                OnAvailableRolesUpdatedSuccessfully();
            }

            //Update user related properties
            var usersUpdated = false;
            if (helperResult.AllUsersUpdated)
            {
                OnAllUsersUpdatedSuccessfully();
                usersUpdated = true;
            }

            if (helperResult.VisibleUsersUpdated)
            {
                OnVisibleUsersUpdatedSuccessfully();
                usersUpdated = true;
            }

            if (helperResult.ActiveUsersUpdated)
            {
                OnActiveUsersUpdatedSuccessfully();
                usersUpdated = true;
            }

            // The guest SID and active flag are refreshed only when some user collection changed.
            // Otherwise they keep their last values. UpdateAllowedSecurePrintingModes reads
            // UserSidGuest.
            if (usersUpdated)
            {
                OnUsersUpdatedSuccessfully();
                {
                    // The guest is found by the exact display name "Guest", the same identifier
                    // DoGuestLoginAsync uses for its credentials.
                    var guest = AllUsers.FirstOrDefault(x => x.DisplayName == "Guest"); //hard coded
                    UserSidGuest = guest?.Sid;
                    GuestUserIsActive = guest?.IsActive ?? false;
                }
            }

            //Retrieve
            IEnumerable<LantavoAccountingFieldContainer> latestAccountingFields;
            latestAccountingFields = getLatest
                ? await GetAccountingFieldsAsync().ConfigureAwait(false)
                : null;

            //If empty fill
            latestAccountingFields = latestAccountingFields
                ?? new List<LantavoAccountingFieldContainer>();

            //Dispatch accounting fields
            var accountingResult = await LantavoDispatcherHelper.RunNormalPriorityAsync(
                () =>
                {
                    var result = new LantavoUserAccountingAccountingPartControllerDispatcherResult();

                    //Remove accounting fields that are not listed in the latestAccountingFields
                    foreach (var accountingFieldToBeRemoved in AccountingFields.Where(x => !latestAccountingFields.Any(y => y.TagId == x.TagId)).ToList())
                    {
                        AccountingFields.Remove(accountingFieldToBeRemoved);
                        result.AccountingFieldsUpdated = true;
                    }

                    //Add new accounting fields and merge existing ones
                    foreach (var accountingField in latestAccountingFields)
                    {
                        var existingAccountingField = AccountingFields.FirstOrDefault(x => x.TagId == accountingField.TagId);
                        if (existingAccountingField == null)
                        {
                            AccountingFields.Add(accountingField);
                            result.AccountingFieldsUpdated = true;
                        }
                        else
                        {
                            // Existing containers are merged in place, which keeps the instance
                            // references that bound views hold. Per-container events are raised
                            // after the dispatcher call returns.
                            var mergeResult = existingAccountingField.Merge(accountingField);
                            result.ContainerResults.Add(new Tuple<LantavoAccountingFieldContainer, LantavoAccountingFieldContainerMergeResult>(existingAccountingField, mergeResult));
                            result.AccountingFieldsUpdated =
                                result.AccountingFieldsUpdated
                                || mergeResult.ContainerUpdated;
                        }
                    }

                    return result;
                }).ConfigureAwait(false);

            //Trigger events as necessary
            {
                //Update container if necessary
                var accountingFieldContainerUpdated = false;
                // Container item events are raised only after all merges are done, so handlers see
                // a consistent set of fields.
                foreach (var item in accountingResult.ContainerResults)
                {
                    if (item.Item2.ItemsUpdated)
                    {
                        item.Item1.OnItemsUpdatedSuccessfully();
                        accountingFieldContainerUpdated = true;
                    }

                    if (item.Item2.ActiveItemsUpdated)
                    {
                        item.Item1.OnActiveItemsUpdatedSuccessfully();
                        accountingFieldContainerUpdated = true;
                    }
                }

                if (accountingResult.AccountingFieldsUpdated || accountingFieldContainerUpdated)
                {
                    OnAccountingFieldsUpdatedSuccessfully();
                }
            }

            // When logged off the authentication is always cleared. When logged on it is cleared
            // only if the authenticated user is no longer among the active users.
            if (!getLatest)
            {
                Authentication = null;
            }
            else
            {
                //Check current user - if present but not contained in new users, it should be deleted from authenticated user
                var authenticatedUserDeleted = Authentication?.User != null
                    && !ActiveUsers.Any(x => x.Id == Authentication.User.Id);
                if (authenticatedUserDeleted)
                {
                    Authentication = null;
                }
            }

            // Continue normal workload.
            LantavoUserAccountingSetting latestAccountingSetting = null;
            if (getLatest)
            {
                latestAccountingSetting = await CommunicationContext.Execute(
                    service => service.ServiceGetUserAccountingSettingAsync(),
                    $"service.{nameof(ILantavoService.ServiceGetUserAccountingSettingAsync)}()",
                    nameof(UpdateUsersRolesAndFeaturesViaExecutionHelperAsync)).ConfigureAwait(false);
            }

            // Each server setting is applied only when it is non-null, so a partial setting leaves
            // the other local values as they were. Setting EnforceSecuredPrint may raise
            // PropertyChanged and rebuild the allowed secure printing modes.
            if (latestAccountingSetting != null)
            {
                if (latestAccountingSetting.ClearAccountingAfterSubmitPrint != null)
                {
                    ClearAccountingAfterSubmitPrint = latestAccountingSetting.ClearAccountingAfterSubmitPrint.Value;
                }

                if (latestAccountingSetting.ClearAccountingAfterSubmitCopy != null)
                {
                    ClearAccountingAfterSubmitCopy = latestAccountingSetting.ClearAccountingAfterSubmitCopy.Value;
                }

                if (latestAccountingSetting.ClearAccountingAfterSubmitScan != null)
                {
                    ClearAccountingAfterSubmitScan = latestAccountingSetting.ClearAccountingAfterSubmitScan.Value;
                }

                if (latestAccountingSetting.EnforceSecuredPrint != null)
                {
                    EnforceSecuredPrint = latestAccountingSetting.EnforceSecuredPrint.Value;
                }

                var domainSettingsUpdated = false;
                if (latestAccountingSetting.DomainServerPollingInterval != null
                    && DomainServerPollingInterval != latestAccountingSetting.DomainServerPollingInterval)
                {
                    DomainServerPollingInterval = latestAccountingSetting.DomainServerPollingInterval.Value;
                    domainSettingsUpdated = true;
                }

                if (latestAccountingSetting.DomainServerName != null
                    && DomainServerName != latestAccountingSetting.DomainServerName)
                {
                    DomainServerName = latestAccountingSetting.DomainServerName;
                    domainSettingsUpdated = true;
                }

                if (latestAccountingSetting.DomainContainer != null
                    && DomainContainer != latestAccountingSetting.DomainContainer)
                {
                    DomainContainer = latestAccountingSetting.DomainContainer;
                    domainSettingsUpdated = true;
                }

                if (latestAccountingSetting.DomainUserName != null
                    && DomainUserName != latestAccountingSetting.DomainUserName)
                {
                    DomainUserName = latestAccountingSetting.DomainUserName;
                    domainSettingsUpdated = true;
                }

                if (latestAccountingSetting.DomainPassword != null
                    && DomainPassword != latestAccountingSetting.DomainPassword)
                {
                    DomainPassword = latestAccountingSetting.DomainPassword;
                    domainSettingsUpdated = true;
                }

                if (latestAccountingSetting.DomainSslUsage != null
                    && DomainSslUsage != latestAccountingSetting.DomainSslUsage)
                {
                    DomainSslUsage = latestAccountingSetting.DomainSslUsage.Value;
                    domainSettingsUpdated = true;
                }

                if (latestAccountingSetting.DomainAllowAuthenticateByCard != null
                    && DomainAllowAuthenticateByCard != latestAccountingSetting.DomainAllowAuthenticateByCard)
                {
                    DomainAllowAuthenticateByCard = latestAccountingSetting.DomainAllowAuthenticateByCard.Value;
                    domainSettingsUpdated = true;
                }

                // DomainSettingsUpdated is raised at most once per pass, even when several domain
                // values change.
                if (domainSettingsUpdated)
                {
                    OnDomainSettingsUpdated();
                }

                if (latestAccountingSetting.DomainGroupToRoleDictionary != null)
                {
                    // ReSharper disable once InconsistentlySynchronizedField
                    var updated = false;
                    // The dictionary is merged under its lock. The event is raised after the lock
                    // is released, so handlers that read the copying getter do not run while the
                    // lock is held.
                    lock (_domainGroupToRoleDictionaryLock)
                    {
                        updated = _domainGroupToRoleDictionary.MergeDictionaries(
                            latestAccountingSetting.DomainGroupToRoleDictionary,
                            (v1, v2) => v1 == v2);
                    }

                    if (updated)
                    {
                        OnDomainGroupToRoleDictionaryUpdated();
                    }
                }

                if (latestAccountingSetting.DomainAttributeToPropertyDictionary != null)
                {
                    // ReSharper disable once InconsistentlySynchronizedField
                    var updated = false;
                    lock (_domainAttributeToPropertyDictionaryLock)
                    {
                        updated = _domainAttributeToPropertyDictionary.MergeDictionaries(
                            latestAccountingSetting.DomainAttributeToPropertyDictionary,
                            (v1, v2) => v1 == v2);
                    }

                    if (updated)
                    {
                        OnDomainAttributeToPropertyDictionaryUpdated();
                    }
                }
            }

            //Retrieve
            IEnumerable<string> latestDomainGroups;
            latestDomainGroups = getLatest
                ? await GetDomainGroupsAsync().ConfigureAwait(false)
                : null;

            //If empty fill
            latestDomainGroups = latestDomainGroups
                ?? new List<string>();

            // This is always true after the fill above. When logged off, the local groups are
            // emptied through UpdateFromList.
            if (latestDomainGroups != null)
            {
                // ReSharper disable once InconsistentlySynchronizedField
                bool updated;
                lock (_domainGroupsLock)
                {
                    updated = _domainGroups.UpdateFromList(
                        latestDomainGroups,
                        StringComparer);
                }

                if (updated)
                {
                    OnDomainGroupsUpdated();
                }
            }

            //Write bar code file if Windows Workstation client
            if (getLatest)
            {
                // The call is not awaited. The method is synchronous despite its name.
                WriteAccountingIfRequiredAsync(latestAccountingSetting, latestAccountingFields);
            }

            // The success flag is set only after all parts are done. Until then, other workers
            // cannot trigger authentication on partly updated users.
            _updateUsersRolesAndFeaturesViaExecutionHelperAsyncSuccessful = getLatest;
            await TriggerAuthenticationIfPossibleAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Triggers the authentication asynchronous if possible.
        /// </summary>
        /// <param name="doCurrentWindowsUserOrGuestLogIn">
        /// if set to <c>true</c>
        /// also perform an automatic log in for the current Windows user or, if not possible the guest user.
        /// </param>
        /// <returns>
        /// A <see cref="Task" /> that completes once the authentication was triggered or skipped.
        /// </returns>
        private Task TriggerAuthenticationIfPossibleAsync(bool doCurrentWindowsUserOrGuestLogIn)
        {
            // Automatic log-in runs only when no one is authenticated, all three update workers
            // have finished a logged-on pass, and the key code data is valid. Each worker calls
            // this at its end, so the last of them to succeed is the one that actually starts the
            // log-in.
            if (Authentication != null
                || !_updateUsersRolesAndFeaturesViaExecutionHelperAsyncSuccessful
                || !_updateSessionSaltsViaExecutionHelperAsyncSuccessful
                || !_domainConnectionStateViaExecutionHelperAsyncSuccessful
                || !_keyCodeDataValid)
            {
                //Ignore
                return Task.CompletedTask;
            }

            return TriggerAuthenticationAsync(doCurrentWindowsUserOrGuestLogIn);
        }

        /// <summary>
        /// Writes the accounting if required.
        /// </summary>
        /// <param name="latestAccountingSetting">The latest accounting setting.</param>
        /// <param name="latestAccountingFields">The latest accounting fields.</param>
        private void WriteAccountingIfRequiredAsync(LantavoUserAccountingSetting latestAccountingSetting, IEnumerable<LantavoAccountingFieldContainer> latestAccountingFields)
        {
            if (ConnectionController.ClientType.HasFlag(LantavoClientTypes.Workstation) && !CommunicationContext.ServerType.IsOffline())
            {
                var xmlFileName = CommunicationContext.WriteXmlFile(latestAccountingSetting);
                if (!xmlFileName.HasValue)
                {
                    LantavoTracer.TraceDebug("{0}: writing XML file not possible.", nameof(LantavoUserAccountingSetting));
                }

                foreach (var tag in latestAccountingFields)
                {
                    var barcodeFileName = CommunicationContext.WriteCsvFile(
                        LantavoNewToolsPortable.InvariantFormat("{0}", tag.TagId),
                        tag.Items);
                    if (!barcodeFileName.HasValue)
                    {
                        LantavoTracer.TraceDebug("{0}: writing XML file not possible for '{1}'.", nameof(LantavoAccountingItem), tag.DisplayName);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the list of available users roles and features
        /// </summary>
        /// <returns>Returns containing the result of the method call. In case of an error, it will be nullptr.</returns>
        private Task<Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>> GetAvailableUsersRolesAndFeaturesAsync()
        {
            try
            {
                return CommunicationContext.Execute(
                    service => service.ServiceGetAllUsersRolesAndFeaturesAsync(),
                    $"service.{nameof(ILantavoService.ServiceGetAllUsersRolesAndFeaturesAsync)}()",
                    nameof(GetAvailableUsersRolesAndFeaturesAsync));
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return Task.FromResult((Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>)null);
            }
        }

        /// <summary>
        /// Gets the domain groups.
        /// </summary>
        /// <returns>Returns containing the result of the method call. In case of an error, it will be nullptr.</returns>
        private Task<IEnumerable<string>> GetDomainGroupsAsync()
        {
            try
            {
                return CommunicationContext.Execute(
                    service => service.ServiceGetDomainGroupsAsync(),
                    $"service.{nameof(ILantavoService.ServiceGetDomainGroupsAsync)}()",
                    nameof(GetDomainGroupsAsync));
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return Task.FromResult((IEnumerable<string>)null);
            }
        }

        /// <summary>
        /// Retrieves the list of available accounting fields
        /// </summary>
        /// <returns>Returns containing the result of the method call. In case of an error, it will be nullptr.</returns>
        private Task<IEnumerable<LantavoAccountingFieldContainer>> GetAccountingFieldsAsync()
        {
            try
            {
                return CommunicationContext.Execute(
                    service => service.ServiceGetAllAccountingFieldsAsync(),
                    $"service.{nameof(ILantavoService.ServiceGetAllAccountingFieldsAsync)}()",
                    nameof(GetAccountingFieldsAsync));
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return Task.FromResult((IEnumerable<LantavoAccountingFieldContainer>)null);
            }
        }

        /// <summary>
        /// Gets the session salts.
        /// </summary>
        /// <returns>Returns containing the result of the method call. In case of an error, it will be nullptr.</returns>
        private Task<IEnumerable<byte[]>> GetSessionSaltsAsync()
        {
            try
            {
                return CommunicationContext.Execute(
                    service => service.ServiceGetSessionSaltsAsync(),
                    $"service.{nameof(ILantavoService.ServiceGetSessionSaltsAsync)}()",
                    nameof(GetSessionSaltsAsync));
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return Task.FromResult((IEnumerable<byte[]>)null);
            }
        }

        /// <summary>
        /// Triggers the authentication for the current user
        /// </summary>
        /// <param name="doCurrentWindowsUserOrGuestLogIn">
        /// if set to <c>true</c>
        /// also perform an automatic log in for the current Windows user or, if not possible the guest user.
        /// </param>
        /// <returns>
        /// A task instance which is completed once the authentication was triggered for the current user
        /// </returns>
        private async Task TriggerAuthenticationAsync(bool doCurrentWindowsUserOrGuestLogIn)
        {
            //Avoid double calling
            var originalValue = Interlocked.Exchange(ref _triggerAuthenticationAsyncIsRunning, 1);
            if (originalValue == 0)
            {
                try
                {
                    //Trigger an automatic current Windows user or a guest log on first
                    if (doCurrentWindowsUserOrGuestLogIn)
                    {
                        // The Windows user is tried first, and the guest only when that fails or
                        // is not allowed. UserAuthenticationRequired is raised only when both
                        // return false.
                        if (!await DoCurrentWindowsUserLoginAsync().ConfigureAwait(false)
                            && !await DoGuestLoginAsync().ConfigureAwait(false))
                        {
                            OnUserAuthenticationRequired();
                        }
                    }
                    else
                    {
                        OnUserAuthenticationRequired();
                    }
                }
                finally
                {
                    // The flag is reset in finally so that a log-in that throws does not block
                    // every later trigger.
                    originalValue = Interlocked.Exchange(
                        ref _triggerAuthenticationAsyncIsRunning,
                        0);
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Method already running");
            }
        }

        /// <summary>
        /// Performs a the Guest log in in case <see cref="IsAutomaticGuestUsageAllowedByClient"/> is set to true.
        /// </summary>
        /// <returns>A task instance which completes with true in case of successful log in, otherwise false</returns>
        private async Task<bool> DoGuestLoginAsync()
        {
            if (IsAutomaticGuestUsageAllowedByClient)
            {
                // Use guest credentials
                var guestCredentials = new LantavoCredential
                {
                    Identifier = "Guest",
                    Password = "guest",         //will be ignored on login for the guest user
                };

                LantavoTracer.TraceInfo("Authentication: Credentials for '" + guestCredentials.Identifier + "'");
                var loginSuccessful = await AuthenticateUserAsync(guestCredentials).ConfigureAwait(false) != null;

                return loginSuccessful;
            }

            return await Task.FromResult(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Performs a the current Windows user log in in case <see cref="IsAutomaticCurrentWindowsUserUsageAllowedByClient"/> is set to true.
        /// </summary>
        /// <returns>A task instance which completes with true in case of successful log in, otherwise false</returns>
        private async Task<bool> DoCurrentWindowsUserLoginAsync()
        {
            if (IsAutomaticCurrentWindowsUserUsageAllowedByClient && _connectionController.ConnectionSetting.UseClientCredentialTypeWindows)
            {
                var principal = WindowsIdentity.GetCurrent();

                var windowsCredentials = new LantavoCredential
                                         {
                                             Identifier = principal.Name,
                                             Password = "dummy"         //will be ignored on login for
                                             //windows credentials
                                         };

                LantavoTracer.TraceInfo("Authentication: Credentials for '" + windowsCredentials.Identifier + "'");
                var loginSuccessful = await AuthenticateUserAsync(windowsCredentials).ConfigureAwait(false) != null;

                return loginSuccessful;
            }

            return await Task.FromResult(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            Authentication = null;
        }

        /// <summary>
        /// Submit a list of user items to be saved, and a list to be deleted.
        /// Ids will be updated to NEGATIVE values, if they have a negative value.
        /// </summary>
        /// <param name="itemsToBeSaved">The items to be saved.</param>
        /// <param name="itemsToBeDeleted">The items to be deleted.</param>
        /// <returns>A task instance which will complete with the result of the operation as value once completed</returns>
        public Task<IEnumerable<(int, bool)>> SaveOrDeleteUsersAsync(IEnumerable<LantavoUser> itemsToBeSaved, IEnumerable<LantavoUser> itemsToBeDeleted)
        {
            var items = new List<LantavoUser>();

            if (itemsToBeSaved != null && itemsToBeSaved.Any())
            {
                var valueItemsToBeSaved = itemsToBeSaved.Where(x => x != null).ToList();
                items.AddRange(valueItemsToBeSaved);
            }

            if (itemsToBeDeleted != null && itemsToBeDeleted.Any())
            {
                // A user listed in both lists is saved and not deleted. The check compares Ids, so
                // two distinct items with equal Ids count as one.
                var idsNotToBeDeleted = items.Select(x => x.Id).ToList();
                var valueItemsToBeDeleted = itemsToBeDeleted.Where(x => x != null && !idsNotToBeDeleted.Contains(x.Id)).ToList();
                foreach (var item in valueItemsToBeDeleted)
                {
                    // The items are changed in place. The caller's instances become marked deleted
                    // and lose their password even if the server call fails.
                    item.IsDeleted = true;
                    item.Password = null;
                }

                items.AddRange(valueItemsToBeDeleted);
            }

            Task<IEnumerable<(int ItemId, bool Proceed)>> result;
            if (items.Any())
            {
                try
                {
                    result = CommunicationContext.Execute(
                        service => service.ServiceSaveUsersAsync(items, this.Authentication?.User),
                        $"service.{nameof(ILantavoService.ServiceSaveUsersAsync)}(items, currentUser)",
                        nameof(SaveOrDeleteUsersAsync));
                }
                catch (Exception exception)
                {
                    LantavoTracer.TraceException(exception);
                    result = Task.FromResult(Enumerable.Empty<(int ItemId, bool Proceed)>());
                }
            }
            else
            {
                result = Task.FromResult(Enumerable.Empty<(int ItemId, bool Proceed)>());
            }

            return result;
        }

        /// <summary>
        /// Tries to log on the given user
        /// </summary>
        /// <param name="credentials">The credentials of the user to log on</param>
        /// <returns>A task instance which completes with a <see cref="LantavoAuthenticationContainer" /> instance containing the authentication information as result</returns>
        public async Task<LantavoAuthenticationContainer> AuthenticateUserAsync(LantavoCredential credentials)
        {
            try
            {
                if (credentials == null)
                {
                    throw new ArgumentNullException(nameof(credentials));
                }

                // The identifier is copied into IdentifierHint, and the password is encrypted in
                // place on the caller's credentials before the call.
                if (credentials.IsValid())
                {
                    //This is intended to be used when receiving the identifier is not derived from user input but from
                    //other sources, like Windows AD user name
                    credentials.IdentifierHint = credentials.Identifier;
                    credentials.SetEncryptedPassword(_masterSecretEncryptionProvider);
                    this.Authentication = await this.CommunicationContext.Execute(
                        service => service.ServiceAuthenticateUserAsync(credentials),
                        $"service.{nameof(ILantavoService.ServiceAuthenticateUserAsync)}(credentials)",
                        nameof(AuthenticateUserAsync)).ConfigureAwait(false);
                }
                else
                {
                    this.Authentication = null;
                }
            }
            catch (Exception exception)
            {
                // Any failure, including null credentials, is traced and clears Authentication, so
                // the method returns null instead of throwing.
                LantavoTracer.TraceException(exception);
                this.Authentication = null;
            }

            return this.Authentication;
        }

        /// <summary>
        /// Requests authentication. In order to complete this authentication a challenge with
        /// must be responded using <see cref="LantavoAuthenticationHandshakeContainer{T}.HandshakeToken" />.
        /// </summary>
        /// <param name="authenticationRequest">The authentication request.</param>
        /// <returns>
        /// A task instance which completes with a <see cref="LantavoAuthenticationHandshakeContainer{T}" />
        /// instance as result which contains an unencrypted handshake T or, a <see cref="LantavoAuthenticationContainer" /> instance in
        /// <see cref="LantavoAuthenticationHandshakeContainer{T}.Payload" />, in case no further authentication is necessary.
        /// </returns>
        /// <exception cref="ArgumentNullException">When <paramref name="authenticationRequest" /> is nullptr</exception>
        public async Task<LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer>> RequestUserAuthenticationAsync(
            LantavoAuthenticationHandshakeContainer<LantavoCredential> authenticationRequest)
        {
            if (authenticationRequest == null)
            {
                throw new ArgumentNullException(nameof(authenticationRequest));
            }

            LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer> result = null;
            try
            {
                result = await this.CommunicationContext.Execute(
                    service => service.ServiceRequestUserAuthenticationAsync(authenticationRequest),
                    $"service.{nameof(ILantavoService.ServiceAuthenticateUserAsync)}(authenticationRequest)",
                    nameof(RequestUserAuthenticationAsync)).ConfigureAwait(false);
                // Authentication is replaced only when the handshake is complete and returns a
                // payload. A pending challenge leaves the current authentication as it is.
                if (result?.Payload != null)
                {
                    this.Authentication = result.Payload;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                this.Authentication = null;
            }

            return result;
        }

        /// <summary>
        /// Authenticates the user.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        public async Task<bool> TryAuthenticateUserAsync(LantavoCredential credentials)
        {
            return await TryAuthenticateUser2Async(credentials).ConfigureAwait(false) != null;
        }

        /// <summary>
        /// Authenticates the user.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        public async Task<string> TryAuthenticateUser2Async(LantavoCredential credentials)
        {
            var authenticated = false;
            LantavoAuthenticationContainer authenticationInformation = null;
            if (credentials != null)
            {
                authenticationInformation = await AuthenticateUserAsync(credentials).ConfigureAwait(false);

                if (authenticationInformation?.User != null)
                {
                    authenticated = true;
                    LantavoTracer.TraceInfo("Authentication succeeded. User: " + authenticationInformation.User.DisplayName + ".");
                }
            }

            if (authenticated)
            {
                // A user without a SID still counts as authenticated, and "-1" is returned, so
                // callers can tell success by a non-null result.
                return authenticationInformation?.User?.Sid ?? "-1";
            }

            LantavoTracer.TraceInfo("Authentication failed. Credentials: " + (credentials == null ? "null" : credentials.Identifier) + ".");
            return null;
        }

        /// <summary>
        /// Disconnects the currently authenticated user.
        /// </summary>
        /// <param name="doGuestLogIn">
        /// if set to <c>true</c>, the Guest user will be logged in at the client after successful disconnect
        /// </param>
        public async Task DisconnectCurrentUserAsync(bool doGuestLogIn)
        {
            if (this.IsInitialized && this.Authentication != null)
            {
                // Disconnect is sent to the server only with a non-empty token. Otherwise the
                // authentication is kept unless a guest log-in follows.
                if (this.Authentication != null
                    && this.Authentication.AuthenticationToken != Guid.Empty)
                {
                    await this.DisconnectUserAsync(this.Authentication.AuthenticationToken).ConfigureAwait(false);
                }

                if (doGuestLogIn)
                {
                    // This calls TriggerAuthenticationAsync directly and skips the precondition
                    // checks of TriggerAuthenticationIfPossibleAsync.
                    await TriggerAuthenticationAsync(doGuestLogIn).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Disconnects the user.
        /// </summary>
        /// <param name="authenticationToken">The authentication token.</param>
        public Task<bool> DisconnectUserAsync(Guid authenticationToken)
        {
            Task<bool> result;
            try
            {
                result = CommunicationContext.Execute(
                    service => service.ServiceDisconnectUserAsync(authenticationToken),
                    $"service.{nameof(ILantavoService.ServiceDisconnectUserAsync)}(authenticationToken)",
                    nameof(DisconnectUserAsync));
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                result = Task.FromResult(false);
            }

            // The local authentication is cleared as soon as the call is issued, before the
            // server's reply and even when issuing it failed.
            Authentication = null;
            return result;
        }

        /// <summary>
        /// Submit a list of role items to be saved, and a list to be deleted.
        /// Ids will be updated to NEGATIVE values, if they have a negative value.
        /// </summary>
        /// <param name="itemsToBeSaved">The items to be saved.</param>
        /// <param name="itemsToBeDeleted">The items to be deleted.</param>
        /// <returns>A task instance which will complete with the result of the operation as value once completed</returns>
        public Task<IEnumerable<(int, bool)>> SaveOrDeleteRolesAsync(IEnumerable<LantavoRole> itemsToBeSaved, IEnumerable<LantavoRole> itemsToBeDeleted)
        {
            var items = new List<LantavoRole>();

            if (itemsToBeSaved != null && itemsToBeSaved.Any())
            {
                var valueItemsToBeSaved = itemsToBeSaved.Where(x => x != null).ToList();
                if (itemsToBeDeleted != null)
                {
                    foreach (var item in valueItemsToBeSaved)
                    {
                        // A saved role whose display name matches a role to be deleted takes over
                        // that role's Id. That Id then keeps the deleted role out of the delete
                        // list, so the role is reused instead of being deleted and created again.
                        var itemToBeDeleted = itemsToBeDeleted.FirstOrDefault(x => x.DisplayName == item.DisplayName);
                        if (itemToBeDeleted != null)
                        {
                            item.Id = itemToBeDeleted.Id;
                        }
                    }
                }

                items.AddRange(valueItemsToBeSaved);
            }

            if (itemsToBeDeleted != null && itemsToBeDeleted.Any())
            {
                var idsNotToBeDeleted = items.Select(x => x.Id).ToList();
                var valueItemsToBeDeleted = itemsToBeDeleted.Where(x => x != null && !idsNotToBeDeleted.Contains(x.Id)).ToList();
                foreach (var item in valueItemsToBeDeleted)
                {
                    item.IsDeleted = true;
                }

                items.AddRange(valueItemsToBeDeleted);
            }

            Task<IEnumerable<(int ItemId, bool Proceed)>> result;
            if (items.Any())
            {
                try
                {
                    result = CommunicationContext.Execute(
                        service => service.ServiceSaveRolesAsync(items),
                        $"service.{nameof(ILantavoService.ServiceSaveRolesAsync)}(items)",
                        nameof(SaveOrDeleteRolesAsync));
                }
                catch (Exception exception)
                {
                    LantavoTracer.TraceException(exception);
                    result = Task.FromResult(Enumerable.Empty<(int ItemId, bool Proceed)>());
                }
            }
            else
            {
                result = Task.FromResult(Enumerable.Empty<(int ItemId, bool Proceed)>());
            }

            return result;
        }

        /// <summary>
        /// Submit a list of accounting items to be saved or to be deleted.
        /// Ids will be updated to NEGATIVE values, if they have a negative value.
        /// </summary>
        /// <param name="itemsToBeSaved">The users to be saved.</param>
        /// <param name="itemsToBeDeleted">The users to be deleted.</param>
        /// <param name="tagId">The tag identifier.</param>
        /// <returns>A task instance which will complete with the result of the operation as value once completed.</returns>
        public Task<IEnumerable<(int, bool)>> SaveOrDeleteAccountingItemsAsync(IEnumerable<LantavoAccountingItem> itemsToBeSaved, IEnumerable<LantavoAccountingItem> itemsToBeDeleted, int tagId)
        {
            var items = new List<LantavoAccountingItem>();

            if (itemsToBeSaved != null && itemsToBeSaved.Any())
            {
                var valueItemsToBeSaved = itemsToBeSaved.Where(x => !ReferenceEquals(x, null)).ToList();
                items.AddRange(valueItemsToBeSaved);
            }

            if (itemsToBeDeleted != null && itemsToBeDeleted.Any())
            {
                var idsNotToBeDeleted = items.Select(x => x.Id).ToList();
                var valueItemsToBeDeleted = itemsToBeDeleted.Where(x => !ReferenceEquals(x, null) && !idsNotToBeDeleted.Contains(x.Id)).ToList();
                foreach (var item in valueItemsToBeDeleted)
                {
                    item.IsDeleted = true;
                    item.Password = null;
                }

                items.AddRange(valueItemsToBeDeleted);
            }

            Task<IEnumerable<(int ItemId, bool Proceed)>> result;
            if (items.Any())
            {
                try
                {
                    result = CommunicationContext.Execute(
                        service => service.ServiceSaveAccountingItemsAsync(items, tagId),
                        $"service.{nameof(ILantavoService.ServiceSaveAccountingItemsAsync)}(items, tagId, asynchronously)",
                        nameof(SaveOrDeleteAccountingItemsAsync));
                }
                catch (Exception exception)
                {
                    LantavoTracer.TraceException(exception);
                    result = Task.FromResult(Enumerable.Empty<(int ItemId, bool Proceed)>());
                }
            }
            else
            {
                result = Task.FromResult(Enumerable.Empty<(int ItemId, bool Proceed)>());
            }

            return result;
        }

        /// <summary>
        /// Gets the state of the domain connection.
        /// </summary>
        /// <returns>Task{LantavoConnectionState}.</returns>
        public Task<LantavoConnectionState> DomainConnectionStateAsync()
        {
            try
            {
                return CommunicationContext.Execute(
                    service => service.ServiceGetUserAccountingDomainConnectionStateAsync(),
                    $"service.{nameof(ILantavoService.ServiceGetUserAccountingDomainConnectionStateAsync)}()",
                    nameof(DomainConnectionStateAsync));
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return Task.FromResult(LantavoConnectionState.LoggedOff);
            }
        }

        /// <summary>
        /// Tries to log in accounting item using the given unencrypted item
        /// </summary>
        /// <param name="credentials">The unencrypted accounting item to login</param>
        /// <returns>A task instance which completes with a <see cref="LantavoAccountingItem" /> instance containing the logged in accounting item information as result</returns>
        public Task<LantavoAccountingItem> AuthenticateAccountingItemAsync(LantavoCredential credentials)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException(nameof(credentials));
            }

            try
            {
                credentials.SetEncryptedPassword(_masterSecretEncryptionProvider);
                return CommunicationContext.Execute(
                    service => service.ServiceAuthenticateAccountingItemAsync(credentials),
                    $"service.{nameof(ILantavoService.ServiceAuthenticateAccountingItemAsync)}(credentials)",
                    nameof(AuthenticateAccountingItemAsync));
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return Task.FromResult((LantavoAccountingItem)null);
            }
        }

        /// <summary>
        /// Installs the certificate for domain server connection
        /// </summary>
        /// <param name="path">The path.</param>
        /// <exception cref="ArgumentNullException">path</exception>
        /// <exception cref="ArgumentException">Invalid certificate file path - path</exception>
        public async Task<bool> InstallCertificateAsync(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("Invalid certificate file path", nameof(path));
            }

            using (var stream = File.OpenRead(path))
            {
                // The cast to int limits the file to int.MaxValue bytes. The loop keeps reading
                // until the buffer is full, because a single ReadAsync may return fewer bytes.
                var streamLength = (int)stream.Length;
                var rawData = new byte[streamLength];

                var readOffset = 0;
                var readCount = streamLength;

                while (readOffset < streamLength)
                {
                    var numBytesWritten = await stream.ReadAsync(rawData, readOffset, readCount).ConfigureAwait(false);

                    readCount -= numBytesWritten;
                    readOffset += numBytesWritten;
                }

                return await InstallCertificateAsync(rawData).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Installs the certificate for domain server connection
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        /// <exception cref="ArgumentNullException">rawData</exception>
        public Task<bool> InstallCertificateAsync(byte[] rawData)
        {
            if (rawData == null)
            {
                throw new ArgumentNullException(nameof(rawData));
            }

            Task<bool> result;
            try
            {
                result = CommunicationContext.Execute(
                    service => service.ServiceInstallUserAccountingDomainConnectionCertificateAsync(rawData),
                    $"service.{nameof(ILantavoService.ServiceInstallUserAccountingDomainConnectionCertificateAsync)}(rawData)",
                    nameof(InstallCertificateAsync));
            }
            catch (Exception exception)
            {
                result = Task.FromResult(false);
                LantavoTracer.TraceException(exception);
            }

            return result;
        }

        /// <summary>
        /// Validates the given domain settings
        /// </summary>
        /// <param name="domainSetting">The domain setting to be validated.</param>
        /// <returns>Yields a boolean that indicates whether the given domain setting is valid or not.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="domainSetting"/> is nullptr.</exception>
        public Task<bool> CheckDomainConnectionAsync(LantavoDomainSetting domainSetting)
        {
            if (domainSetting == null)
            {
                throw new ArgumentNullException(nameof(domainSetting));
            }

            Task<bool> result;
            try
            {
                domainSetting.EncryptPassword(_masterSecretEncryptionProvider);
                result = CommunicationContext.Execute(
                    service => service.ServiceCheckUserAccountingDomainConnectionAsync(domainSetting),
                    $"service.{nameof(ILantavoService.ServiceCheckUserAccountingDomainConnectionAsync)}(domainSetting)",
                    nameof(CheckDomainConnectionAsync));
            }
            catch (Exception exception)
            {
                result = Task.FromResult(false);
                LantavoTracer.TraceException(exception);
            }

            return result;
        }

        /// <summary>
        /// Updates the setting at the server.
        /// </summary>
        /// <param name="setting">The setting to use for the update.</param>
        /// <returns>
        /// A task instance which completes with true in case of successful update, otherwise false
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="setting"/> is nullptr.</exception>
        public Task<bool> UpdateSettingAsync(LantavoUserAccountingSetting setting)
        {
            if (setting == null)
            {
                throw new ArgumentNullException(nameof(setting));
            }

            Task<bool> result;
            try
            {
                setting.SetEncryptedPassword(_masterSecretEncryptionProvider);
                result = CommunicationContext.Execute(
                    service => service.ServiceUpdateAccountingSettingAsync(setting),
                    $"service.{nameof(ILantavoService.ServiceUpdateAccountingSettingAsync)}(setting)",
                    nameof(UpdateSettingAsync));
            }
            catch (Exception exception)
            {
                result = Task.FromResult(false);
                LantavoTracer.TraceException(exception);
            }

            return result;
        }

        /// <summary>
        /// Gets information about available <see cref="LantavoAccountingTierInfo"/> entries.
        /// </summary>
        /// <param name="month">The month to retrieve. If null use the current month.</param>
        /// <returns>Returns containing the result of the method call. In case of an error, it will be nullptr.</returns>
        public IEnumerable<LantavoAccountingTierInfo> GetAccountingTiers(DateTime? month)
        {
            try
            {
                return CommunicationContext.Execute(
                    service => service.ServiceGetAccountingTierInfos(month),
                    $"service.{nameof(ILantavoService.ServiceGetAccountingTierInfos)}(month)",
                    nameof(GetAccountingTiers));
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return null;
            }
        }

        /// <summary>
        /// Gets available accounting tier entries from server.
        /// </summary>
        /// <param name="getDefaultEntries">Get the default entries.</param>
        /// <returns>Returns containing the result of the method call. In case of an error, it will be nullptr.</returns>
        public IEnumerable<LantavoAccountingTierEntry> GetAccountingTierEntries(bool getDefaultEntries)
        {
            try
            {
                return CommunicationContext.Execute(
                    service => service.ServiceGetAccountingTierEntries(getDefaultEntries),
                    $"service.{nameof(ILantavoService.ServiceGetAccountingTierEntries)}(getDefaultEntries)",
                    nameof(GetAccountingTierEntries));
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return null;
            }
        }

        /// <summary>
        /// Returns which months have accounting tier data.
        /// </summary>
        /// <returns>Returns containing the result of the method call. In case of an error, it will be nullptr.</returns>
        public IEnumerable<DateTime> GetAccountingTierMonthsWithData()
        {
            try
            {
                return CommunicationContext.Execute(
                    service => service.ServiceGetAccountingTierMonthsWithData(),
                    $"service.{nameof(ILantavoService.ServiceGetAccountingTierMonthsWithData)}()",
                    nameof(GetAccountingTierMonthsWithData));
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return null;
            }
        }

        /// <summary>
        /// Applies accounting tier changes.
        /// </summary>
        /// <param name="tierChanges">The accounting tier changes to apply.</param>
        /// <returns>Returns a bool that indicates success or failure of the operation.</returns>
        public bool ApplyAccountingTierChanges(LantavoAccountingTiersChanges tierChanges)
        {
            try
            {
                return CommunicationContext.Execute(
                    service => service.ServiceApplyAccountingTierChanges(tierChanges),
                    $"service.{nameof(ILantavoService.ServiceApplyAccountingTierChanges)}(tierChanges)",
                    nameof(ApplyAccountingTierChanges));
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return false;
            }
        }

        /// <summary>
        /// Gets a bool that indicates whether the EULA for accounting tier has been approved.
        /// </summary>
        /// <returns>Returns a bool that indicates whether the EULA for accounting tier has been approved.</returns>
        public bool IsAccountingTierEulaApproved()
        {
            try
            {
                return CommunicationContext.Execute(
                    service => service.ServiceIsAccountingTierEulaApproved(),
                    $"service.{nameof(ILantavoService.ServiceIsAccountingTierEulaApproved)}()",
                    nameof(IsAccountingTierEulaApproved));
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return false;
            }
        }

        /// <summary>
        /// Approves the accounting tier EULA.
        /// </summary>
        /// <returns>Returns a bool that indicates whether the EULA for accounting tier has been approved.</returns>
        public bool ApproveAccountingTierEula()
        {
            try
            {
                return CommunicationContext.Execute(
                    service => service.ServiceApproveAccountingTierEula(),
                    $"service.{nameof(ILantavoService.ServiceApproveAccountingTierEula)}()",
                    nameof(ApproveAccountingTierEula));
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return false;
            }
        }

        /// <summary>
        /// Validates the passed <paramref name="value"/> of a <see cref="LantavoAccountingFieldContainer"/>.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <param name="tagId">The tag id to identify the accounting field.</param>
        /// <returns>Returns whether the <paramref name="value"/> is valid for the given acocunting field identified by its tag id.</returns>
        public bool AccountingValueValid(string value, int tagId)
        {
            var container = AccountingFields.FirstOrDefault(x => x.TagId == tagId);
            if (container == null)
            {
                // Unknown Accounting field.
                return false;
            }

            // Evaluate, depending on restriction.
            switch (container.Restriction)
            {
                // Free accepts any value, including null. Required rejects null, empty and
                // whitespace-only values.
                case LantavoAccountingFieldRestriction.Free:
                    {
                        return true;
                    }

                case LantavoAccountingFieldRestriction.Required:
                    {
                        return !string.IsNullOrWhiteSpace(value);
                    }

                // List fields accept only an exact, case-sensitive display name match, but any
                // value is accepted when the list is empty.
                case LantavoAccountingFieldRestriction.List:
                case LantavoAccountingFieldRestriction.ListFilter:
                    {
                        // When the related list has no entries, then there is no restriction.
                        return
                            !container.Items.Any()
                            || container.Items.FirstOrDefault(x => x.DisplayName == value) != null;
                    }

                default:
                    {
                        LantavoTracer.TraceError("Invalid accounting field restriction {0}", container.Restriction);
                        return false;
                    }
            }
        }

        /// <summary>
        /// Gets a list of session salts.
        /// </summary>
        public IEnumerable<byte[]> SessionSalts
        {
            get
            {
                lock (SessionSaltLock)
                {
                    // The lock guards only the field read. The list itself is returned without a
                    // copy.
                    return _sessionSalts;
                }
            }
        }

        /// <summary>
        /// Occurs when <see cref="SessionSalts"/> has been changed.
        /// </summary>
        public event EventHandler<EventArgs> SessionSaltChanged;

        /// <summary>
        /// Called when <see cref="SessionSalts"/> has been changed.
        /// </summary>
        private void OnSessionSaltChanged()
        {
            LantavoNewToolsPortable.Raise(SessionSaltChanged, this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when no session salt is required anymore
        /// </summary>
        public void FinalSalt()
        {
        }

        /// <summary>
        /// Validates whether session salt is defined.
        /// </summary>
        /// <param name="sessionSalt">
        /// The session salt to validate. Pass <c>nullptr</c> in case
        /// there is no session salt.
        /// </param>
        /// <returns>Returns <c>true</c> in case the salt is found, otherwise <c>false</c>.</returns>
        public bool IsSessionSaltValid(byte[] sessionSalt)
        {
            bool result;
            lock (SessionSaltLock)
            {
                // A null salt or an unset list gives false. Salts are compared by content, not by
                // reference.
                result = SessionSalts != null
                    && sessionSalt != null
                    && SessionSalts.FirstOrDefault(x => x.SequenceEqual(sessionSalt)) != null;
            }

            return result;
        }

        /// <summary>
        /// Gets the <see cref="LantavoUser"/> instance matching the SID <paramref name="userSid"/>.
        /// </summary>
        /// <param name="userSid">The SID to match.</param>
        /// <returns>Returns the <see cref="LantavoUser"/> instance matching the SID <paramref name="userSid"/>, otherwise null.</returns>
        public LantavoUser GetUserBySid(string userSid)
        {
            // The lookup searches only visible users, so deleted users are never found by SID.
            return VisibleUsers.FirstOrDefault(x => x.Sid == userSid);
        }

        /// <summary>
        /// Gets the <see cref="LantavoUser"/> instance matching the display name <paramref name="userName"/>.
        /// </summary>
        /// <param name="userName">The name to match.</param>
        /// <returns>Returns the <see cref="LantavoUser"/> instance matching the SID <paramref name="userName"/>, otherwise null.</returns>
        public LantavoUser GetUserByName(string userName)
        {
            return VisibleUsers.FirstOrDefault(x => x.DisplayName == userName);
        }

        /// <summary>
        /// Returns available accounting tags.
        /// </summary>
        public IEnumerable<LantavoAccountingTag> Tags
        {
            // A new tag object is made for each field on every enumeration.
            get { return AccountingFields.Select(x => new LantavoAccountingTag { Id = x.TagId, DisplayName = x.DisplayName }); }
        }

        /// <summary>
        /// Gets the <see cref="LantavoRole"/> instance identified by its ID <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The ID to identify the role.</param>
        /// <returns>Returns the <see cref="LantavoRole"/> instance identified by its ID <paramref name="id"/>, otherwise null.</returns>
        public LantavoRole GetRoleById(int id)
        {
            // Only active roles are searched, so an inactive or deleted role gives null.
            return ActiveRoles.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Returns the actual salt to be used.
        /// </summary>
        /// <returns>Returns the actual salt to be used.</returns>
        public byte[] GetActualSalt()
        {
            lock (SessionSaltLock)
            {
                // The first salt is the current one. A clone is returned so callers cannot change
                // the stored bytes. The result is null when there are no salts.
                return _sessionSalts?.FirstOrDefault()?.Clone() as byte[];
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// The disposed value.
        /// </summary>
#pragma warning disable SA1401 // Fields must be private
        private bool _disposed;
#pragma warning restore SA1401

        /// <summary>
        /// Performs the dispose.
        /// </summary>
        /// <param name="disposing">The disposing.</param>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    PropertyChanged -= This_PropertyChanged;
                    if (_connectionController != null)
                    {
                        _connectionController.LogOffSuccessful -= ConnectionController_LogOffSuccessful;
                    }

                    if (_settingController != null)
                    {
                        _settingController.PropertyChanged -= SettingController_PropertyChanged;
                    }
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Releases all resource used by the <see cref="LantavoUserAccountingController"/> object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// This comparer uses the identity transform, so domain group names are compared exactly as
        /// given.
        /// </summary>
        public static readonly IEqualityComparer<string> StringComparer
            = new LantavoTransformationComparer
                <string, string>(item => item);

        #region Nested types

        /// <summary>
        /// For use only by <see cref="UpdateUsersRolesAndFeaturesViaExecutionHelperAsync"/>.
        /// </summary>
        private sealed class LantavoUserAccountingAccountingPartControllerDispatcherResult
        {
            public bool AccountingFieldsUpdated
            {
                get;
                set;
            }

            public List<Tuple<LantavoAccountingFieldContainer, LantavoAccountingFieldContainerMergeResult>> ContainerResults { get; } =
                new List<Tuple<LantavoAccountingFieldContainer, LantavoAccountingFieldContainerMergeResult>>();
        }

        /// <summary>
        /// For use only by <see cref="UpdateUsersRolesAndFeaturesViaExecutionHelperAsync"/>.
        /// </summary>
        private sealed class LantavoUserAccountingUserPartControllerDispatcherHelperResult
        {
            public bool AvailableFeaturesUpdated
            {
                get;
                set;
            }

            public bool AvailableRolesUpdated
            {
                get;
                set;
            }

            public bool AllUsersUpdated
            {
                get;
                set;
            }

            public bool VisibleUsersUpdated
            {
                get;
                set;
            }

            public bool ActiveUsersUpdated
            {
                get;
                set;
            }
        }
        #endregion
    }
}
