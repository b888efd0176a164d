/*
 * Drives the log-on and log-off controls: it shows the login state from the connection controller
 * and a display name built from the user accounting controller's authentication. It listens to
 * three sources: the connection controller, the current connection setting object, and the user
 * accounting controller. The setting object is re-subscribed whenever it is replaced. Each
 * relevant change recomputes LogOnLogOffCommandEnabled and, where it matters, the user name. The
 * toggle command acts only while logged on: it can ask listeners about unsaved issues,
 * disconnects, and then sends an authentication request message. Cleanup detaches every
 * subscription.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using Ninject;
using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Threading.Tasks;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    [LantavoFeaturePart(new[] { "Activated" })]
    public class LantavoLogOnViewModel : LantavoControlViewModel
    {
        private readonly ILantavoConnectionController _connectionController;
        private ILantavoClientConnectionSettingReadOnly? _connectionSetting;
        private readonly ILantavoUserAccountingController _userAccountingController;

        #region Description

        // This property has no backing field and reads through to the controller.
        // ConnectionController_PropertyChanged re-raises it.
        public bool IsLoggedOn
        {
            get { return _connectionController.IsLoggedOn; }
        }

        // This defaults to true and is read only by CanLogOnLogOffToggle. Setting it raises no
        // notification and does not recompute the enabled state.
        public bool WindowsIdentityMode { get; set; } = true;

        private string _loggedInUserName;
        // The value is an empty string when no user name should be shown. GetLoggedInUserName
        // describes the cases.
        public string LoggedInUserName
        {
            get { return _loggedInUserName; }
            private set
            {
                if (_loggedInUserName != value)
                {
                    _loggedInUserName = value;
                    OnPropertyChanged(LoggedInUserNamePropertyName);
                }
            }
        }
		public const string LoggedInUserNamePropertyName = "LoggedInUserName";

        // When true, log-off first asks message listeners whether unsaved issues exist. The
        // constructor sets it to false.
        public bool DoSendCheckDirtyIssuesMessage { get; set; }

        private bool _showLogInLabel;
        // This is set only as a side effect of GetLoggedInUserName. It is true in every case where
        // that method does not return a real display name.
        public bool ShowLogInLabel
        {
            get { return _showLogInLabel; }
            private set
            {
                if (_showLogInLabel != value)
                {
                    _showLogInLabel = value;
                    OnPropertyChanged(nameof(ShowLogInLabel));
                }
            }
        }

        private bool _logOnLogOffCommandEnabled;
        // The enabled state is exposed as this property, not through the command's CanExecute.
        // LogOnLogOffCommand has no CanExecute delegate.
        public bool LogOnLogOffCommandEnabled
        {
            get => _logOnLogOffCommandEnabled;
            private set
            {
                if (_logOnLogOffCommandEnabled != value)
                {
                    _logOnLogOffCommandEnabled = value;
                    OnPropertyChanged(nameof(LogOnLogOffCommandEnabled));
                }
            }
        }
        public static readonly string LogOnLogOffCommandEnabledPropertyName = "LogOnLogOffCommandEnabled";

        #endregion

        #region Ctor

        // Ninject uses this constructor for injection. A null controller throws
        // ArgumentNullException.
        [Inject]
        public LantavoLogOnViewModel(
            ILantavoConnectionController connectionController,
            ILantavoUserAccountingController userAccountingController)
        {
            _connectionController = connectionController ?? throw new ArgumentNullException(nameof(connectionController));
            _userAccountingController = userAccountingController ?? throw new ArgumentNullException(nameof(userAccountingController));

            this._connectionController.PropertyChanged += ConnectionController_PropertyChanged;
            this._userAccountingController.UserAuthenticationRequired += UserAccountingController_UserAuthenticationRequired;
            this._userAccountingController.PropertyChanged += UserAccountingController_PropertyChanged;

            // Subscribing to the current setting comes before the first enabled calculation, so
            // later setting changes reach the calculation.
            UpdateConnectionSetting(_connectionController.ConnectionSetting);
            CalculateLogOnLogOffCommandEnabled();

            // The backing field is written directly, so construction raises no user-name
            // notification. ShowLogInLabel is still set through its property.
            _loggedInUserName = GetLoggedInUserName();

            DoSendCheckDirtyIssuesMessage = false;
        }

        #endregion

        private void ConnectionSetting_PropertyChanged(object? sender, PropertyChangedEventArgs? e)
        {
            try
            {
                // A change of the Windows credential type recomputes only the enabled state. If
                // the setting object reports a property named ConnectionSetting, the reference is
                // re-read from the controller and re-subscribed.
                switch (e?.PropertyName)
                {
                    case nameof(ILantavoClientConnectionSettingReadOnly.UseClientCredentialTypeWindows):
                        CalculateLogOnLogOffCommandEnabled();
                        break;
                    case nameof(ILantavoConnectionController.ConnectionSetting):
                        UpdateConnectionSetting(_connectionController.ConnectionSetting);
                        CalculateLogOnLogOffCommandEnabled();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        private void ConnectionController_PropertyChanged(object? sender, PropertyChangedEventArgs? e)
        {
            try
            {
                if (e.PropertyName == nameof(ILantavoConnectionController.IsLoggedOn))
                {
                    // The re-raised name is "IsLoggedOn", which matches this class's own
                    // IsLoggedOn property, so bindings to it refresh.
                    OnPropertyChanged(nameof(ILantavoConnectionController.IsLoggedOn));
                    UpdateLoggedInUserName();
                    CalculateLogOnLogOffCommandEnabled();
                }
                else if (e.PropertyName == nameof(ILantavoConnectionController.ConnectionSetting))
                {
                    UpdateConnectionSetting(_connectionController.ConnectionSetting);
                    CalculateLogOnLogOffCommandEnabled();
                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        private void UserAccountingController_UserAuthenticationRequired(object sender, EventArgs e)
        {
            try
            {
                // The authentication request is queued on the dispatcher instead of being sent
                // inside the event.
                LantavoDispatcherHelper.RunNormalPriorityAsync(DoRequestUserAuthentication);
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        private void UserAccountingController_PropertyChanged(object? sender, PropertyChangedEventArgs? e)
        {
            try
            {
                if (e.PropertyName == nameof(ILantavoUserAccountingController.Authentication))
                {
                    UpdateLoggedInUserName();
                    CalculateLogOnLogOffCommandEnabled();
                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        // For example, a non-Windows-credential user who is logged on gives true while idle. The
        // same user gives false while the toggle command is awaiting.
        private void CalculateLogOnLogOffCommandEnabled()
        {
            LogOnLogOffCommandEnabled = CanLogOnLogOffToggle() && !_logOnLogOffCommandBusy;
        }

        // The old setting's handler is removed before the reference is replaced, so a discarded
        // setting object no longer calls back. Passing null only detaches, which is what Cleanup
        // uses.
        private void UpdateConnectionSetting(ILantavoClientConnectionSettingReadOnly? connectionSetting)
        {
            if (_connectionSetting != null)
            {
                _connectionSetting.PropertyChanged -= ConnectionSetting_PropertyChanged;
            }
            _connectionSetting = connectionSetting;
            if (_connectionSetting != null)
            {
                _connectionSetting.PropertyChanged += ConnectionSetting_PropertyChanged;
            }
        }

        // The message carries the Request state with null for the other two arguments. Its sender
        // and any receiver are not tied to this instance.
        private static void DoRequestUserAuthentication()
        {
            var messageObject = new LantavoAuthenticationMessageObject(null, LantavoAuthenticationState.Request, null);
            WeakReferenceMessenger.Default.Send(messageObject);
        }

        // The name is updated later on the dispatcher. The CalculateLogOnLogOffCommandEnabled call
        // that callers make right after this runs at once.
        private void UpdateLoggedInUserName()
        {
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                LoggedInUserName = GetLoggedInUserName();
            });
        }

        // The checks run in order: not logged on, then no authentication, then no user, then the
        // display name "Guest" by exact, case-sensitive comparison. For example, with no
        // authentication and the guest user active, a WebApp or Control client gets an empty
        // string. Any other client gets the localized text for the key
        // Authentication_LoginRequired_Label, and the label flag stays true in both cases.
        private string GetLoggedInUserName()
        {
            if (!IsLoggedOn)
            {
                ShowLogInLabel = true;
                return string.Empty;
            }
            if (_userAccountingController.Authentication == null)
            {
                ShowLogInLabel = true;
                if (_userAccountingController.GuestUserIsActive)
                {
                    if (_connectionController.ClientType.HasFlag(LantavoClientTypes.WebApp) || _connectionController.ClientType.HasFlag(LantavoClientTypes.Control))
                    {
                        return string.Empty;
                    }
                }
                return LantavoLocalizationExtensions.GetLocalizedStringForKey(LantavoLocalization.CurrentCulture.Culture, "Authentication_LoginRequired_Label");
            }
            if (_userAccountingController.Authentication.User == null)
            {
                ShowLogInLabel = true;
                return string.Empty;
            }
            if (_userAccountingController.Authentication.User.DisplayName == "Guest")
            {
                ShowLogInLabel = true;
                return string.Empty;
            }
            ShowLogInLabel = false;
            return _userAccountingController.Authentication.User.DisplayName;
        }

        // Recalculation happens only on a real change, so repeated calls with the same value do
        // nothing.
        private void SetLogOnLogOffCommandBusy(bool value)
        {
            if (_logOnLogOffCommandBusy != value)
            {
                _logOnLogOffCommandBusy = value;
                CalculateLogOnLogOffCommandEnabled();
            }
        }

        #region Commands
        private RelayCommand? _connectDisconnectCommand;
        public RelayCommand ConnectDisconnectCommand
        {
            get
            {
                // This chooses log-off or log-on from the current state and starts it. Unlike
                // LogOnLogOffCommand, it does not track busy state.
                return _connectDisconnectCommand ??= new(() =>
                {
                    try
                    {
                        if (_connectionController.IsLoggedOn)
                        {
                            _connectionController.BeginLogOff();
                        }
                        else
                        {
                            _connectionController.BeginLogOn();
                        }
                    }
                    catch (Exception ex) { LantavoTracer.TraceException(ex); }
                });
            }
        }

        private RelayCommand? _logOnLogOffCommand;
        private bool _logOnLogOffCommandBusy;
        public RelayCommand LogOnLogOffCommand
        {
            get
            {
                // Busy is set before the wait cursor is created and cleared in finally, so the
                // command stays disabled even if the toggle throws. ConfigureAwait(true) resumes
                // on the captured context for the cursor disposal and the finally.
                return _logOnLogOffCommand ??= new(async () =>
                {
                    try
                    {
                        SetLogOnLogOffCommandBusy(true);
                        using (new LantavoWaitCurser())
                        {
                            await LogOnLogOffToggleAsync()
                                .ConfigureAwait(true);
                        }
                    }
                    catch (Exception ex) { LantavoTracer.TraceException(ex); }
                    finally
                    {
                        SetLogOnLogOffCommandBusy(false);
                    }
                });
            }
        }

        private async Task LogOnLogOffToggleAsync()
        {
            // When not logged on, nothing happens.
            if (_connectionController.IsLoggedOn)
            {
                var doLogOff = true;

                if (DoSendCheckDirtyIssuesMessage)
                {
                    var messageObject = new LantavoCheckDirtyIssuesMessageObject();
                    // The message is sent on the "CheckDirtyIssuesMessage" channel. A receiver
                    // that sets HasDirtyIssues stops the log-off, and with no receiver the flag
                    // keeps its initial value.
                    WeakReferenceMessenger.Default.Send(messageObject, "CheckDirtyIssuesMessage");
                    doLogOff = !messageObject.HasDirtyIssues;
                }

                if (doLogOff)
                {
                    await _userAccountingController
                        .DisconnectCurrentUserAsync(false)
                        .ConfigureAwait(true);
                    // After disconnecting, an authentication request is sent right away so a new
                    // login can follow.
                    DoRequestUserAuthentication();
                }
            }
        }

        // Any exception, such as a null ConnectionSetting, is traced and yields false.
        private bool CanLogOnLogOffToggle()
        {
            var result = false;
            try
            {
                var isWindowsIdentity = false;
                if (WindowsIdentityMode)
                {
                    var userDisplayName = _userAccountingController.Authentication?.User?.DisplayName;
                    if (!String.IsNullOrEmpty(userDisplayName))
                    {
                        var windowsIdentity = WindowsIdentity.GetCurrent();
                        // Both names go through GetUserNameFromIdentifier before a
                        // case-insensitive comparison. An empty display name skips the comparison
                        // and leaves isWindowsIdentity false.
                        isWindowsIdentity = String.Equals(LantavoCredentialHelper.GetUserNameFromIdentifier(userDisplayName), LantavoCredentialHelper.GetUserNameFromIdentifier(windowsIdentity.Name), StringComparison.OrdinalIgnoreCase);
                    }
                }
                // For example, a user logged on with the Windows credential type whose name
                // matches the current Windows identity gets false, so the command is disabled for
                // that user. When either condition fails, being logged on is enough.
                result = IsLoggedOn && !(_connectionController.ConnectionSetting.UseClientCredentialTypeWindows && isWindowsIdentity);
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }

            return result;
        }

        #endregion

        #region Cleanup

        // UpdateConnectionSetting(null) detaches the setting handler before the controller
        // handlers are removed.
        public override void Cleanup()
        {
            UpdateConnectionSetting(null);

            this._connectionController.PropertyChanged -= ConnectionController_PropertyChanged;
            this._userAccountingController.UserAuthenticationRequired -= UserAccountingController_UserAuthenticationRequired;
            this._userAccountingController.PropertyChanged -= UserAccountingController_PropertyChanged;

            base.Cleanup();
        }

        #endregion
    }
}
