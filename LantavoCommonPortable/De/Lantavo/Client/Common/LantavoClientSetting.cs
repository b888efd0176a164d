namespace De.Lantavo.Client.Common {
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.Serialization;

    using De.Lantavo.Common;
    using De.Lantavo.Common.Localization;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;

    #endregion

    /// <summary>
    /// This abstract base class of ScanPrint client applications provides properties and methods
    /// managing the settings of a ScanPrint client application.
    /// </summary>
    [DataContract]
    public abstract class LantavoClientSetting : ILantavoClientSetting, INotifyPropertyChanged {
        #region Constants
        /// <summary>Property name text for <see cref="ClientId"/> '<c>ClientId</c>'.</summary>
        public const string ClientIdPropertyName = "ClientId";

        /// <summary>Property name text for <see cref="ClientType"/> '<c>ClientType</c>'.</summary>
        public const string ClientTypePropertyName = "ClientType";

        /// <summary>Property name text for <see cref="ConnectionSettings"/> '<c>ConnectionSettings</c>'.</summary>
        public const string ConnectionSettingsPropertyName = "ConnectionSettings";

        /// <summary>Property name text for <see cref="ActiveConnectionSetting"/> '<c>ActiveConnectionSetting</c>'.</summary>
        public const string ActiveConnectionSettingPropertyName = "ActiveConnectionSetting";

        /// <summary>Property name text for <see cref="WorkingScanOnly"/> '<c>WorkingScanOnly</c>'.</summary>
        public const string WorkingScanOnlyPropertyName = "WorkingScanOnly";

        /// <summary>Display name of the scan-only connection setting.</summary>
        private const string ScanOnlyDisplayName = "<Standalone: scan-only>";
        #endregion

        #region Serialized fields
        /// <summary>Contains the name of the <see cref="ILantavoClientConnectionSettingReadOnly"/> as serialized in the settings XML file.</summary>
        /// <remarks>
        /// The intention of this helper object is preserving the name of a custom connection setting
        /// when that is not present in the setting XML file.
        /// This is useful for resource scripts, as the <see cref="ConnectionSettings"/> used in a 
        /// script (but not being the <see cref="ActiveConnectionSetting"/> may or may not be present
        /// at execution time, and that doesn't influence a script because a script should only work
        /// with the <see cref="ActiveConnectionSetting"/>.
        /// So with this field as helper, a save operation followed by a load operation keeps the
        /// name of the custom <see cref="ActiveConnectionSetting"/> - and with this name a call of
        /// <see cref="SetActiveConnectionSetting"/> succeeds at a later time.
        /// </remarks>
        [DataMember(Name = "ActiveConnectionSettingDisplayName")]
        private string _activeConnectionSettingDisplayName;

        /// <summary>Indicates whether the server host setting should always be overridden when empty.</summary>
        private bool _overrideServerHost;

        /// <summary>The <see cref="ILantavoClientConnectionSettingReadOnly"/> pointing to the local host.</summary>
        private ILantavoClientConnectionSettingReadOnly _localClientConnectionSetting;
        #endregion

        #region Private fields
        /// <summary>
        /// Indicates whether the static properties <see cref="SettingFilePath"/>, <see cref="DataDirectoryPath"/>,
        /// <see cref="TempDirectoryPath"/> and <see cref="SettingLoadFile"/> are already initialized.
        /// </summary>
        static private bool _staticPropertiesInitialized;

        /// <summary>
        /// Backs the <see cref="ClientId"/> property.
        /// </summary>
        private Guid _clientId;

        /// <summary>
        /// Backs the <see cref="ClientType"/> property.
        /// </summary>
        private LantavoClientTypes _clientType;

        /// <summary>
        /// Backs the <see cref="ConnectionSettings"/> property.
        /// </summary>
        private ReadOnlyObservableCollection<ILantavoClientConnectionSettingReadOnly> _connectionSettings;

        /// <summary>
        /// Backs the <see cref="ActiveConnectionSetting"/> property.
        /// </summary>
        private ILantavoClientConnectionSettingReadOnly _activeConnectionSetting;
        #endregion

        #region Public abstract methods
        /// <summary>When implemented by a derived class, returns the <see cref="LantavoClientSettingStaticData"/> defined by the application.</summary>
        /// <returns>The <see cref="LantavoClientSettingStaticData"/>.</returns>
        public abstract LantavoClientSettingStaticData GetExternalInitializationData();
        #endregion

        #region Protected properties
        /// <summary>
        /// Gets the version of the program. Returned version is
        /// one of the assembly of the class of this instance.
        /// </summary>
        protected string ProgramVersion { get; private set; }

        /// <summary>
        /// Gets the modifiable observable collection backing the <see cref="ConnectionSettings"/> property.
        /// The changes are available inside the derived class through the read-only observable collection.
        /// </summary>
        [DataMember]
        protected ObservableCollection<ILantavoClientConnectionSettingReadOnly> ClientConnectionSettings { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="ActiveConnectionSetting"/> can be set to null explicitly.
        /// </summary>
        public bool ActiveConnectionSettingNullAllowed { get; private set; }

        /// <summary>
        /// Gets the server host. When this value is null, the host is determined automatically.
        /// </summary>
        protected string DeploymentHost { get; set; }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the identifier of the client.
        /// </summary>
        [DataMember]
        public Guid ClientId {
            get => _clientId;
            set {
                if (_clientId != value) {
                    _clientId = value;
                    OnPropertyChanged(ClientIdPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="LantavoClientTypes"/> defining the kind of this instance.
        /// </summary>
        [DataMember]
        public LantavoClientTypes ClientType {
            get => _clientType;
            set {
                if (_clientType != value) {
                    _clientType = value;
                    OnPropertyChanged(ClientTypePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the collection of <see cref="ILantavoClientConnectionSettingReadOnly"/>s accessible
        /// by this instance.
        /// </summary>
        public ReadOnlyObservableCollection<ILantavoClientConnectionSettingReadOnly> ConnectionSettings {
            get => _connectionSettings;
            private set {
                if (_connectionSettings != value) {
                    _connectionSettings = value;
                    OnPropertyChanged(ConnectionSettingsPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="ILantavoClientConnectionSettingReadOnly"/> currently used by this instance.
        /// </summary>
        public ILantavoClientConnectionSettingReadOnly ActiveConnectionSetting {
            get => _activeConnectionSetting;
            private set {
                if (_activeConnectionSetting != value) {
                    // before value set
                    var workingScanOnlyChanged = WorkingScanOnly;

                    // WorkingScanOnly is computed from _activeConnectionSetting, so its old value
                    // must be read before this assignment; reading it afterwards could never
                    // detect a change.
                    _activeConnectionSetting = value;
                    // save display name for later serialization
                    _activeConnectionSettingDisplayName = _activeConnectionSetting?.DisplayName;

                    // after value set
                    workingScanOnlyChanged = workingScanOnlyChanged != WorkingScanOnly;

                    // ActiveConnectionSettingChanged (with a new logon required),
                    // ClientSettingChanged and PropertyChanged are raised before the
                    // WorkingScanOnly notification, so a scan-only switch produces two
                    // ClientSettingChanged events.
                    OnPropertyChanged(ActiveConnectionSettingPropertyName);
                    if (workingScanOnlyChanged) {
                        OnPropertyChanged(WorkingScanOnlyPropertyName);
                    }
                }
            }
        }

        /// <summary>
        /// Indicates whether the local scan only setting is currently active.
        /// </summary>
        [IgnoreDataMember]  // not persistable
        public bool WorkingScanOnly => _activeConnectionSetting?.DisplayName == ScanOnlyDisplayName;

        /// <summary>
        /// Gets the full path of the directory to store the setting files and the log file.
        /// </summary>
        static public string DataDirectoryPath { get; private set; }

        /// <summary>
        /// Gets the full path of the directory to store files to be transmitted to the
        /// server and files received from the server.
        /// </summary>
        static public string TempDirectoryPath { get; private set; }

        /// <summary>
        /// Gets the full path to the setting file or null when no setting load/save is
        /// configured or when the setting file path is invalid.
        /// </summary>
        /// <remarks>
        /// This path is based on the value of '<see cref="SettingLoadFile"/>' = '<c>LoadSetting</c>'
        /// and the value of '<c>SettingFileName</c>'.
        /// </remarks>
        static public string SettingFilePath { get; private set; }

        /// <summary>
        /// Indicates whether or whether not a setting load is configured.
        /// </summary>
        /// <remarks>
        /// This value corresponds to value of '<c>LoadSetting</c>'.
        /// </remarks>
        static public bool SettingLoadFile { get; private set; }
        #endregion

        #region Construction and destruction
        /// <summary>
        /// Initializes a new instance of this class. Initializes the instance.
        /// Initializes <see cref="ConnectionSettings"/> to an empty collection and sets the
        /// <see cref="ActiveConnectionSetting"/> to null.
        /// </summary>
        /// <remarks>
        /// Program version is taken from the assembly of the class of this instance.
        /// Derived classes set <see cref="ConnectionSettings"/> and <see cref="ActiveConnectionSetting"/>
        /// on a later time.
        /// </remarks>
        protected LantavoClientSetting() {
            _clientId = Guid.Empty;
            _clientType = default(LantavoClientTypes);
            ClientConnectionSettings = new ObservableCollection<ILantavoClientConnectionSettingReadOnly>();
            // The read-only collection wraps the same instance, so additions to
            // ClientConnectionSettings show up in ConnectionSettings without a new wrapper.
            _connectionSettings = new ReadOnlyObservableCollection<ILantavoClientConnectionSettingReadOnly>(ClientConnectionSettings);
            _activeConnectionSetting = null;
            // GetType() is the derived type, so the version is that of the application's assembly,
            // not the one of this base class.
            ProgramVersion = GetType().Assembly.GetName().Version.ToString();
        }
        #endregion

        #region Events
        /// <summary>
        /// Is raised when a property of this instance has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Is raised when a property of <see cref="LantavoClientSetting"/> has been changed <em>or</em> when one of the
        /// <see cref="ILantavoClientConnectionSettingReadOnly"/>s of the <see cref="ConnectionSettings"/> has been changed.
        /// </summary>
        /// <remarks>
        /// An event of this type is raised by the method <see cref="OnClientSettingChanged"/>.
        /// </remarks>
        public event EventHandler<EventArgs> ClientSettingChanged;

        /// <summary>
        /// Is raised when the property <see cref="ActiveConnectionSetting"/> has been changed.
        /// </summary>
        /// <remarks>
        /// An event of this type is raised by <see cref="ActiveConnectionSetting"/>, but it is also
        /// raised by other methods of this class, when the active connection setting itself has been changed.
        /// </remarks>
        public event EventHandler<ActiveConnectionSettingChangedEventArgs> ActiveConnectionSettingChanged;
        #endregion

        #region Protected methods
        /// <summary>PropertyChanged support method.</summary>
        /// <param name="propertyName">The <see cref="INotifyPropertyChanged.PropertyChanged"/>.PropertyName.</param>
        protected void OnPropertyChanged(string propertyName) {
            // Every change of the active setting through the property setter asks handlers for a
            // new logon; methods that only rename or edit the active setting raise
            // ActiveConnectionSettingChanged themselves with their own logon flag.
            if (propertyName == ActiveConnectionSettingPropertyName) {
                OnActiveConnectionSettingChanged(ActiveConnectionSetting, true);
            }
            // A property named "CopyCounter" only raises PropertyChanged, never
            // ClientSettingChanged; every other name raises ClientSettingChanged before
            // PropertyChanged.
            if (propertyName != "CopyCounter") {
                OnClientSettingChanged();
            }

            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the event <see cref="ClientSettingChanged"/>, as a change happened that needs
        /// some reaction.
        /// </summary>
        protected void OnClientSettingChanged() {
            LantavoNewToolsPortable.Raise(ClientSettingChanged, this, EventArgs.Empty);
        }

        /// <summary>Support method raising the <see cref="ActiveConnectionSettingChanged"/> event.</summary>
        /// <param name="activeConnectionSetting">Defines the new active connection setting.</param>
        /// <param name="newLogOnRequired">Indicates whether a new logon is required by event handler.</param>
        protected void OnActiveConnectionSettingChanged(ILantavoClientConnectionSettingReadOnly activeConnectionSetting, bool newLogOnRequired) {
            LantavoNewToolsPortable.Raise(ActiveConnectionSettingChanged, this, new ActiveConnectionSettingChangedEventArgs(activeConnectionSetting, newLogOnRequired));
        }
        #endregion

        #region ILantavoClientSetting Members
        public bool ContainsConnectionSetting(string settingDisplayName) {
            var result = DoContainsConnectionSetting(settingDisplayName);
            return result;
        }

        public ILantavoClientConnectionSettingReadOnly GetConnectionSetting(string settingDisplayName) {
            var result = DoGetConnectionSetting(settingDisplayName);
            return result;
        }

        public bool RenameConnectionSetting(string settingDisplayName, string newDisplayName) {
            // check exception case
            var newDisplayNameChanged = newDisplayName != settingDisplayName;
            // Validation runs before the lookup, so a blank new name throws ArgumentException and
            // a different name already in use throws InvalidOperationException even when no
            // setting named settingDisplayName exists.
            DoEnsureValidConnectionSettingDisplayName(newDisplayName, newDisplayNameChanged);

            // search, rename and raise
            var requested = DoGetConnectionSetting(settingDisplayName);
            // Renaming the active setting notifies handlers without asking for a new logon; the
            // return value is true whenever the setting exists, even if the name was unchanged.
            if (requested != null && (requested.DisplayName != newDisplayName)) {
                requested.DisplayName = newDisplayName;
                if (ActiveConnectionSetting == requested) {
                    _activeConnectionSettingDisplayName = ActiveConnectionSetting.DisplayName;
                    OnActiveConnectionSettingChanged(ActiveConnectionSetting, newLogOnRequired: false);
                }
                OnClientSettingChanged();
            }

            return requested != null;
        }

        public bool UpdateConnectionSetting(ILantavoClientConnectionSettingReadOnly newValues) {
            // The display name of newValues is also the lookup key, so an existing setting with
            // that name is updated in place instead of being duplicated.
            var result = UpdateConnectionSetting(newValues.DisplayName, newValues);
            return result;
        }

        public bool UpdateConnectionSetting(string settingDisplayName, ILantavoClientConnectionSettingReadOnly newValues) {
            if (newValues == null) {
                throw new ArgumentNullException("newValues");
            }

            // check exception case
            var newDisplayNameChanged = newValues.DisplayName != settingDisplayName;
            DoEnsureValidConnectionSettingDisplayName(newValues.DisplayName, newDisplayNameChanged);

            // search, update and raise
            var requested = DoGetConnectionSetting(settingDisplayName);
            var requestedExists = requested != null;
            // When the values already match, no event is raised and nothing is added.
            if (!LantavoClientConnectionSetting.ValueEquals(requested, newValues)) {
                // A missing setting is created under settingDisplayName and appended, then filled;
                // the return value reports whether it existed before, so false means it was added.
                if (requested == null) {
                    requested = new LantavoClientConnectionSetting() {
                        DisplayName = settingDisplayName
                    };
                    ClientConnectionSettings.Add(requested);
                }

                // update values
                var activeConnectionSettingPropertiesChanged =
                    requested.UseSecuredConnection != newValues.UseSecuredConnection ||
                    requested.UseClientCredentialTypeWindows != newValues.UseClientCredentialTypeWindows ||
                     requested.ServerHost != newValues.ServerHost ||
                    requested.ServerPort != newValues.ServerPort ||
                    requested.ClientConnectionType != newValues.ClientConnectionType;
                // Only security, credential type, host, port and connection type count as
                // logon-relevant; other changes such as display name, offline state or
                // transmission mode notify with newLogOnRequired false.
                requested.UpdateFrom(newValues);

                // raise events
                if (ActiveConnectionSetting == requested) {
                    // UpdateFrom may have changed the display name, so the name saved for
                    // serialization is refreshed to keep a later load able to reactivate this
                    // setting.
                    _activeConnectionSettingDisplayName = ActiveConnectionSetting.DisplayName;
                    OnActiveConnectionSettingChanged(ActiveConnectionSetting, activeConnectionSettingPropertiesChanged);
                }
                OnClientSettingChanged();
            }

            return requestedExists;
        }

        public bool RemoveConnectionSetting(string settingDisplayName) {
            var requested = DoGetConnectionSetting(settingDisplayName);
            var result = DoRemoveConnectionSetting(requested);
            return result;
        }

        /// <summary>
        /// Sets the <see cref="ActiveConnectionSetting"/> to the client connection
        /// setting with <see cref="ILantavoClientConnectionSettingReadOnly.DisplayName"/> '<paramref name="settingDisplayName"/>'.
        /// </summary>
        /// <remarks>
        /// <para>
        /// When the <see cref="ActiveConnectionSetting"/> changes,
        /// the event <see cref="ActiveConnectionSettingChanged"/> is raised,
        /// then the event <see cref="ClientSettingChanged"/> is raised.
        /// Here all the event listeners are informed about the current ClientConnectionSetting
        /// <see cref="ActiveConnectionSetting"/> used by this <see cref="ILantavoClientSetting"/> instance.
        /// Additionally the event <see cref="ActiveConnectionSettingChanged"/> informs all
        /// connected event handlers about the fact that the new ClientConnectionSettings
        /// requires a (new) LogOn.
        /// </para>
        /// <para>
        /// When the requested display name isn't contained within the collection <see cref="ConnectionSettings"/>,
        /// the <see cref="ActiveConnectionSetting"/> is set to '<c>null</c>'.
        /// </para>
        /// </remarks>
        /// <param name="settingDisplayName">
        /// Is either '<c>null</c>' or the <see cref="ILantavoClientConnectionSettingReadOnly.DisplayName"/>
        /// of a <see cref="ILantavoClientConnectionSettingReadOnly"/> contained in the collection
        /// <see cref="ConnectionSettings"/>.
        /// </param>
        public void SetActiveConnectionSetting(string settingDisplayName) {
            // An unknown or null name yields null and thus clears the active setting, regardless
            // of ActiveConnectionSettingNullAllowed; the setter raises events only when the
            // reference actually changes.
            var requested = DoGetConnectionSetting(settingDisplayName);
            ActiveConnectionSetting = requested;
        }

        public LantavoClientConnectionSetting CreateNewConnectionSetting(string displayNamePrefix) {
            // The counter is decremented before use, so the suffix carries a minus sign: prefix
            // "Custom" gives "Custom-1", and "Custom-2" if "Custom-1" exists. The new setting
            // copies the local template and is not added to the collection.
            var actualPrefix = displayNamePrefix ?? LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForEnum(LantavoTagType.Custom, LantavoLocalizationPurpose.Name, LantavoLocalizationContext.General);
            int index = 0;
            string name;
            do {
                name = actualPrefix + (--index).ToString();
            }
            while (DoContainsConnectionSetting(name));
            var result = new LantavoClientConnectionSetting(_localClientConnectionSetting) {
                DisplayName = name
            };
            return result;
        }

        public bool SetConnectionSettingWorkingOffline(string settingDisplayName, bool workingOffline) {
            var requested = DoGetConnectionSetting(settingDisplayName);
            if (requested != null && (requested.WorkingOffline != workingOffline)) {
                requested.WorkingOffline = workingOffline;
                if (ActiveConnectionSetting == requested) {
                    OnActiveConnectionSettingChanged(ActiveConnectionSetting, newLogOnRequired: true);
                }
                OnClientSettingChanged();
            }
            return requested != null;
        }

        public void SetWorkingScanOnly(bool workingScanOnly) {
            // true maps to prepareActive true (create if needed and activate); false maps to null,
            // which removes the scan-only setting.
            var settingName = ScanOnlyDisplayName;
            bool? makeActive = workingScanOnly ? true : default(bool?);
            PrepareLocalOfflineConnection(settingName, makeActive);
        }

        public void EnableWorkingScanOnly(bool enableScanOnly) {
            // true maps to prepareActive false (create if needed, keep inactive); false maps to
            // null, which removes the scan-only setting.
            var settingName = ScanOnlyDisplayName;
            bool? makeActive = enableScanOnly ? false : default(bool?);
            PrepareLocalOfflineConnection(settingName, makeActive);
        }

        public ILantavoClientConnectionSettingReadOnly PrepareLocalOfflineConnection(string settingDisplayName, bool? prepareActive) {
            // prepareActive null removes the setting, false only ensures it exists and works
            // offline, true additionally makes it active. Returns the setting, or null once it has
            // been removed.
            var requested = DoGetConnectionSetting(settingDisplayName);
            if (prepareActive != null) {
                if (requested != null) {
                    // An existing setting is switched to offline directly, so no change event is
                    // raised for this step.
                    requested.WorkingOffline = true;
                }
                else {
                    // The lookup already found no match, so only the blank-name check applies
                    // here; a blank name throws ArgumentException.
                    DoEnsureValidConnectionSettingDisplayName(settingDisplayName, checkExistence: false);
                    requested = new LantavoClientConnectionSetting(_localClientConnectionSetting) {
                        DisplayName = settingDisplayName,
                        ClientConnectionType = LantavoClientConnectionType.StandaloneSim,
                        WorkingOffline = true
                    };
                    ClientConnectionSettings.Add(requested);
                    OnClientSettingChanged();
                }
                if (prepareActive.Value) {
                    ActiveConnectionSetting = requested;
                }
            }
            else {
                if (requested != null) {
                    if (DoRemoveConnectionSetting(requested)) {
                        // When removal fails, the still existing setting is returned so the caller
                        // can tell the two outcomes apart.
                        requested = null;
                    }
                    else {
                        LantavoTracer.TraceError("Local client connection setting couldn't be removed: {0}.", requested);
                    }
                }
            }

            return requested;
        }
        #endregion

        #region Overridable and internal "Do..." methods
        /// <summary>
        /// When implemented by a derived class this method executes the pendent actions after
        /// the setting has been loaded from file.
        /// </summary>
        /// <param name="reader"></param>
        protected virtual void UpdateFromDefaultDataAfterLoad(AppSettingsReader reader) {
        }

        /// <summary>
        /// When implemented by a derived class this method executes the pendent actions after
        /// the setting has been created from the default data.
        /// </summary>
        /// <param name="reader"></param>
        protected virtual void UpdateFromDefaultDataAfterCreate(AppSettingsReader reader) {
            // calledAfterCreate true lets a new StandaloneDemo client without deployment host
            // start scan-only and lets the default setting take the host name as display name.
            DoUpdateDefaultConnectionSettingFromDefaultData(reader, calledAfterCreate: true);
        }

        /// <summary>
        /// When implemented by a derived class this method executes the pendent actions after a
        /// call of one of the methods <see cref="LoadFromFile{TSetting}"/> or <see cref="CreateFromDefault{TSetting}"/> has succeeded.
        /// </summary>
        protected virtual void AdjustInstance(AppSettingsReader reader) {
            // client id and client type
            var clientId = LantavoNewTools.ReadNonEnumValue(reader, ClientIdPropertyName, ClientId);
            // The current values serve as defaults, so missing config keys keep the serialized or
            // created values, while present keys always win.
            var clientType = LantavoNewTools.ReadEnumValue(reader, ClientTypePropertyName, ClientType);
            if (ClientId != clientId) {
                LantavoTracer.TraceWarning("By config file: Changing {0} to '{1}' from '{2}'.", ClientIdPropertyName, clientId, ClientId);
                ClientId = clientId;
            }

            if (ClientType != clientType) {
                LantavoTracer.TraceWarning("By config file: Changing {0} to '{1}' from '{2}'.", ClientTypePropertyName, clientType, ClientType);
                ClientType = clientType;
            }

            // adjust connections
            if (ConnectionSettings != null) {
                // Only LantavoClientConnectionSetting instances are adjustable; other implementations
                // of the interface in the collection are left as they are.
                foreach (var settingAdjustable in ConnectionSettings.OfType<LantavoClientConnectionSetting>()) {
                    // manage setting value was earlier or was accidently  set to LantavoLocalFileTransmissionMode.None
                    // this is not allowed later
                    if (settingAdjustable?.LocalFileTransmissionMode == LantavoLocalFileTransmissionMode.None) {
                        // Relies on _localClientConnectionSetting, which DoApplyStaticData sets in
                        // step 1 of both load and create, before this method runs.
                        settingAdjustable.LocalFileTransmissionMode = _localClientConnectionSetting.LocalFileTransmissionMode;
                        LantavoTracer.TraceWarning("{0} had to be changed from {1} to {2} in ConnectionSetting with name '{3}'.",
                            nameof(LantavoClientConnectionSetting.LocalFileTransmissionMode), LantavoLocalFileTransmissionMode.None,
                            _localClientConnectionSetting.LocalFileTransmissionMode, settingAdjustable.DisplayName);
                    }

                    // manage setting value mistakenly set to LantavoClientConnectionType.ServerDaemon
                    // this is not allowed anymore as client connection setting
                    if (settingAdjustable?.ClientConnectionType == LantavoClientConnectionType.ServerDaemon) {
                        // A server daemon connection type is always replaced by StandaloneSim, so
                        // no client setting keeps that type after load or create.
                        settingAdjustable.ClientConnectionType = LantavoClientConnectionType.StandaloneSim;
                        LantavoTracer.TraceWarning("{0} had to be changed from {1} to {2} in ConnectionSetting with name '{3}'.",
                            nameof(LantavoClientConnectionSetting.ClientConnectionType), LantavoClientConnectionType.ServerDaemon,
                            _localClientConnectionSetting.ClientConnectionType, settingAdjustable.DisplayName);
                    }
                }
            }
        }
        #endregion

        #region "internal" methods
        // determines whether or whether not a setting is the local connection
        private bool IsLocalConnection(ILantavoClientConnectionSettingReadOnly setting) {
            // Display names are not compared; any StandaloneSim setting with the local template's
            // host and port counts as local.
            return (setting != null)
                && (setting.ServerHost == _localClientConnectionSetting.ServerHost)
                && (setting.ServerPort == _localClientConnectionSetting.ServerPort)
                && (setting.ClientConnectionType == LantavoClientConnectionType.StandaloneSim);
        }

        // removes a setting - adapting the active setting
        private bool DoRemoveConnectionSetting(ILantavoClientConnectionSettingReadOnly setting) {
            bool removed = false;

            if (setting != null) {
                // The active setting is replaced before the removal, so handlers never see an
                // active setting that is missing from the collection. Without null allowed the
                // first other setting takes over; with a single setting the result is still null
                // and only a trace is written.
                if (ActiveConnectionSetting == setting) {
                    if (ActiveConnectionSettingNullAllowed) {
                        ActiveConnectionSetting = null;
                    }
                    else {
                        // replace active setting by another one
                        ActiveConnectionSetting = ClientConnectionSettings.FirstOrDefault(s => !(s == setting));
                        if (ActiveConnectionSetting == null) {
                            LantavoTracer.TraceThisCannotHappen("ActiveConnectionSetting is null. (was: {0})", setting);
                        }
                    }
                }

                if (ClientConnectionSettings.Remove(setting)) {
                    removed = true;
                    OnClientSettingChanged();
                }
            }

            return removed;
        }

        // internal "check" method
        // always called for value before it can be stored, the check works around the value to be stored
        private void DoEnsureValidConnectionSettingDisplayName(string settingDisplayName, bool checkExistence) {
            // string equality is ordinal and case-sensitive, so "Localhost" and "localhost" count
            // as different names.
            if (string.IsNullOrWhiteSpace(settingDisplayName)) {
                throw new ArgumentException("The DisplayName is null, or empty, or consists of white-space characters only.", "settingDisplayName");
            }
            if (checkExistence && ClientConnectionSettings.Any(s => s.DisplayName == settingDisplayName)) {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("The DisplayName '{0}' already exists.", settingDisplayName));
            }
        }

        // internal "get" method
        // returns the desired setting or '<c>null</c>' when there is no matching setting
        // when there is more than one match, an error is traced
        private LantavoClientConnectionSetting DoGetConnectionSetting(string settingDisplayName) {
            // Only LantavoClientConnectionSetting instances can be found, so the mutating methods
            // above never see other interface implementations. A null name matches only a setting
            // whose DisplayName is null.
            LantavoClientConnectionSetting result = LantavoNewToolsPortable.SingleOrFirstOrDefault(ClientConnectionSettings.OfType<LantavoClientConnectionSetting>(),
                s => s.DisplayName == settingDisplayName,
                    s => LantavoTracer.TraceThisCannotHappen("More than one client connection setting has {0}.", s.GetMemberNameAndValue(x => x.DisplayName)));

            return result;
        }

        // internal "contains" method
        // uses "get" method
        private bool DoContainsConnectionSetting(string settingDisplayName) {
            return DoGetConnectionSetting(settingDisplayName) != null;
        }
        #endregion

        #region Implementation of Abstract Methods
        #region Apply relevant static data
        /// <summary>
        /// When implemented by a derived class this method takes over relevant parts from the
        /// static data initialized by the specific assembly.
        /// </summary>
        /// <param name="staticData"></param>
        protected virtual void DoApplyStaticData(LantavoClientSettingStaticData staticData) {
            // get local connection setting
            var localConnectionSetting = CreateLocalClientConnectionSetting();
            // The hook adjusts the template before it is stored; every default, scan-only, demo
            // and newly created custom setting is copied from it afterwards.
            staticData.AdjustConnectionSetting?.Invoke(localConnectionSetting);
            _localClientConnectionSetting = localConnectionSetting;

            // update override server setting
            _overrideServerHost = staticData.OverrideHost;

            // client id
            if (ClientId == Guid.Empty) {
                // A file without client id gets a fresh one here, so ClientId is never empty after
                // load or create.
                ClientId = Guid.NewGuid();
                LantavoTracer.TraceWarning("Changed empty {0} to '{1}'.", ClientIdPropertyName, ClientId);
            }

            // client type
            if (ClientType != staticData.ClientType) {
                // The application's client type always overrides the serialized one, and it must
                // be final before the null-allowed flags below are derived from it; without
                // StandaloneDemo, OnlineCopy or PrinterManagement, removing the active setting
                // always picks a replacement.
                LantavoTracer.TraceWarning("Changing {0} to '{1}' from '{2}'.", ClientTypePropertyName, staticData.ClientType, ClientType);
                ClientType = staticData.ClientType;
            }

            // active setting null allowed
            ActiveConnectionSettingNullAllowed =
                ClientType.HasFlag(LantavoClientTypes.StandaloneDemo) ||
                ClientType.HasFlag(LantavoClientTypes.OnlineCopy) ||
                ClientType.HasFlag(LantavoClientTypes.PrinterManagement);
        }
        #endregion

        #region Connection setting update, program version, etc.
        // stores/updates/manages <see cref="ClientConnectionSettings"/> and <see cref="ActiveConnectionSetting"/> at the end of a call of <see cref="LoadFromFile{TSetting}"/>
        private void DoAdjustConnectionSettingsAndInstance(AppSettingsReader reader) {
            // 1:
            // init 'naked' property
            if (ClientConnectionSettings == null) {
                // A deserialized instance may arrive without the collection from the constructor,
                // so it is created here, and the read-only wrapper is rebuilt so that
                // ConnectionSettings wraps the collection actually in use.
                ClientConnectionSettings = new ObservableCollection<ILantavoClientConnectionSettingReadOnly>();
            }
            // update read-only property
            ConnectionSettings = new ReadOnlyObservableCollection<ILantavoClientConnectionSettingReadOnly>(ClientConnectionSettings);

            // Without any concrete setting a default one is built from the config (only when a
            // null active setting is not allowed); otherwise existing settings are kept.
            var concreteConnectionSettings = ClientConnectionSettings.OfType<LantavoClientConnectionSetting>().ToArray();

            // 2:
            // 1st step - actions without any connection setting available
            if (!concreteConnectionSettings.Any()) {
                // 2: 1st step a
                DoUpdateDefaultConnectionSettingFromDefaultData(reader, calledAfterCreate: false);
            }
            // 2nd step - actions with 1+ connection settings available
            else {
                // server host setting always overridden?
                if (_overrideServerHost) {
                    // Only the first setting gets the overridden host, and its display name is
                    // kept (setDisplayName false).
                    DoAdjustServerHost(reader, concreteConnectionSettings.First(), false);
                }
            }

            // 3:
            // an existing 'scan only' connection setting always works offline;
            // it is set as active setting here, if the program type matches
            var scanOnlyConnectionSetting = DoGetConnectionSetting(ScanOnlyDisplayName);
            // The scan-only setting is forced offline; for StandaloneDemo it becomes active,
            // otherwise the config key "ActiveConnectionSetting" (defaulting to the saved name)
            // decides and an unknown name leaves no active setting. Demo printer handling and
            // AdjustInstance follow afterwards, so they can still replace the active setting and
            // override config values.
            if (scanOnlyConnectionSetting != null) {
                scanOnlyConnectionSetting.WorkingOffline = true;
            }
            if (scanOnlyConnectionSetting != null && ClientType.HasFlag(LantavoClientTypes.StandaloneDemo)) {
                ActiveConnectionSetting = scanOnlyConnectionSetting;
            }
            else {
                _activeConnectionSettingDisplayName = LantavoNewTools.ReadNonEnumValue(reader, ActiveConnectionSettingPropertyName, _activeConnectionSettingDisplayName);
                SetActiveConnectionSetting(_activeConnectionSettingDisplayName);
            }

            // 4:
            // manage special case: demo printer connection settings
            DoAdjustConnectionSettingsForDemoPrinter();

            // 5:
            AdjustInstance(reader);
        }

        // support for method 'DoAdjustConnectionSettingsAndInstance'
        // manages the demo setting when the application base directory contains specific files:
        // it must contain a subdirectory named '<c>DemoPrinter</c>' that contains exactly one XML
        // file containing a <see cref="LantavoInstalledPrinter"/> that is used to get the demo printer information
        private void DoAdjustConnectionSettingsForDemoPrinter() {
            // Demo settings from earlier runs are always removed first, so only the current
            // content of the demo printer directory decides whether one exists.
            var settingsToRemove = ClientConnectionSettings.Where(s => IsLocalConnection(s) && LantavoClientConnectionSetting.IsDemoDisplayName(s.DisplayName)).ToArray();
            if (settingsToRemove.Any()) {
                foreach (var settingToRemove in settingsToRemove) {
                    if (DoRemoveConnectionSetting(settingToRemove)) {
                        LantavoTracer.TraceInfo("Demo printer connection setting removed: '{0}'.", settingToRemove);
                    }
                    else {
                        LantavoTracer.TraceError("Demo printer connection setting couldn't be removed: '{0}'.", settingToRemove);
                    }
                }
                OnClientSettingChanged();
            }

            if (ClientType.HasFlag(LantavoClientTypes.StandaloneDemo)) {
                // look for XML files in sub directory 'DemoPrinter' within application base directory
                var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // The directory is looked up beside the application, not in DataDirectoryPath.
                var directoryOfXmlSetting = Path.Combine(baseDirectory, "DemoPrinter");
                if (Directory.Exists(directoryOfXmlSetting)) {
                    LantavoTracer.TraceInfo("The demo printer directory '{0}' exists.", directoryOfXmlSetting);

                    var printers = new List<LantavoInstalledPrinter>();
                    var filePaths = LantavoNewTools.EnumerateFiles(directoryOfXmlSetting, "XML").ToArray();
                    foreach (var filePath in filePaths) {
                        try {
                            var printer = LantavoXmlManager.DeserializeFrom<LantavoInstalledPrinter>(filePath);
                            // Only SerializationException is caught; other exceptions while
                            // reading a file propagate to the caller of the load or create method.
                            if (printer != null) {
                                printers.Add(printer);
                                LantavoTracer.TraceInfo("Installed printer '{1}' found within file '{0}'.", filePath, printer.DisplayName);
                            }
                            else {
                                LantavoTracer.TraceError("Null printer found within file '{0}'.", filePath);
                            }
                        }
                        catch (SerializationException e) {
                            LantavoTracer.TraceException(e, "Thrown while deserializing from file '{0}'.", filePath);
                        }
                    }
                    // Exactly one printer is required; with zero or several printers no demo
                    // setting is created and only an error is traced.
                    if (printers.Count == 1) {
                        var printer = printers.First();

                        var makeActive = true;
                        var settingName = LantavoClientConnectionSetting.GetDemoDisplayName(printer.PrinterDescription?.DisplayName);
                        // The demo setting is created offline and activated before the scan-only
                        // setting is removed, so removing it never has to pick a replacement
                        // active setting.
                        var demoSetting = PrepareLocalOfflineConnection(settingName, makeActive);
                        LantavoTracer.TraceInfo("Demo printer connection setting activated for printer '{1}': '{0}'.", demoSetting, printer.DisplayName);

                        // the scan-only setting is not needed beside the demo printer setting
                        SetWorkingScanOnly(false);
                    }
                    else {
                        LantavoTracer.TraceError("{0} instead of {1} printers found within demo printer directory.", printers.Count, 1);
                    }
                }
                else {
                    LantavoTracer.TraceInfo("No demo printer directory '{0}' exists.", directoryOfXmlSetting);
                }
            }
        }

        // creates the default connection setting from the config data and adds it to the connection settings
        private void DoUpdateDefaultConnectionSettingFromDefaultData(AppSettingsReader reader, bool calledAfterCreate) {
            // the application runs as scan only, when:
            // newly created with ClientType 'StandaloneDemo'
            if (calledAfterCreate && DeploymentHost == null && ClientType.HasFlag(LantavoClientTypes.StandaloneDemo)) {
                // A newly created StandaloneDemo client without a deployment host gets only the
                // scan-only setting and no server connection setting.
                LantavoTracer.TraceInfo("The client works scan-only.");
                SetWorkingScanOnly(true);
                return;
            }

            // A default setting is built when a null active setting is not allowed, or when a new
            // client has a deployment host. Each value comes from the config, falling back to the
            // local template.
            if ((!ActiveConnectionSettingNullAllowed) || (calledAfterCreate && DeploymentHost != null)) {
                var clientConnectionSetting = new LantavoClientConnectionSetting(_localClientConnectionSetting) {
                    DisplayName = LantavoNewTools.ReadNonEnumValue(reader, "ConnectionSettingName", _localClientConnectionSetting.DisplayName),
                    ClientConnectionType = LantavoNewTools.ReadEnumValue(reader, "ClientConnectionType", _localClientConnectionSetting.ClientConnectionType),
                    ServerPort = LantavoNewTools.ReadNonEnumValue(reader, "ServerPort", _localClientConnectionSetting.ServerPort),
                    ServerMacAddress = LantavoNewTools.ReadNonEnumValue(reader, "ServerMacAddress", _localClientConnectionSetting.ServerMacAddress),
                    UseSecuredConnection = LantavoNewTools.ReadNonEnumValue(reader, "UseSecuredConnection", _localClientConnectionSetting.UseSecuredConnection),
                    UseClientCredentialTypeWindows = LantavoNewTools.ReadNonEnumValue(reader, "UseClientCredentialTypeWindows", _localClientConnectionSetting.UseClientCredentialTypeWindows),
                    LocalFileTransmissionMode = LantavoNewTools.ReadEnumValue(reader, "LocalFileTransmissionMode", _localClientConnectionSetting.LocalFileTransmissionMode)
                };
                // After create, the adjusted host also becomes the display name; on load with an
                // empty collection the configured name is kept.
                DoAdjustServerHost(reader, clientConnectionSetting, calledAfterCreate);
                if (calledAfterCreate) {
                    // Remembered so that the later activation step picks this setting unless the
                    // config names another one.
                    _activeConnectionSettingDisplayName = clientConnectionSetting.DisplayName;
                }
                // this display name comes either from the external resources (as default) or from the saved setting file;
                // but as this consists of the main identification of a setting, the possible values have to be distinct;
                // in both cases the following fallback is sufficient
                try {
                    DoEnsureValidConnectionSettingDisplayName(clientConnectionSetting.DisplayName, false);
                }
                catch (ArgumentException) {
                    // The check runs without the existence test, so only a blank configured name
                    // falls back to "Localhost"; a name already in use is merged by
                    // UpdateConnectionSetting into the existing setting.
                    clientConnectionSetting.DisplayName = "Localhost";
                }

                ((ILantavoClientSetting)this).UpdateConnectionSetting(clientConnectionSetting);
            }
        }

        // sets the server host within a LantavoClientConnectionSetting
        private void DoAdjustServerHost(AppSettingsReader reader, LantavoClientConnectionSetting clientConnectionSetting, bool setDisplayName) {
            // specific server host available in config data?
            // then this is the supreme host independent on any 'auto-fix-up-settings'
            var serverHost = LantavoNewTools.ReadNonEnumValue<string>(reader, "ServerHost", null);
            // Precedence: a non-empty config "ServerHost" wins, then the local host name when
            // overriding, then DeploymentHost; otherwise the current host stays. An empty config
            // value counts as absent.
            if (!string.IsNullOrEmpty(serverHost)) {
                LantavoTracer.TraceInfo("The automatic connection fixup was stopped because the config file specified a fixed host {0}.", serverHost);
            }
            // do auto setting
            else {
                // client host application always should operate using a local host connection, even when the
                // client itself is not running on the same host as the server
                if (_overrideServerHost) {
                    // Dns.GetHostEntry throws SocketException when the name can't be resolved;
                    // that is not caught here.
                    var address = Dns.GetHostEntry("LocalHost");
                    serverHost = address.HostName;
                    LantavoTracer.TraceInfo("The host shall be overwritten using {0}.", serverHost);
                }

                // alternatively consider the deployment host
                else if (DeploymentHost != null) {
                    serverHost = DeploymentHost;
                    LantavoTracer.TraceInfo("The application is deployed from update location host {0}.", serverHost);
                }
            }

            // change the current connection setting that has the old server host value
            if (!string.IsNullOrEmpty(serverHost) && (clientConnectionSetting.ServerHost != serverHost)) {
                // Nothing changes when the chosen host is empty or equal to the current one, so a
                // display name is only replaced together with a real host change.
                clientConnectionSetting.ServerHost = serverHost;
                if (setDisplayName) {
                    clientConnectionSetting.DisplayName = serverHost;
                    LantavoTracer.TraceInfo("The automatic connection fixup set {0} as host and display name.", serverHost);
                }
                else {
                    LantavoTracer.TraceInfo("The automatic connection fixup set {0} as host for display name '{1}'.", serverHost, clientConnectionSetting.DisplayName);
                }
            }
            else {
                LantavoTracer.TraceInfo("The automatic connection fixup could not identify a better server host; the old server host {0} is still valid with display name '{1}'.", clientConnectionSetting.ServerHost, clientConnectionSetting.DisplayName);
            }
        }
        #endregion

        #region Save and Load Methods
        #region Loading
        /// <summary>
        /// Determines basic values for the setting file path etc. and initializes the static properties once.
        /// </summary>
        /// <param name="reader">Needed for further LantavoClientSetting initialization.</param>
        /// <param name="staticData">Static data containing environment initialization data like file names or the <see cref="ClientType"/>.</param>
        /// <returns>The value of '<c>LoadSetting</c>' and the setting file path.</returns>
        public static Tuple<bool, string> DetermineBasicData(AppSettingsReader reader, LantavoClientSettingStaticData staticData) {
            if (reader == null) {
                throw new ArgumentNullException("reader");
            }
            if (staticData == null) {
                throw new ArgumentNullException("staticData");
            }

            // Config keys and defaults: "LoadSetting" true, "DataDirectoryPath" from the static
            // data, "TempDirectoryPath" "temp" (relative to the data directory), and the setting
            // file name under the static data key or "SettingFileName".
            var settingLoadFile = LantavoNewTools.ReadNonEnumValue(reader, "LoadSetting", true);
            var userDataDirectory = LantavoNewTools.ReadNonEnumValue(reader, "DataDirectoryPath", staticData.DirectoryName);
            var tempDirectoryName = LantavoNewTools.ReadNonEnumValue(reader, "TempDirectoryPath", "temp");
            var actualSettingFileName = LantavoNewTools.ReadNonEnumValue(reader, staticData.FileNameKey ?? "SettingFileName", staticData.FileName);

            string dataDirectory = null, tempDirectory = null, settingFilePath = null;
            bool pathsDataOk = false;
            try {
                // Each failure below is traced and leaves dataDirectory null instead of
                // propagating, so this method doesn't throw for bad paths.
                dataDirectory = LantavoNewTools.GetRootedPath(userDataDirectory, null, staticData.Folder, Environment.SpecialFolderOption.Create);
                Directory.CreateDirectory(dataDirectory);
                pathsDataOk = true;
            }
            catch (ArgumentNullException e) {
                LantavoTracer.TraceException(e);
                dataDirectory = null;
            }
            catch (ArgumentException e) {
                LantavoTracer.TraceException(e);
                dataDirectory = null;
            }
            catch (DirectoryNotFoundException e) {
                LantavoTracer.TraceException(e);
                dataDirectory = null;
            }
            catch (PathTooLongException e) {
                LantavoTracer.TraceException(e);
                dataDirectory = null;
            }
            catch (IOException e) {
                LantavoTracer.TraceException(e);
                dataDirectory = null;
            }
            catch (PlatformNotSupportedException e) {
                LantavoTracer.TraceException(e);
                dataDirectory = null;
            }
            catch (NotSupportedException e) {
                LantavoTracer.TraceException(e);
                dataDirectory = null;
            }

            if (pathsDataOk) {
                try {
                    tempDirectory = Path.Combine(dataDirectory, tempDirectoryName);
                    Directory.CreateDirectory(tempDirectory);
                }
                catch (ArgumentNullException e) {
                    LantavoTracer.TraceException(e);
                    dataDirectory = null;
                }
                catch (ArgumentException e) {
                    LantavoTracer.TraceException(e);
                    dataDirectory = null;
                }
                catch (DirectoryNotFoundException e) {
                    LantavoTracer.TraceException(e);
                    dataDirectory = null;
                }
                catch (PathTooLongException e) {
                    LantavoTracer.TraceException(e);
                    dataDirectory = null;
                }
                catch (IOException e) {
                    LantavoTracer.TraceException(e);
                    dataDirectory = null;
                }
                catch (PlatformNotSupportedException e) {
                    LantavoTracer.TraceException(e);
                    dataDirectory = null;
                }
                catch (NotSupportedException e) {
                    LantavoTracer.TraceException(e);
                    dataDirectory = null;
                }
            }

            if (pathsDataOk) {
                try {
                    settingFilePath = Path.Combine(dataDirectory, actualSettingFileName);
                    // A setting file path that names an existing directory is rejected like an
                    // invalid path.
                    if (Directory.Exists(settingFilePath)) {
                        throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The path of the setting file refers to a directory: {0}", settingFilePath));
                    }
                }
                catch (ArgumentNullException e) {
                    LantavoTracer.TraceException(e);
                    dataDirectory = null;
                }
                catch (ArgumentException e) {
                    LantavoTracer.TraceException(e);
                    dataDirectory = null;
                }
                catch (DirectoryNotFoundException e) {
                    LantavoTracer.TraceException(e);
                    dataDirectory = null;
                }
                catch (PathTooLongException e) {
                    LantavoTracer.TraceException(e);
                    dataDirectory = null;
                }
                catch (IOException e) {
                    LantavoTracer.TraceException(e);
                    dataDirectory = null;
                }
                catch (PlatformNotSupportedException e) {
                    LantavoTracer.TraceException(e);
                    dataDirectory = null;
                }
                catch (NotSupportedException e) {
                    LantavoTracer.TraceException(e);
                    dataDirectory = null;
                }
            }

            // Only the first call sets the static properties; later calls just trace differing
            // values, yet still return their own computed values.
            if (!_staticPropertiesInitialized) {
                _staticPropertiesInitialized = true;

                DataDirectoryPath = dataDirectory;
                TempDirectoryPath = tempDirectory;
                SettingFilePath = settingFilePath;
                SettingLoadFile = settingLoadFile;

                LantavoTracer.TraceInfo(
                    LantavoTracer.Format("{0} - static properties:", nameof(LantavoClientSetting)),
                    LantavoTracer.Format("   {0,-20} = '{1}'", nameof(DataDirectoryPath), DataDirectoryPath),
                    LantavoTracer.Format("   {0,-20} = '{1}'", nameof(TempDirectoryPath), TempDirectoryPath),
                    LantavoTracer.Format("   {0,-20} = '{1}'", nameof(SettingFilePath), SettingFilePath),
                    LantavoTracer.Format("   {0,-20} = '{1}'", nameof(SettingLoadFile), SettingLoadFile));
            }
            else {
                if (DataDirectoryPath != dataDirectory) {
                    LantavoTracer.TraceInfo("{0} is not set to '{2}' because it is '{1}' already.", nameof(DataDirectoryPath), DataDirectoryPath, dataDirectory);
                }
                if (TempDirectoryPath != tempDirectory) {
                    LantavoTracer.TraceInfo("{0} is not set to '{2}' because it is '{1}' already.", nameof(TempDirectoryPath), TempDirectoryPath, tempDirectory);
                }
                if (SettingFilePath != settingFilePath) {
                    LantavoTracer.TraceInfo("{0} is not set to '{2}' because it is '{1}' already.", nameof(SettingFilePath), SettingFilePath, settingFilePath);
                }
                if (SettingLoadFile != settingLoadFile) {
                    LantavoTracer.TraceInfo("{0} is not set to '{2}' because it is '{1}' already.", nameof(SettingLoadFile), SettingLoadFile, settingLoadFile);
                }
            }

            return new Tuple<bool, string>(settingLoadFile, settingFilePath);
        }

        protected static LantavoClientConnectionSetting CreateLocalClientConnectionSetting() {
            // Template for all local connections: StandaloneSim on the resolved local host name,
            // port 9888, unsecured, with files passed by reference. Resolution failure throws.
            var address = Dns.GetHostEntry("LocalHost");
            var result = new LantavoClientConnectionSetting() {
                DisplayName = "Localhost",
                ClientConnectionType = LantavoClientConnectionType.StandaloneSim,
                ServerHost = address.HostName,
                ServerPort = 9888u,
                ServerMacAddress = null,
                UseSecuredConnection = false,
                UseClientCredentialTypeWindows = false,
                LocalFileTransmissionMode = LantavoLocalFileTransmissionMode.ByReference,
            };
            return result;
        }

        /// <summary>Calculates sibling file path of <see cref="SettingFilePath"/>.</summary>
        /// <param name="suffix">The suffix to be appended to the setting file path.</param>
        /// <returns>The desired path or <c>null</c> when the setting file path is also <c>null</c>.</returns>
        /// <remarks>The method only works for setting file paths that contain a file name and path.</remarks>
        static public string GetSettingFilePathSibling(string suffix) {
            if (SettingFilePath == null) {
                return null;
            }

            // The extension is dropped and the suffix appended: "C:\data\client.xml" with ".bak"
            // gives "C:\data\client.bak", while suffix ".xml" rebuilds the setting file path
            // itself and throws.
            var settingFilePathSibling = Path.Combine(Path.GetDirectoryName(SettingFilePath), Path.GetFileNameWithoutExtension(SettingFilePath) + suffix);
            if (settingFilePathSibling != SettingFilePath) {
                return settingFilePathSibling;
            }

            throw new ArgumentException("The suffix doesn't result in a setting file sibling, but in the setting file itself.", nameof(suffix));
        }
        #endregion
        #region Saving
        /// <summary>
        /// Saves the parameter into a setting file.
        /// </summary>
        /// <typeparam name="TSetting">Has to be derived from <see cref="LantavoClientSetting"/>.</typeparam>
        /// <param name="setting">The instance to save; static data is not serialized.</param>
        /// <param name="settingFilePath">The path of the file to save to.</param>
        /// <returns>True for operational success.</returns>
        static public bool SaveToFile<TSetting>(TSetting setting, string settingFilePath) where TSetting : LantavoClientSetting {
            if (setting == null) {
                throw new ArgumentNullException("setting");
            }

            // valid path/file name
            if (!string.IsNullOrEmpty(settingFilePath)) {
                // serialize
                try {
                    // The collection is declared with the interface type, so the concrete
                    // connection setting type is passed along for serialization. Only
                    // SerializationException is caught; I/O errors propagate.
                    LantavoXmlManager.SerializeInto<TSetting>(settingFilePath, setting, typeof(LantavoClientConnectionSetting));
                    return true;
                }
                catch (SerializationException e) {
                    LantavoTracer.TraceExceptionMessageAndType(e);
                }
            }
            else {
                LantavoTracer.TraceError("The filepath to save the setting to is invalid: '{0}'.", settingFilePath ?? "<null>");
            }

            return false;
        }
        #endregion

        #region Final Load Actions
        /// <summary>
        /// Loads the setting from a file.
        /// </summary>
        /// <typeparam name="TSetting">Has to be derived from <see cref="LantavoClientSetting"/>.</typeparam>
        /// <param name="staticData">Be sensitive about static data initialized before.</param>
        /// <param name="settingFilePath">The path of the file to load from.</param>
        /// <returns>The <see cref="LantavoClientSetting"/>.</returns>
        static public TSetting LoadFromFile<TSetting>(LantavoClientSettingStaticData staticData, string settingFilePath) where TSetting : LantavoClientSetting {
            if (staticData == null) { throw new ArgumentNullException(nameof(staticData)); }

            // Returns null when the path is empty, the file is missing, or deserialization fails
            // with SerializationException.
            if (!string.IsNullOrEmpty(settingFilePath) && File.Exists(settingFilePath)) {
                TSetting result = null;

                // deserialize
                try {
                    result = LantavoXmlManager.DeserializeFrom<TSetting>(settingFilePath, typeof(LantavoClientConnectionSetting));
                }
                catch (SerializationException e) {
                    LantavoTracer.TraceExceptionMessageAndType(e);
                }

                // The order matters: static data first sets the local template, client type and
                // null-allowed flag that later steps need; the derived class hook runs before
                // connection settings and the active setting are adjusted.
                if (result != null) {
                    // Step 1
                    result.DoApplyStaticData(staticData);

                    // Step 2
                    var reader = new AppSettingsReader();
                    // AppSettingsReader reads the application configuration; every step reads
                    // config values over the loaded ones.
                    result.UpdateFromDefaultDataAfterLoad(reader);

                    // Step 3 - including scan-only setting and setting name update
                    result.DoAdjustConnectionSettingsAndInstance(reader);

                    // Step 4
                    InitializePsSetting(reader);
                }
                return result;
            }

            LantavoTracer.TraceWarning("The filepath to load the setting from is invalid or file doesn't exist: '{0}'.", settingFilePath ?? "<null>");
            return default(TSetting);
        }
        #endregion

        // initializes all values altering something in PS data (kind a.k.a. static data) within this LantavoClientSetting
        private static void InitializePsSetting(AppSettingsReader reader) {
            // These are static values shared process-wide; current values are the defaults, so
            // missing keys keep them. Only the load path applies them, CreateFromDefault doesn't
            // call this method.
            LantavoPsSetting.SuppressDelayBind = LantavoNewTools.ReadNonEnumValue(reader, "PostscriptSuppressDelayBind", LantavoPsSetting.SuppressDelayBind);
            LantavoPsSetting.MinimumLineWidthMode = LantavoNewTools.ReadNonEnumValue(reader, "PostscriptMinimumLineWidthMode", LantavoPsSetting.MinimumLineWidthMode);
            LantavoPsSetting.AlignToPixels = LantavoNewTools.ReadNonEnumValue(reader, "PostscriptAlignToPixels", LantavoPsSetting.AlignToPixels);
            LantavoPsSetting.GraphicsAlphaBits = LantavoNewTools.ReadEnumValue(reader, "PostscriptGraphicsAlphaBits", LantavoPsSetting.GraphicsAlphaBits);
            LantavoPsSetting.TextAlphaBits = LantavoNewTools.ReadEnumValue(reader, "PostscriptTextAlphaBits", LantavoPsSetting.TextAlphaBits);
        }
        #endregion

        #region Factory Methods
        /// <summary>
        /// Creates a new setting from the default data of the application configuration.
        /// </summary>
        /// <typeparam name="TSetting">Has to be derived from <see cref="LantavoClientSetting"/>.</typeparam>
        /// <param name="staticData">The static data with additional setting information.</param>
        /// <returns>The <see cref="LantavoClientSetting"/>.</returns>
        static public TSetting CreateFromDefault<TSetting>(LantavoClientSettingStaticData staticData) where TSetting : LantavoClientSetting, new() {
            if (staticData == null) { throw new ArgumentNullException(nameof(staticData)); }

            // TSetting needs a public parameterless constructor; the derived constructor runs
            // before any static data is applied.
            var result = new TSetting();
            // Setting id and type before DoApplyStaticData keeps it from tracing an empty id or a
            // type change for a new instance.
            result.ClientId = Guid.NewGuid();
            result.ClientType = staticData.ClientType;

            // Step 1
            result.DoApplyStaticData(staticData);

            // Step 2
            var reader = new AppSettingsReader();
            // Builds the default or scan-only setting first, so the following adjustment step
            // normally finds a non-empty collection and only activates and adjusts.
            result.UpdateFromDefaultDataAfterCreate(reader);

            // Step 3 - including scan-only setting and setting name update
            result.DoAdjustConnectionSettingsAndInstance(reader);
            return result;
        }
        #endregion
        #endregion
    }
}
