/*
 * Maintains a connection selection that follows the client setting's active connection, drives an
 * overlay window shown while a connection is being switched, and exposes commands that add, edit,
 * delete and toggle connections. Events from the connection controller, the client setting, the
 * selected connection setting and the localization all feed UpdateOverlayState and
 * UpdateOverlayStrings, which work out an overlay state and two texts and hand them to the
 * dispatcher. Choosing another connection goes through HandleSelectedConnectionSettingChange: an
 * optional dirty check comes first. An offline setting is activated at once, while an online one
 * first gets a background wake, reachability and SNMP version check. The selection field itself
 * changes only in UpdateSelectedConnectionSettings, which runs when the active setting changes or
 * lazily from the getter.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.BroadcastSearch;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;

#endregion

namespace De.Lantavo.Client.XamlTools.ViewModels
{
  /// <summary>
  /// TSetting fixes the concrete client setting type handled by the setting controller. Every
  /// subscription is made in the constructor, and the delay timer takes the dispatcher of the
  /// constructing thread.
  /// </summary>
  public abstract class LantavoServerConnectionViewModelBase<TSetting>: LantavoControlViewModel
    where TSetting: LantavoClientSetting, new()
  {
    /// <summary>
    /// Set when the user declines to reconnect after the server came back online, so the prompt is
    /// not repeated. It is reset whenever the selection switches to another setting.
    /// </summary>
    private bool _stayOffline;
    /// <summary>
    /// The setting whose version is being checked, or null. It is recorded on every selection
    /// attempt that passes the dirty check and is read only for the CheckingSoftwareVersion overlay
    /// text.
    /// </summary>
    private ILantavoClientConnectionSettingReadOnly _connectionSettingUnderVersionTest;
    private readonly ILantavoConnectionController _connectionController;
    /// <summary>
    /// Holds the connection and exit controls hidden for a while after a switch. Its tick handler
    /// stops it, so each Start produces a single tick.
    /// </summary>
    private readonly DispatcherTimer _delayShowConnectionControlTimer;

    protected LantavoServerConnectionViewModelBase(
      ILantavoClientSettingController<TSetting> clientSettingController, ILantavoConnectionController connectionController)
    {
      // Both dependencies are subscribed to right below, so a null reference is rejected before
      // any handler is attached.
      ClientSettingController = clientSettingController ?? throw new ArgumentNullException(nameof(clientSettingController));
      _connectionController = connectionController ?? throw new ArgumentNullException(nameof(connectionController));
      _connectionController.PropertyChanged += ConnectionController_PropertyChanged;
      ClientSettingController.ClientSetting.PropertyChanged += ClientSetting_PropertyChanged;
      ClientSettingController.ClientSetting.ActiveConnectionSettingChanged += ClientSetting_ActiveConnectionSettingChanged;

      // 10000 milliseconds gives a 10 second delay. The timer is bound to the dispatcher of the
      // thread that runs this constructor.
      _delayShowConnectionControlTimer = new DispatcherTimer(
        new TimeSpan(0, 0, 0, 0, 10000), DispatcherPriority.Normal, DelayShowConnectionControlTimerElapsed,
        Dispatcher.CurrentDispatcher);

      LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;

      // The messenger holds this recipient weakly. Each message's Value is copied into
      // IsServerConnectionControlEnabled.
      WeakReferenceMessenger.Default.Register<IsServerConnectionControlEnabledMessage>(this, (r, m) => HandleIsServerConnectionControlEnabledMessage(m));

      // The overlay state is first worked out once the main window has loaded. Without a main
      // window this is only traced, and the overlay waits for the first controller or setting
      // event.
      if (Application.Current.MainWindow != null)
        Application.Current.MainWindow.Loaded += MainWindow_Loaded;
      else
        LantavoTracer.TraceThisCannotHappen("The main window of the application is null.");
    }

    public const string IsServerConnectionControlEnabledPropertyName = "IsServerConnectionControlEnabled";

    /// <summary>
    /// Set from IsServerConnectionControlEnabledMessage. It raises a change only when the value
    /// actually differs.
    /// </summary>
    public bool IsServerConnectionControlEnabled
    {
      get => _isServerConnectionControlEnabled;
      set
      {
        if (value != _isServerConnectionControlEnabled)
        {
          _isServerConnectionControlEnabled = value;
          OnPropertyChanged(IsServerConnectionControlEnabledPropertyName);
        }
      }
    }
    private bool _isServerConnectionControlEnabled = true;

    /// <summary>
    /// A change of culture re-renders the overlay texts in the new language. Any other static
    /// property change is ignored.
    /// </summary>
    private void Localization_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        if (e.PropertyName == nameof(LantavoLocalization.CurrentCulture))
          UpdateOverlayStrings();
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        UpdateOverlayState();
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// The attempt counter and the status text only change the wording of the overlay. A change of
    /// IsLoggedOn can open or close the overlay, so it recomputes the whole state.
    /// </summary>
    private void ConnectionController_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          case nameof(ILantavoConnectionController.ConnectionAttemptCounter):
          case nameof(ILantavoConnectionController.ServerStatusTextTuple):
            UpdateOverlayStrings();
            break;
          case nameof(ILantavoConnectionController.IsLoggedOn):
            UpdateOverlayState();
            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Relays the client setting's notifications under this view model's matching property names,
    /// so that bindings on the pass-through properties ConnectionSettings and WorkingScanOnly
    /// refresh.
    /// </summary>
    private void ClientSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          case ConnectionSettingsPropertyName:
            OnPropertyChanged(ConnectionSettingsPropertyName);
            break;
          case WorkingScanOnlyPropertyName:
            OnPropertyChanged(WorkingScanOnlyPropertyName);
            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Raises SelectedConnectionSetting only when the active setting really differs from the
    /// current selection.
    /// </summary>
    private void ClientSetting_ActiveConnectionSettingChanged(object sender, EventArgs e)
    {
      try
      {
        if (UpdateSelectedConnectionSettings())
          OnPropertyChanged(SelectedConnectionSettingPropertyName);
        // Which setting may be deleted depends on the active one.
        _deleteConnectionCommand?.NotifyCanExecuteChanged();
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Reacts only to the selected setting, because UpdateSelectedConnectionSettings subscribes to
    /// one setting at a time.
    /// </summary>
    private void SelectedConnectionSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          // Going offline or online changes the overlay state. The controls are hidden again and
          // the delay timer restarts, unless there is no connection at all.
          case nameof(ILantavoClientConnectionSettingReadOnly.WorkingOffline):
            UpdateOverlayState();
            StartShowConnectionControlTimer();
            break;
          case nameof(ILantavoClientConnectionSettingReadOnly.ServerIsOnline):
            // Prompts only when all of these hold: the server reports online, the setting is still
            // working offline, and the user has not already declined. For example, an answer of No
            // sets _stayOffline, so a later ServerIsOnline change shows no prompt until another
            // setting is selected.
            if (_selectedConnectionSetting != null && _selectedConnectionSetting.ServerIsOnline && _selectedConnectionSetting.WorkingOffline && !_stayOffline)
            {
              string title = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_ServerBackOnline");
              string message = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_ReconnectToServer_Message");
              if(MessageBox.Show(title + Environment.NewLine + message, title, MessageBoxButton.YesNo,
                   MessageBoxImage.Information, MessageBoxResult.Yes) == MessageBoxResult.No)
              {
                _stayOffline = true;
              }
              else
              {
                // Yes turns offline mode off through the client setting. This raises
                // WorkingOffline back into this handler, which updates the overlay.
                ClientSettingController.ClientSetting.SetConnectionSettingWorkingOffline(_selectedConnectionSetting.DisplayName, false);
              }
            }
            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Any exception is traced rather than passed back to the messenger.
    /// </summary>
    private void HandleIsServerConnectionControlEnabledMessage(IsServerConnectionControlEnabledMessage message)
    {
      try
      {
        IsServerConnectionControlEnabled = message.Value;
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// The exit button simply follows showControls. The connection control is also hidden for a
    /// standalone proxy client whose current connection carries the literal display name below. For
    /// example, with showControls true, that client type and that name, ShowConnectionControl is
    /// false and ShowExitButton is true.
    /// </summary>
    private void UpdateShowControls(bool showControls)
    {
      var standaloneProxyClient = _connectionController.ClientType.HasFlag(LantavoClientTypes.StandaloneProxyClient) &&
                                  _connectionController.ConnectionSetting?.DisplayName == "<Standalone: scan-only>";
      ShowConnectionControl = showControls && !standaloneProxyClient;
      ShowExitButton = showControls;
    }

    /// <summary>
    /// Works from the controller's current connection, not from the selection. The order of checks
    /// matters: a logged-on session closes the overlay even when a setting is offline, and a
    /// missing setting wins over the offline and online cases.
    /// </summary>
    private void UpdateOverlayState()
    {
      if (_connectionController.IsLoggedOn)
      {
        SetOverlayState(LantavoOverlayState.Closed);
        return;
      }

      var connectionSetting = _connectionController.ConnectionSetting;

      if (connectionSetting == null)
      {
        SetOverlayState(LantavoOverlayState.WithoutConnection);
        return;
      }

      if (connectionSetting.WorkingOffline)
        SetOverlayState(LantavoOverlayState.SwitchingToOfflineMode);
      else
        SetOverlayState(LantavoOverlayState.SwitchingToOnlineConnection);
    }

    /// <summary>
    /// The window is opened or closed only when the state actually changes, but the texts are
    /// rebuilt on every call. This is why the counter and status updates can refresh them without
    /// reopening the window.
    /// </summary>
    private void SetOverlayState(LantavoOverlayState overlayState)
    {
      if (_overlayState != overlayState)
      {
        _overlayState = overlayState;

        UpdateOverlayVisibility();
      }

      UpdateOverlayStrings();
    }


    /// <summary>
    /// The setter for SelectedConnectionSetting lands here. The value is not stored: the selection
    /// changes later, when the setting becomes active and ActiveConnectionSettingChanged runs
    /// UpdateSelectedConnectionSettings.
    /// </summary>
    private void HandleSelectedConnectionSettingChange(ILantavoClientConnectionSettingReadOnly connectionSetting)
    {
      // Re-selecting the same instance is ignored, so a plain refresh of the binding starts no
      // version check.
      if (ReferenceEquals(_selectedConnectionSetting, connectionSetting)) return;

      var allowChangingPrinter = false;
      // With CheckDirtyIssues on, receivers registered under this token fill in HasDirtyIssues. A
      // true result takes the else branch, which only re-raises the property so the bound selector
      // falls back to the unchanged selection.
      if (CheckDirtyIssues)
      {
        var msg = new LantavoCheckDirtyIssuesMessageObject();
        WeakReferenceMessenger.Default.Send(msg, "CheckDirtyIssuesMessage");
        allowChangingPrinter = msg.HasDirtyIssues;
      }

      if (!allowChangingPrinter)
      {
        _connectionSettingUnderVersionTest = connectionSetting;
        // A null selection is only recorded in _connectionSettingUnderVersionTest. It changes
        // neither the controls nor the active setting.
        if (connectionSetting != null)
        {
          // The controls stay hidden while the switch is in progress. Each outcome below either
          // activates the setting or shows them again through the cancel path or the catch block.
          UpdateShowControls(false);
          // An offline setting needs no server, so it is activated without any version check.
          if (connectionSetting.WorkingOffline)
          {
            SetActiveConnectionSetting(connectionSetting.DisplayName);
          }
          else
          {
            SetOverlayState(LantavoOverlayState.CheckingSoftwareVersion);

            // The wake packet, the reachability test and the SNMP query run on a thread-pool
            // thread, so the UI thread is not blocked while they wait on the network. The dialogs
            // shown from here use ServiceNotification.
            Task.Run(() =>
            {
              try
              {
                _connectionController.TrySendWakeOnLanPacket(connectionSetting);
                var connected = _connectionController.IsAlive(connectionSetting);

                // The SNMP query is made only when IsAlive succeeded, with "public" as its second
                // argument. An unreachable server leaves version null and takes the same path as a
                // server that returned no version.
                var version = connected ? LantavoSnmpHelper.GetHostVersion(connectionSetting.ServerHost, "public") : null;
                // The dialog defaults to No. Only an explicit Yes activates a setting whose
                // version could not be checked.
                if (string.IsNullOrWhiteSpace(version))
                {
                  var title = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_VersionCheckNotpossible");
                  var message = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_ContinueQuestion_Message");
                  if(MessageBox.Show(title + Environment.NewLine + message, title, MessageBoxButton.YesNo,
                       MessageBoxImage.Warning, MessageBoxResult.No, MessageBoxOptions.ServiceNotification) == MessageBoxResult.Yes)
                  {
                    SetActiveConnectionSetting(connectionSetting.DisplayName);
                  }
                  else
                  {
                    UpdateUIForPrinterChangeCanceledActions(connectionSetting, _selectedConnectionSetting)
                      .WaitNot("LantavoServerConnectionViewModelBase.HandleSelectedConnectionSettingChange-version-missing");
                  }
                }
                else
                {
                  // A version string that cannot be parsed throws here and ends in the catch
                  // block, which restores the controls.
                  var serverVersion = new Version(version);
                  var appVersion = _connectionController.ProgramVersion.Version;
                  var mismatch = new LantavoVersionMismatch(serverVersion, appVersion);
                  if (mismatch.HasMismatch)
                  {
                    var title = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_VersionMismatch");
                    // The message stays empty when the mismatch reports neither side as newer.
                    var message = string.Empty;

                    if (mismatch.ServerNewer)
                      message = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey("ServerStatus_ServerNewer_Format", mismatch.ServerVersion);
                    else if (mismatch.ClientNewer)
                      message = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey("ServerStatus_ClientNewer_Format", mismatch.ClientVersion);

                    // A mismatch cannot be overridden. The dialog only offers OK and the selection
                    // is always reverted afterwards.
                    MessageBox.Show(title + Environment.NewLine + message, title, MessageBoxButton.OK,
                      MessageBoxImage.Stop, MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);

                    UpdateUIForPrinterChangeCanceledActions(connectionSetting, _selectedConnectionSetting)
                      .WaitNot("LantavoServerConnectionViewModelBase.HandleSelectedConnectionSettingChange-version-mismatch");

                  }
                  else
                  {
                    // Matching versions activate the setting. The selection then follows through
                    // ActiveConnectionSettingChanged.
                    SetActiveConnectionSetting(connectionSetting.DisplayName);
                  }
                }
              }
              catch (Exception ex)
              {
                LantavoTracer.TraceException(ex);
                // Raising the property makes the bound selector read the unchanged selection
                // again.
                OnPropertyChanged(SelectedConnectionSettingPropertyName); //to reset the combo box if the feedback printer combo change was not allowed

                UpdateShowControls(true);
                // The overlay, which still shows CheckingSoftwareVersion, is recomputed from the
                // controller's state on the dispatcher.
                LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateOverlayState())
                  .WaitNot("LantavoServerConnectionViewModelBase.HandleSelectedConnectionSettingChange-version-error");
              }
            }).WaitNot("LantavoServerConnectionViewModelBase.HandleSelectedConnectionSettingChange-version-check");
            return;
          }
        }
      }
      else
      {
        LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
        {
          OnPropertyChanged(SelectedConnectionSettingPropertyName); //to reset the combo box if the feedback printer combo change was not allowed
        }).WaitNot("LantavoServerConnectionViewModelBase.HandleSelectedConnectionSettingChange-dirty-issues");
      }
    }

    /// <summary>
    /// Reverts the UI after a refused switch. The selection is briefly set to the attempted setting
    /// and then back, raising a change each time, so a bound selector that already shows the
    /// attempted value sees two distinct values and ends on the original. The field is restored
    /// before the method returns, so the subscription made in UpdateSelectedConnectionSettings
    /// stays on the original setting.
    /// </summary>
    private Task UpdateUIForPrinterChangeCanceledActions(ILantavoClientConnectionSettingReadOnly triedToSetSettings, ILantavoClientConnectionSettingReadOnly currentSelectedSettings)
    {
      return LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
      {
        // The controller never switched, so this leaves the CheckingSoftwareVersion state for
        // whatever the current connection implies.
        UpdateOverlayState();
        _selectedConnectionSetting = triedToSetSettings;
        OnPropertyChanged(SelectedConnectionSettingPropertyName);// to update the selected connection setting in the UI

        _selectedConnectionSetting = currentSelectedSettings;
        OnPropertyChanged(SelectedConnectionSettingPropertyName);

        UpdateShowControls(true);
      });
    }

    /// <summary>
    /// Writes the setting into the client setting and then backs the client setting up, in that
    /// order, so the backup holds the change.
    /// </summary>
    private void UpdateConnectionSetting(ILantavoClientConnectionSettingReadOnly connectionSetting)
    {
      ClientSettingController.ClientSetting.UpdateConnectionSetting(connectionSetting);
      ClientSettingController.BackupClientSetting();
    }

    /// <summary>
    /// Activation raises ActiveConnectionSettingChanged on the client setting, and the backup is
    /// taken afterwards.
    /// </summary>
    private void SetActiveConnectionSetting(string connectionSettingName)
    {
      ClientSettingController.ClientSetting.SetActiveConnectionSetting(connectionSettingName);
      ClientSettingController.BackupClientSetting();
    }

    /// <summary>
    /// Builds both texts on the calling thread and assigns them on the dispatcher. Any state that
    /// sets no text, including Closed, assigns an empty string.
    /// </summary>
    private void UpdateOverlayStrings()
    {
      var newFirstStringValue = string.Empty;
      var newSecondStringValue = string.Empty;

      switch (_overlayState)
      {
        case LantavoOverlayState.CheckingSoftwareVersion:
          newFirstStringValue = GeneratePrinterActionText("_EditorString_CheckingSoftwareVerion", _connectionSettingUnderVersionTest);
          break;
        case LantavoOverlayState.SwitchingToOfflineMode:
          // Unlike UpdateShowControls, this matches the client type exactly rather than by flag,
          // so a combined value takes the default branch and leaves both texts empty.
          switch (_connectionController.ClientType)
          {
            case LantavoClientTypes.StandaloneProxyClient:
              newFirstStringValue = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_SwitchingToOfflineMode") + " " + LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_StartingOfflineServer");
              newSecondStringValue = GenerateServerStatusText(_connectionController.ServerStatusTextTuple, _connectionController.ConnectionAttemptCounter);
              break;
            case LantavoClientTypes.OP:
              newFirstStringValue = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_SwitchingToOfflineMode");
              newSecondStringValue = GenerateServerStatusText(_connectionController.ServerStatusTextTuple, _connectionController.ConnectionAttemptCounter);
              break;
            default:
              LantavoTracer.TraceWarning($"Unsupported client for offline connection overlay window.");
              break;
          }
          break;
        case LantavoOverlayState.SwitchingToOnlineConnection:
          newFirstStringValue = GeneratePrinterActionText("_EditorString_SwitchingConnectionTo", SelectedConnectionSetting);
          newSecondStringValue = GenerateServerStatusText(_connectionController.ServerStatusTextTuple, _connectionController.ConnectionAttemptCounter);
          break;
        case LantavoOverlayState.WithoutConnection:
          // There is no connection to count attempts for, so null leaves the attempt suffix off.
          newSecondStringValue = GenerateServerStatusText(_connectionController.ServerStatusTextTuple, null);
          break;
        case LantavoOverlayState.Closed:
          // do not update any overlay text -> the window will closed
          break;
          default:
          LantavoTracer.TraceThisCannotHappen($"Unhandled {nameof(LantavoOverlayState)}.");
          break;
      }

      LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
      {
        FirstOverlayString = newFirstStringValue;
        SecondOverlayString = newSecondStringValue;
      });
    }

    /// <summary>
    /// For example, a key text "Switching to", a display name "Office" and a host "srv01" give
    /// "Switching to: Office (srv01)".
    /// </summary>
    private static string GeneratePrinterActionText(string localizationKey, ILantavoClientConnectionSettingReadOnly connectionSetting)
    {
      return LantavoLocalization.Format("{0}: {1} ({2})", LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(localizationKey), connectionSetting?.DisplayName, connectionSetting?.ServerHost);
    }

    /// <summary>
    /// A null tuple yields an empty status after the localized label. The attempt count is appended
    /// only when it has a value, giving, for example, "&lt;label&gt;: &lt;status&gt; (&lt;attempts
    /// label&gt;: 3)".
    /// </summary>
    private static string GenerateServerStatusText(Tuple<string, object[]> serverStatusTextTuple, long? connectionAttempts)
    {
      var featureStatusText = serverStatusTextTuple == null ? string.Empty : LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey(serverStatusTextTuple.Item1, serverStatusTextTuple.Item2);
      var generatedText = LantavoLocalization.Format("{0}: {1}", LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_ConnectionStatus"), featureStatusText);
      if(connectionAttempts.HasValue)
        generatedText += LantavoLocalization.Format(" ({0}: {1})", LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_ConnectionAttempts"), connectionAttempts.Value);
      
      return generatedText;
    }

    /// <summary>
    /// Without a connection there is nothing to wait for, so the controls are shown at once.
    /// Otherwise they are hidden, and the timer restarts through Stop then Start so that the full
    /// 10 seconds count from this call.
    /// </summary>
    private void StartShowConnectionControlTimer()
    {
      if(_overlayState == LantavoOverlayState.WithoutConnection)
      {
        LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateShowControls(true));
      }
      else
      {
        LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateShowControls(false));

        _delayShowConnectionControlTimer.Stop();
        _delayShowConnectionControlTimer.Start();
      }
    }

    private void DelayShowConnectionControlTimerElapsed(object sender, EventArgs e)
    {
      // Stopping here makes each Start produce exactly one tick.
      _delayShowConnectionControlTimer.Stop();

      UpdateShowControls(true);
    }


    /// <summary>
    /// The overlay window is a singleton owned by the main window. A null main window leads to
    /// Close even when the state is not Closed.
    /// </summary>
    private void UpdateOverlayVisibility()
    {
      LantavoDispatcherHelper.RunNormalPriorityAsync(true, () =>
      {
        if (_overlayState != LantavoOverlayState.Closed && Application.Current.MainWindow != null)
          LantavoWindowSingleton<LantavoConnectionSwitchWindow>.CreateOrActivate(true, Application.Current.MainWindow);
        else
          LantavoWindowSingleton<LantavoConnectionSwitchWindow>.Close();
      }).WaitNot("LantavoServerConnectionViewModelBase.UpdateOverlayVisibility");
    }

    #region Connection Settings

    public const string ConnectionSettingsPropertyName = "ConnectionSettings";

    /// <summary>
    /// Passed straight through from the client setting. Its change notification is relayed in
    /// ClientSetting_PropertyChanged.
    /// </summary>
    public ReadOnlyObservableCollection<ILantavoClientConnectionSettingReadOnly> ConnectionSettings
    {
      get => ClientSettingController.ClientSetting.ConnectionSettings;
    }

    protected ILantavoClientSettingController<TSetting> ClientSettingController { get; }

    /// <summary>
    /// The one setting whose PropertyChanged is subscribed. Outside
    /// UpdateSelectedConnectionSettings it is only swapped briefly in
    /// UpdateUIForPrinterChangeCanceledActions, which puts the original back.
    /// </summary>
    private ILantavoClientConnectionSettingReadOnly _selectedConnectionSetting;

    public const string SelectedConnectionSettingPropertyName = "SelectedConnectionSetting";

    public ILantavoClientConnectionSettingReadOnly SelectedConnectionSetting
    {
      get
      {
        // A lazy sync on first read, or after the active setting became null. Reading the property
        // can therefore also update the overlay and restart the delay timer.
        if (_selectedConnectionSetting == null) UpdateSelectedConnectionSettings();
        return _selectedConnectionSetting;
      }
      set => HandleSelectedConnectionSettingChange(value);
    }

    public const string WorkingScanOnlyPropertyName = "WorkingScanOnly";

    public bool WorkingScanOnly { get => ClientSettingController.ClientSetting.WorkingScanOnly; }

    /// <summary>
    /// Starts true. It is driven by UpdateShowControls, and a change is raised only when the value
    /// differs.
    /// </summary>
    public bool ShowConnectionControl
    {
      get => _showConnectionControl;
      private set
      {
        if (_showConnectionControl != value)
        {
          _showConnectionControl = value;
          OnPropertyChanged(ShowConnectionControlPropertyName);
        }
      }
    }
    private bool _showConnectionControl = true;

    public const string ShowConnectionControlPropertyName = "ShowConnectionControl";

    public bool ShowExitButton
    {
      get => _showExitButton;
      private set
      {
        if (_showExitButton != value)
        {
          _showExitButton = value;
          OnPropertyChanged(ShowExitButtonPropertyName);
        }
      }
    }
    private bool _showExitButton = true;

    public const string ShowExitButtonPropertyName = "ShowExitButton";

    /// <summary>
    /// Set only on the dispatcher by UpdateOverlayStrings, and shown by the overlay window.
    /// </summary>
    public string FirstOverlayString
    {
      get => _firstOverlayString;
      private set
      {
        if (_firstOverlayString != value)
        {
          _firstOverlayString = value;
          OnPropertyChanged(FirstOverlayStringPropertyName);
        }
      }
    }
    private string _firstOverlayString = string.Empty;

    public const string FirstOverlayStringPropertyName = "FirstOverlayString";

    public string SecondOverlayString
    {
      get => _secondOverlayString;
      private set
      {
        if (_secondOverlayString != value)
        {
          _secondOverlayString = value;
          OnPropertyChanged(SecondOverlayStringPropertyName);
        }
      }
    }
    private string _secondOverlayString = string.Empty;

    public const string SecondOverlayStringPropertyName = "SecondOverlayString";



    /// <summary>
    /// The command parameter is not passed on. Add is sent with a null setting, and receivers of
    /// the message carry out the adding.
    /// </summary>
    public RelayCommand<string> AddConnectionCommand
    {
      get
      {
        return _addConnectionCommand ?? (_addConnectionCommand = new RelayCommand<string>(
          navigationPath =>
          {
            AddConnection();
          }));
      }
    }
    private RelayCommand<string> _addConnectionCommand;

    private static void AddConnection()
    {
      var msg = new LantavoConnectionSettingMessageObject(LantavoConnectionSettingMessageMode.Add, null);
      WeakReferenceMessenger.Default.Send(msg);
    }

    public RelayCommand<string> EditConnectionCommand
    {
      get
      {
        return _editConnectionCommand ?? (_editConnectionCommand = new RelayCommand<string>(
          navigationPath =>
          {
            EditConnection();
          }));
      }
    }
    private RelayCommand<string> _editConnectionCommand;

    private void EditConnection()
    {
      // Sends the current selection, which the getter may first sync from the active setting.
      var msg = new LantavoConnectionSettingMessageObject(LantavoConnectionSettingMessageMode.Edit, SelectedConnectionSetting);
      WeakReferenceMessenger.Default.Send(msg);
    }

    /// <summary>
    /// Can execute only for a setting other than the active one. It is re-queried whenever the
    /// active setting changes.
    /// </summary>
    public RelayCommand<object> DeleteConnectionCommand
    {
      get
      {
        return _deleteConnectionCommand ?? (_deleteConnectionCommand = new RelayCommand<object>(
          DeleteConnection, CanDeleteConnection));
      }
    }
    private RelayCommand<object> _deleteConnectionCommand;

    private void DeleteConnection(object x)
    {
      // Removes the setting by display name. A parameter that is not a connection setting does
      // nothing.
      if (x is ILantavoClientConnectionSettingReadOnly item)
        ClientSettingController.ClientSetting.RemoveConnectionSetting(item.DisplayName);
    }

    private bool CanDeleteConnection(object x)
    {
      return x is ILantavoClientConnectionSettingReadOnly item && !item.Equals(ClientSettingController.ClientSetting.ActiveConnectionSetting);
    }

    public RelayCommand<object> ToggleConnectionWorkingOfflineCommand
    {
      get
      {
        // Enabled only for the setting the controller reports as
        // ConnectionSettingForWorkingOffline.
        return _toggleConnectionWorkingOfflineCommand ?? (_toggleConnectionWorkingOfflineCommand = new RelayCommand<object>(
          ToggleConnectionWorkingOffline, CanToggleConnectionWorkingOffline));
      }
    }
    private RelayCommand<object> _toggleConnectionWorkingOfflineCommand;

    private void ToggleConnectionWorkingOffline(object x)
    {
      // Flips WorkingOffline by display name. If the setting is the selected one, this reaches
      // SelectedConnectionSetting_PropertyChanged.
      if (x is ILantavoClientConnectionSettingReadOnly item)
        ClientSettingController.ClientSetting.SetConnectionSettingWorkingOffline(item.DisplayName, !item.WorkingOffline);
    }

    private bool CanToggleConnectionWorkingOffline(object x)
    {
      return x is ILantavoClientConnectionSettingReadOnly item && item.Equals(ClientSettingController.ConnectionSettingForWorkingOffline);
    }

    public RelayCommand ToggleWorkingScanOnlyCommand
    {
      get
      {
        return _toggleWorkingScanOnlyCommand ?? (_toggleWorkingScanOnlyCommand = new RelayCommand(
          ToggleWorkingScanOnly, CanToggleWorkingScanOnly));
      }
    }
    private RelayCommand _toggleWorkingScanOnlyCommand;

    private void ToggleWorkingScanOnly()
    {
      // Flips the current value. The change comes back through ClientSetting_PropertyChanged as
      // WorkingScanOnly.
      ClientSettingController.ClientSetting.SetWorkingScanOnly(!ClientSettingController.ClientSetting.WorkingScanOnly);
    }

    private static bool CanToggleWorkingScanOnly()
    {
      return true;
    }

    private bool _checkDirtyIssues = false;
    /// <summary>
    /// Off by default. Derived view models turn it on so that dirty-issue receivers are consulted
    /// before a switch.
    /// </summary>
    protected bool CheckDirtyIssues { get => _checkDirtyIssues; set => _checkDirtyIssues = value; }

    #endregion

    #region Connection Monitor

    /// <summary>
    /// Synchronizes the SelectedConnectionSetting with the active connection setting of the ClientSetting.
    /// This method does NOT write any information back to the ClientSetting.
    /// </summary>
    /// <returns>true if the SelectedConnectionSetting changed</returns>
    private bool UpdateSelectedConnectionSettings()
    {
      // The old setting is unsubscribed before the new one is subscribed, so no setting keeps a
      // handler twice. Resetting _stayOffline lets the newly selected setting prompt for
      // reconnection again.
      var activeConnectionSetting = ClientSettingController.ClientSetting.ActiveConnectionSetting;
      if (!ReferenceEquals(_selectedConnectionSetting, activeConnectionSetting))
      {
        if (_selectedConnectionSetting != null)
          _selectedConnectionSetting.PropertyChanged -= SelectedConnectionSetting_PropertyChanged;

        _selectedConnectionSetting = activeConnectionSetting;

        if (_selectedConnectionSetting != null)
          _selectedConnectionSetting.PropertyChanged += SelectedConnectionSetting_PropertyChanged;

        _stayOffline = false;

        UpdateOverlayState();
        StartShowConnectionControlTimer();
        return true;
      }

      return false;
    }

    #endregion
    /// <summary>
    /// Detaches the client setting events, the selected setting's handler and the messenger
    /// registration, then runs the base cleanup.
    /// </summary>
    public override void Cleanup()
    {
      ClientSettingController.ClientSetting.PropertyChanged -= ClientSetting_PropertyChanged;
      ClientSettingController.ClientSetting.ActiveConnectionSettingChanged -= ClientSetting_ActiveConnectionSettingChanged;

      if (_selectedConnectionSetting != null)
        _selectedConnectionSetting.PropertyChanged -= SelectedConnectionSetting_PropertyChanged;

      WeakReferenceMessenger.Default.Unregister<IsServerConnectionControlEnabledMessage>(this);

      base.Cleanup();
    }

    #region Overlay state
    /// <summary>
    /// Each value selects an overlay text layout in UpdateOverlayStrings, and every value except
    /// Closed keeps the overlay window open.
    /// </summary>
    private enum LantavoOverlayState
    {
      Closed, // do not show any overlay text
      CheckingSoftwareVersion,
      SwitchingToOnlineConnection,
      SwitchingToOfflineMode,
      WithoutConnection
    }
    /// <summary>
    /// Starting at Closed means a first SetOverlayState(Closed) neither opens nor closes the
    /// window.
    /// </summary>
    private LantavoOverlayState _overlayState = LantavoOverlayState.Closed;

    #endregion
  }
}
