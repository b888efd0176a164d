/*
 * Edits one client connection setting by keeping a read-only original next to an editable copy,
 * ConnectionSetting, and deriving IsEdited from a value comparison of the two after each change of
 * the copy. IsEdited and IsNew in turn drive the Save, Validate and Reset enabled flags.
 * SetOriginalConnectionSetting loads a setting, or the controller's fresh one for null, moves the
 * change handler to it, copies its values into the copy and picks edit or insert mode; insert mode
 * also starts a server host search. Saving stores a copy through the controller, backs it up,
 * reloads it as the original and closes the window.
 */
namespace De.Lantavo.Client.XamlTools.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    using CommunityToolkit.Mvvm.Input;

    using De.Lantavo.Common;
    using De.Lantavo.Common.Localization;

    using De.Lantavo.BroadcastSearch;

    using De.Lantavo.Client.Common;
    using De.Lantavo.Client.Common.Controllers;

    public class LantavoClientConnectionSettingControlViewModelBase<TSetting> : LantavoControlViewModel
        where TSetting : LantavoClientSetting, new()
    {
        private readonly ILantavoClientSettingController<TSetting> _clientSettingController;
        /// <summary>
        /// Replaced on each SetOriginalConnectionSetting call.
        /// OriginalConnectionSetting_PropertyChanged is attached to the current instance, so the
        /// handler must be detached before this field is reassigned.
        /// </summary>
        private ILantavoClientConnectionSettingReadOnly _originalConnectionSetting;

        #region OriginalDisplayName

        public const string OriginalDisplayNamePropertyName = "OriginalDisplayName";

        /// <summary>
        /// This property has no backing field, so its change is announced by hand in
        /// SetOriginalConnectionSetting after the original is swapped.
        /// </summary>
        public string OriginalDisplayName
        {
            get
            {
                return this._originalConnectionSetting.DisplayName;
            }
        }

        #endregion // OriginalDisplayName

        #region ConnectionSetting

        public const string ConnectionSettingPropertyName = "ConnectionSetting";

        /// <summary>
        /// The same instance is used for the view model's lifetime and is refreshed in place
        /// through UpdateFrom, so its change handler stays attached.
        /// </summary>
        public LantavoClientConnectionSetting ConnectionSetting { get; }

        #endregion // ConnectionSetting

        #region IsEdited

        public const string IsEditedPropertyName = "IsEdited";

        private bool _isEdited;

        public bool IsEdited
        {
            get { return _isEdited; }

            // Changing IsEdited recalculates all three command flags; IsNew below recalculates
            // only Save and Validate, because Reset depends on IsEdited alone.
            private set
            {
                if (_isEdited != value)
                {
                    _isEdited = value;
                    this.OnPropertyChanged(IsEditedPropertyName);
                    this.CalculateSaveCommandEnabled();
                    this.CalculateValidateCommandEnabled();
                    this.CalculateResetCommandEnabled();
                }
            }
        }

        #endregion // IsEdited

        #region IsNew

        public const string IsNewPropertyName = "IsNew";

        private bool _isNew;

        public bool IsNew
        {
            get { return _isNew; }

            private set
            {
                if (_isNew != value)
                {
                    _isNew = value;
                    this.OnPropertyChanged(IsNewPropertyName);
                    this.CalculateSaveCommandEnabled();
                    this.CalculateValidateCommandEnabled();
                }
            }
        }

        #endregion // IsNew

        #region IsEditMode

        public const string IsEditModePropertyName = "IsEditMode";

        private bool _isEditMode;

        public bool IsEditMode
        {
            get { return _isEditMode; }

            private set
            {
                if (_isEditMode != value)
                {
                    _isEditMode = value;
                    this.OnPropertyChanged(IsEditModePropertyName);
                }
            }
        }

        #endregion // IsEditMode

        #region ServerHost

        public LantavoObservableCollection<LantavoKipAgent> ServerHosts { get; }

        public const string ServerHostPropertyName = "ServerHost";

        private LantavoKipAgent _serverHost;

        /// <summary>
        /// Gate for UpdateServerHosts: 0 while idle and 1 while a search runs.
        /// </summary>
        private int _usingUpdateServerHosts;

        public LantavoKipAgent ServerHost
        {
            get { return _serverHost; }

            set
            {
                if (_serverHost != value)
                {
                    _serverHost = value;

                    // Selecting an agent copies its data into the editable setting and prefers the
                    // host name, so an agent with HostName null or "" contributes its IpAddress
                    // instead. A null selection changes nothing in ConnectionSetting.
                    if (value != null)
                    {
                        if (!String.IsNullOrEmpty(value.HostName))
                        {
                            this.ConnectionSetting.ServerHost = value.HostName;
                        }
                        else
                        {
                            this.ConnectionSetting.ServerHost = value.IpAddress;
                        }

                        this.ConnectionSetting.DisplayName = value.DisplayName;
                        this.ConnectionSetting.SoftwareVersion = value.SoftwareVersion;
                        this.ConnectionSetting.IsColor = value.IsColor;
                    }

                    this.OnPropertyChanged(ServerHostPropertyName);
                }
            }
        }

        #endregion // ServerHost

        #region SaveCommand

        public static readonly string SaveCommandEnabledPropertyName = "SaveCommandEnabled";

        private RelayCommand<Window> _saveCommand;
        private bool _saveCommandEnabled;

        public RelayCommand<Window> SaveCommand
        {
            // The command has no can-execute delegate; its enablement is published only through
            // SaveCommandEnabled. Its parameter must be the hosting window, which owns the error
            // box and is closed after a successful save.
            get { return _saveCommand ?? (_saveCommand = new RelayCommand<Window>(this.SaveConnectionSetting)); }
        }

        public bool SaveCommandEnabled
        {
            get { return _saveCommandEnabled; }

            private set
            {
                if (_saveCommandEnabled != value)
                {
                    _saveCommandEnabled = value;
                    this.OnPropertyChanged("SaveCommandEnabled");
                }
            }
        }

        protected void CalculateSaveCommandEnabled()
        {
            // Saving is enabled for an unsaved new setting even when nothing was typed, and for
            // any setting whose copy differs from the original.
            this.SaveCommandEnabled = this.IsEdited || this.IsNew;
        }

        #endregion // SaveCommand

        #region ValidateCommand

        public static readonly string ValidateCommandEnabledPropertyName = "ValidateCommandEnabled";

        private RelayCommand _validateCommand;
        private bool _validateCommandEnabled;

        public RelayCommand ValidateCommand
        {
            get { return _validateCommand ?? (_validateCommand = new RelayCommand(ValidateConnectionSetting)); }
        }

        public bool ValidateCommandEnabled
        {
            get { return _validateCommandEnabled; }

            private set
            {
                if (_validateCommandEnabled != value)
                {
                    _validateCommandEnabled = value;
                    this.OnPropertyChanged("ValidateCommandEnabled");
                }
            }
        }

        protected void CalculateValidateCommandEnabled()
        {
            this.ValidateCommandEnabled = this.IsEdited || this.IsNew;
        }

        #endregion // ValidateCommand

        #region ResetCommand

        public static readonly string ResetCommandEnabledPropertyName = "ResetCommandEnabled";

        private RelayCommand _resetCommand;
        private bool _resetCommandEnabled;

        public RelayCommand ResetCommand
        {
            get
            {
                return _resetCommand ?? (_resetCommand = new RelayCommand(this.ResetConnectionSetting));
            }
        }

        public bool ResetCommandEnabled
        {
            get { return _resetCommandEnabled; }

            private set
            {
                if (_resetCommandEnabled != value)
                {
                    _resetCommandEnabled = value;
                    this.OnPropertyChanged("ResetCommandEnabled");
                }
            }
        }

        protected void CalculateResetCommandEnabled()
        {
            this.ResetCommandEnabled = this.IsEdited;
        }

        #endregion // ResetCommand

        #region UpdateServerHostsCommand

        private RelayCommand _updateServerHostsCommand;

        public RelayCommand UpdateServerHostsCommand
        {
            get
            {
                return _updateServerHostsCommand ?? (_updateServerHostsCommand = new RelayCommand(this.UpdateServerHosts));
            }
        }

        #endregion // UpdateServerHostsCommand

        protected LantavoClientConnectionSettingControlViewModelBase(ILantavoClientSettingController<TSetting> clientSettingController)
        {
            // The flags are written to their fields rather than through the setters, so
            // construction raises no notifications and every command flag starts false.
            this._clientSettingController = clientSettingController ?? throw new ArgumentNullException(nameof(clientSettingController));

            // Original and copy start as equal empty settings, so IsEdited false matches their
            // state.
            this._originalConnectionSetting = new LantavoClientConnectionSetting();
            this.ConnectionSetting = new LantavoClientConnectionSetting(this._originalConnectionSetting);

            this._isEdited = false;
            this._isNew = false;

            this.ServerHosts = new LantavoObservableCollection<LantavoKipAgent>();

            ((INotifyPropertyChanged)this._originalConnectionSetting).PropertyChanged += this.OriginalConnectionSetting_PropertyChanged;
            this.ConnectionSetting.PropertyChanged += this.EditableConnectionSetting_PropertyChanged;
        }

        public virtual void SetOriginalConnectionSetting(ILantavoClientConnectionSettingReadOnly clientConnectionSetting)
        {
            // Hosts found for a previous setting are dropped first; for a new setting, the search
            // below refills the list.
            this.ServerHosts.Clear();

            this.IsNew = (clientConnectionSetting == null);
            // A null argument means a new setting is being inserted. The controller's fresh
            // setting serves as the original, and IsNew stays true until a save reloads it.
            var setting = clientConnectionSetting ?? this._clientSettingController.ClientSetting.CreateNewConnectionSetting(null);

            // Handler deregistrieren
            ((INotifyPropertyChanged)this._originalConnectionSetting).PropertyChanged -= this.OriginalConnectionSetting_PropertyChanged;

            this._originalConnectionSetting = setting;

            // Handler registrieren
            ((INotifyPropertyChanged)this._originalConnectionSetting).PropertyChanged += this.OriginalConnectionSetting_PropertyChanged;
            this.OnPropertyChanged(OriginalDisplayNamePropertyName);

            // This overwrites any unsaved edits. IsEdited is not set here; it follows from the
            // copy's change notifications compared with the new original.
            this.UpdateConnectionSettingFromOriginal();

            if (clientConnectionSetting == null)
            {
                // Neue Einstellung: standardmäßig im Insert-Modus öffnen
                this.IsEditMode = false;
                // Only new settings get a host search. Its first result fills the copy's host,
                // display name, software version and colour flag.
                this.UpdateServerHosts();
            }
            else
            {
                // Einstellung vorhanden: im Edit-Modus öffnen
                this.IsEditMode = true;
            }
        }

        private void SaveConnectionSetting(Window win)
        {
            // Remembered so that it can be restored if the controller rejects the update.
            bool isEdited = this.IsEdited;

            // Cleared before the update, which recalculates the command flags and lets any change
            // notification from the current original during the update be copied into the editable
            // setting.
            this.IsEdited = false;

            // The controller receives its own copy, so later edits in ConnectionSetting do not
            // reach the stored setting.
            var originalConnectionSetting = new LantavoClientConnectionSetting(this.ConnectionSetting);

            Exception saveError = null;

            try
            {
                // The entry is located by the original's display name, so a renamed setting is
                // passed under its previous name.
                this._clientSettingController.ClientSetting.UpdateConnectionSetting(this._originalConnectionSetting.DisplayName, originalConnectionSetting);
            }
            catch (ArgumentException exc)
            {
                saveError = exc;
            }
            catch (InvalidOperationException exc)
            {
                saveError = exc;
            }

            // On ArgumentException or InvalidOperationException, the previous edited state is
            // restored, nothing is backed up, the error is shown and the window stays open with
            // the edits. Other exception types propagate.
            if (saveError != null)
            {
                // Zustand wiederherstellen
                this.IsEdited = isEdited;
                MessageBox.Show(win, saveError.Message, LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_Error_Header"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // Backup der ClientSetting erstellen
                this._clientSettingController.BackupClientSetting();

                // Neue originale Einstellung übernehmen
                this.SetOriginalConnectionSetting(originalConnectionSetting);

                // By now the saved copy is the original, so IsNew is false, edit mode is on and
                // the dialog reports no new or changed setting as it closes.
                win.Close();
            }
        }

        private static void ValidateConnectionSetting()
        {
            LantavoTracer.TraceWarning("ConnectionSetting-Validation is not yet implemented.");
        }

        private void ResetConnectionSetting()
        {
            // Restoring the original values makes the copy compare equal again, and that equality,
            // reported through the copy's change handler, is what clears IsEdited and disables
            // Reset.
            this.UpdateConnectionSettingFromOriginal();
        }

        private void UpdateConnectionSettingFromOriginal()
        {
            this.ConnectionSetting.UpdateFrom(this._originalConnectionSetting);
        }

        /// <summary>
        /// This method is async void, so every exception is handled inside it. The wait cursor
        /// stays up until the search finishes, and it also shows briefly when a call is skipped.
        /// </summary>
        private async void UpdateServerHosts()
        {
            using (new LantavoWaitCurser())
            {
                // Exchange returns the previous value: 0 means this call took the gate, and 1
                // means a search is already running, so this call does nothing.
                if (Interlocked.Exchange(ref this._usingUpdateServerHosts, 1) == 0)
                {
                    try
                    {
                        this.ServerHosts.Clear();

                        // ConfigureAwait(true) brings the continuation back to the captured
                        // context before the observable collection is filled. Agents are sorted by
                        // their ToString text.
                        foreach (var ag in (await LantavoAddressGetter.FindAgentsAsync("public").ConfigureAwait(true)).OrderBy(x => x.ToString()))
                        {
                            this.ServerHosts.Add(ag);
                        }

                        // Selecting the first agent goes through the ServerHost setter and so
                        // overwrites the copy's host fields. When no agent is found the selection
                        // is null and the copy is left alone.
                        this.ServerHost = this.ServerHosts.FirstOrDefault();
                    }
                    catch (Exception exc)
                    {
                        LantavoTracer.TraceException(exc);
                    }
                    finally
                    {
                        // Released in finally so that a failed search does not block later
                        // searches.
                        Interlocked.Exchange(ref this._usingUpdateServerHosts, 0);
                    }
                }
            }
        }

        private void OriginalConnectionSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Bisherige Änderungen wurden verworfen (i.e. am ConnectionSetting vorgenommene Änderungen wurden nicht gespeichert).
                //
                // Notification-Property-Change für alle abhängigen Properties im ConnectionSetting.
                if (!this.IsEdited)
                {
                    // While IsEdited is true the user's edits are kept, and the next edit compares
                    // them against the changed original.
                    this.UpdateConnectionSettingFromOriginal();
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        private void EditableConnectionSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Any change of the copy recomputes IsEdited by value, so typing a new display
                // name and then restoring the old one returns IsEdited to false.
                this.IsEdited = !LantavoClientConnectionSetting.ValueEquals(this.ConnectionSetting, this._originalConnectionSetting);
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        public override string GetDirtyIssuesHeader()
        {
            return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_ConnectionSettingWindowTitle");
        }

        public override Collection<string> GetDirtyIssues()
        {
            // Base issues come first, and a null from the base is replaced by an empty collection.
            var result = base.GetDirtyIssues() ?? new Collection<string>();

            // A new setting reports only the not-saved message, even if it was also edited.
            if (this.IsNew)
            {
                result.Add(LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_NewSettingsNotSaved_Message"));
            }
            else if (this.IsEdited)
            {
                var originalConnectionSetting = new LantavoClientConnectionSetting(this._originalConnectionSetting);

                if (!LantavoClientConnectionSetting.ValueEquals(this.ConnectionSetting, originalConnectionSetting))
                {
                    var message = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_ChangedSettings_Message");

                    // RelevantValueEquals being true means only fields it ignores differ, so the
                    // changed message gets an extra note about irrelevant changes.
                    if (LantavoClientConnectionSetting.RelevantValueEquals(this.ConnectionSetting, originalConnectionSetting))
                    {
                        message += " " + LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_IrrelvantChanges_Message");
                    }

                    result.Add(message);
                }
            }

            return result;
        }

        public override void ResetDirtyIssues()
        {
            // A blank but non-null setting goes through the existing-setting path: edits are
            // discarded, IsNew becomes false, edit mode turns on and no host search starts.
            this.SetOriginalConnectionSetting(new LantavoClientConnectionSetting());
        }

        #region ViewModelBase

        /// <summary>
        /// Detaches from whichever original was loaded last and from the editable copy.
        /// </summary>
        public override void Cleanup()
        {
            ((INotifyPropertyChanged)this._originalConnectionSetting).PropertyChanged -= this.OriginalConnectionSetting_PropertyChanged;
            this.ConnectionSetting.PropertyChanged -= this.EditableConnectionSetting_PropertyChanged;

            base.Cleanup();
        }

        #endregion // ViewModelBase
    }
}
