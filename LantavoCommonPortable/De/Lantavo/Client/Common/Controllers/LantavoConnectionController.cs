/*
 * Manages one client's connection to a server over a System.ServiceModel channel: it logs on and
 * off, tracks the logged-on state and a displayable status, and reconnects automatically. A log-on
 * runs from DoLogOn into DoLogOnSync. That path applies the active connection setting to the
 * communication context, sends a wake-on-LAN packet, opens the channel, calls ServiceLogOn and
 * compares the server's version claim with this assembly's version. A log-off runs from DoLogOff
 * into DoLogOffSync. The reconnect timer calls LogOn on each tick while the client is logged off,
 * no operation is pending and the external initialization counter is zero; after enough ticks it
 * can switch the setting to working offline. Channel closed and faulted callbacks, setting-change
 * events and the server-shutdown callback all lead back into these paths. Properties bound to the
 * UI are set through the dispatcher whenever the work runs on a background task.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Generic over the concrete client setting type so the setting controller can be typed, though
    /// only ILantavoClientSetting members are used here.
    /// </summary>
    public sealed class LantavoConnectionController<TSetting> : LantavoController, ILantavoConnectionController, IDisposable
        where TSetting : ILantavoClientSetting
    {
        /// <summary>
        /// Source of the active connection setting, client id and type, server type and offline
        /// threshold; it is also written back to when the MAC address or the security mode changes.
        /// </summary>
        private readonly ILantavoClientSettingController<TSetting> _clientSettingController;
        /// <summary>
        /// Recomputes ServerStatusTextTuple; the constructor registers it against
        /// LantavoChanges.ServerStatus.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdateServerStatus;
        /// <summary>
        /// Drives ReconnectTimerDoWorkAsync; its IterationNumber is the raw count of reconnect
        /// attempts.
        /// </summary>
        private readonly LantavoTimer _reconnectTimer;
        /// <summary>
        /// Subtracted from the timer's IterationNumber so the visible attempt counter restarts at
        /// zero after switching to working offline; it is reset to 0 on a fresh timer start or a
        /// successful log-on.
        /// </summary>
        private long _offsetConnectionAttemptCounter;
        /// <summary>
        /// Guards against overlapping log-on and log-off; it is set before the work starts and
        /// cleared when it ends. It is a plain bool, not updated with interlocked operations.
        /// </summary>
        private bool _pendingOperation;
        /// <summary>
        /// Set when opening the channel, logging on or the channel itself fails, and cleared only
        /// after Open succeeds; DoLogOnSync reads it right after OpenConnection to decide whether
        /// to call ServiceLogOn.
        /// </summary>
        private bool _connectionFailed;
        /// <summary>
        /// May be null; wake-on-LAN packets and the MAC address lookup are then skipped.
        /// </summary>
        private readonly ILantavoWakeOnLANManager _wakeOnLanManager;
        /// <summary>
        /// The reconnect timer attempts a log-on only while this reads exactly zero, so every
        /// increment must be paired with a decrement.
        /// </summary>
        private int _externalInitializationCounter;
        /// <summary>
        /// Set by the server-shutdown callback and cleared when IsLoggedOn becomes true; while set,
        /// a closed channel restarts the reconnect timer only for monitor or client types.
        /// </summary>
        private bool _shutdownPending;
        /// <summary>
        /// Result of the last version comparison. It is null before any log-on or when the server
        /// sent no version claim, and it selects the server-newer or client-newer status text.
        /// </summary>
        private LantavoVersionMismatch _versionMismatch;
        /// <summary>
        /// Awaited one by one in registration order before a forced log-off caused by changed
        /// connection values.
        /// </summary>
        private readonly List<Func<Task>> _previewLogOffCallbacks;

        public long ConnectionAttemptCounter
        {
            // Example: at timer iteration 12 with an offset of 10 the counter reads 2; Math.Max
            // clamps it to 0 whenever the offset exceeds the iteration number.
            get { return Math.Max(0, _reconnectTimer.IterationNumber - _offsetConnectionAttemptCounter); }
        }

        public Guid ClientId
        {
            get { return _clientSettingController.ClientSetting.ClientId; }
        }

        public LantavoClientTypes ClientType
        {
            get { return _clientSettingController.ClientSetting.ClientType; }
        }

        public ILantavoClientConnectionSettingReadOnly ConnectionSetting
        {
            // Read through on every access, so it reflects setting changes at once; when null,
            // log-on and the reconnect timer are skipped.
            get { return _clientSettingController.ClientSetting.ActiveConnectionSetting; }
        }

        private bool _isLoggedOn;
        public bool IsLoggedOn
        {
            get { return _isLoggedOn; }
            // Raises PropertyChanged only on a real change; becoming logged on clears
            // _shutdownPending so a later channel closure can reconnect again.
            private set
            {
                if (_isLoggedOn != value)
                {
                    _isLoggedOn = value;
                    if (_isLoggedOn)
                    {
                        _shutdownPending = false;
                    }
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Holds a status text name and its optional format arguments; null arguments mean the text
        /// needs none.
        /// </summary>
        private Tuple<string, object[]> _serverStatusTextTuple;

        public Tuple<string, object[]> ServerStatusTextTuple
        {
            get { return _serverStatusTextTuple; }
            private set
            {
                // Compares references, and each update builds a new tuple, so every assignment
                // notifies even when the contents are equal.
                if (!ReferenceEquals(_serverStatusTextTuple, value))
                {
                    _serverStatusTextTuple = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Version of the assembly that defines this class; DoLogOnSync compares it against the
        /// server's version claim.
        /// </summary>
        public LantavoProgramVersionInfo ProgramVersion { get; }

        public LantavoConnectionController(ILantavoCommunicationContext communicationContext,
            ILantavoClientSettingController<TSetting> clientSettingController, ILantavoWakeOnLANManager wakeOnLanManager,
            ILantavoChangesManager changesManager)
            : base(communicationContext, changesManager)
        {
            ProgramVersion = new LantavoProgramVersionInfo(GetType().GetTypeInfo().Assembly);
            _clientSettingController = clientSettingController ?? throw new ArgumentNullException(nameof(clientSettingController));
            // Forwards ClientId and ClientType changes, and reacts when the active connection
            // setting is switched.
            _clientSettingController.ClientSetting.PropertyChanged += ClientSetting_PropertyChanged;
            _clientSettingController.ClientSetting.ActiveConnectionSettingChanged += ClientSetting_ActiveConnectionSettingChanged;
            _isLoggedOn = false;
            _pendingOperation = false;
            _connectionFailed = false;
            // The instance hash code goes into the timer name so each controller's timer has its
            // own name.
            _reconnectTimer = new LantavoTimer($@"AutomaticReconnect{GetHashCode().ToString(CultureInfo.InvariantCulture)}", 300, 1000, true, ReconnectTimerDoWorkAsync);
            _offsetConnectionAttemptCounter = 0;
            // Runs UpdateServerStatusViaExecutionHelperAsync when the ServerStatus change helper
            // is triggered.
            _executorUpdateServerStatus = new LantavoTaskExecutionHelper($@"ConnectionController-UpdateServerStatus").SetWorker(UpdateServerStatusViaExecutionHelperAsync);
            _wakeOnLanManager = wakeOnLanManager;
            _previewLogOffCallbacks = new List<Func<Task>>();

            // A closed or faulted channel reports back here, which updates the status, marks the
            // connection as failed and restarts reconnecting.
            CommunicationContext.RegisterClosedCallback(HandleConnectionClosed);
            CommunicationContext.RegisterFaultedCallback(HandleConnectionFaulted);

            //Close the connection
            Func<Task> peaceOutAsync = null;

            //Register change helpers
            ChangeDictionary changeHelpers = new ChangeDictionary
            {
                {LantavoChanges.ServerStatus, _executorUpdateServerStatus}
            };

            //Finally finish the constructor
            FinalizeConstructor(peaceOutAsync, changeHelpers);
        }

        #region Events

        /// <summary>
        /// Carries the claims returned by ServiceLogOn.
        /// </summary>
        public event EventHandler<LantavoLogOnSuccessfulEventArgs> LogOnSuccessful;
        public event EventHandler<EventArgs> LogOnFailed;
        public event EventHandler<EventArgs> LogOffSuccessful;
        public event EventHandler<EventArgs> LogOffFailed;
        /// <summary>
        /// Raised only from the faulted-channel callback; a plainly closed channel raises
        /// LogOffSuccessful instead.
        /// </summary>
        public event EventHandler<EventArgs> ConnectionFaulted;

        //server shutdown
        public event EventHandler<EventArgs> ServerShutdownPending;

        private void OnLogOnSuccessful(LantavoLogOnSuccessfulEventArgs e)
        {
            // Each On* helper passes its event to LantavoNewToolsPortable.Raise with this
            // controller as the sender.
            LantavoNewToolsPortable.Raise(LogOnSuccessful, this, e);
        }

        private void OnLogOnFailed()
        {
            LantavoNewToolsPortable.Raise(LogOnFailed, this, EventArgs.Empty);
        }

        private void OnLogOffSuccessful()
        {
            LantavoNewToolsPortable.Raise(LogOffSuccessful, this, EventArgs.Empty);
        }

        private void OnLogOffFailed()
        {
            LantavoNewToolsPortable.Raise(LogOffFailed, this, EventArgs.Empty);
        }

        private void OnConnectionFaulted()
        {
            LantavoNewToolsPortable.Raise(ConnectionFaulted, this, EventArgs.Empty);
        }

        #endregion

        #region ILantavoConnectionController Members

        public void IncrementInitializationCounter()
        {
            // Interlocked, because callers may run on any thread; pair it with
            // DecrementInitializationCounter to let automatic reconnect resume.
            Interlocked.Increment(ref _externalInitializationCounter);
        }

        public void DecrementInitializationCounter()
        {
            Interlocked.Decrement(ref _externalInitializationCounter);
        }

        public void BeginLogOn()
        {
            // Runs the log-on on a background task and returns at once; the claims are not
            // returned, only announced through LogOnSuccessful.
            DoLogOn(true);
        }

        public void BeginLogOff()
        {
            DoLogOff(true);
        }

        public IEnumerable<LantavoClaim> LogOn()
        {
            // Synchronous; returns null when skipped (already logged on, an operation pending, or
            // no connection setting) or when opening the connection failed. Exceptions of types
            // not caught inside DoLogOnSync reach the caller.
            return DoLogOn(false);
        }

        public void LogOff()
        {
            DoLogOff(false);
        }

        public void RegisterPreviewLogOffCallback(Func<Task> callbackPreviewLogOff)
        {
            // Duplicates are kept and would run once per registration; there is no way to remove a
            // callback.
            _previewLogOffCallbacks.Add(callbackPreviewLogOff);
        }

        public void StartReconnectTimer()
        {
            // Does nothing when there is no active connection setting.
            StartReconnectTimer(ConnectionSetting);
        }

        #endregion

        public void TrySendWakeOnLanPacket(ILantavoClientConnectionSettingReadOnly connectionSetting)
        {
            // The offline and missing-manager checks come before the null check, so a null setting
            // only throws when a packet could actually be sent.
            if (_clientSettingController.ServerType.IsOffline())
                return;

            if (_wakeOnLanManager == null)
                return;

            if (connectionSetting == null)
                throw new ArgumentNullException(nameof(connectionSetting));

            // Only a 6-byte MAC address is used; any other length, or null, is traced and skipped.
            if (connectionSetting.ServerMacAddress != null &&
                connectionSetting.ServerMacAddress.Length == 6)
            {
                LantavoTracer.TraceInfo(@"Sending magic packet to {0}.", connectionSetting.ServerMacAddress.ByteArrayToHexString(@":"));

                _wakeOnLanManager.WakeupOverLan(connectionSetting.ServerMacAddress);
            }
            else
            {
                LantavoTracer.TraceInfo(@"Could not send magic packet, because no mac address is present.");
            }
        }

        public bool IsAlive(ILantavoClientConnectionSettingReadOnly connectionSetting)
        {
            // Offline mode counts as alive without pinging; an empty host counts as not alive.
            if (_clientSettingController.ServerType.IsOffline())
                return true;

            if (connectionSetting == null)
                throw new ArgumentNullException(nameof(connectionSetting));

            if (string.IsNullOrEmpty(connectionSetting.ServerHost))
                return false;

            using (Ping pingSender = new Ping())
            {
                // Up to five ping attempts, each with a 2000 ms timeout; the loop ends at the
                // first success.
                int counter = 5;
                bool result;
                do
                {
                    PingReply reply;
                    try
                    {
                        LantavoTracer.TraceInfo($@"Ping '{connectionSetting.ServerHost}' ({counter})");
                        reply = pingSender.Send(connectionSetting.ServerHost, 2000);
                        LantavoTracer.TraceInfo($@"Status={reply.Status}");
                        switch (reply.Status)
                        {
                            case IPStatus.Success:
                                result = true;
                                break;
                            case IPStatus.TimedOut:
                                result = false;
                                break;
                            // Statuses other than success or timeout return quickly, so a 2 s
                            // pause is added before the next try; a timeout has already waited
                            // inside Send.
                            default:
                                Thread.Sleep(2000); // wait to not spam the network
                                result = false;
                                break;
                        }
                    }
                    catch (PingException ex)
                    {
                        LantavoTracer.TraceInfo(ex.Message ?? string.Empty);
                        result = false;
                    }
                    catch (InvalidOperationException ex)
                    {
                        LantavoTracer.TraceInfo(ex.Message ?? string.Empty);
                        result = false;
                    }

                    // Success sets counter to 0 and ends the loop, while a failure counts down.
                    // Example: four timeouts then a success gives true after five sends; five
                    // failures give false. The result is that of the last attempt.
                    counter = !result ? counter - 1 : 0;
                } while (counter > 0);

                return result;
            }
        }

        private void StartReconnectTimer(ILantavoClientConnectionSettingReadOnly connectionSetting)
        {
            if (connectionSetting != null)
            {
                // The offset is reset only when Start reports true, so calling this while the
                // timer runs keeps the current attempt count.
                if (_reconnectTimer.Start())
                {
                    _offsetConnectionAttemptCounter = 0;
                }
            }
        }

        #region Event Handlers

        /// <summary>
        /// Forwards only ClientId and ClientType changes under their interface names; exceptions
        /// are traced and never reach the setting that raised the event.
        /// </summary>
        private void ClientSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    default:
                        break;
                    case nameof(ILantavoClientSetting.ClientId):
                        OnPropertyChanged(nameof(ILantavoClientSetting.ClientId));
                        break;
                    case nameof(ILantavoClientSetting.ClientType):
                        OnPropertyChanged(nameof(ILantavoClientSetting.ClientType));
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ClientSetting_ActiveConnectionSettingChanged(object sender, ActiveConnectionSettingChangedEventArgs e)
        {
            try
            {
                ILantavoClientConnectionSettingReadOnly connectionSetting = e.ConnectionSetting;
                bool logonRequired = e.LogonRequired;

                //Update channel parameters via connection setting
                bool updateSucceeded;
                // A null setting counts as a valid update only if the client setting allows null;
                // otherwise pretendUpdate:true tests the new setting against the communication
                // layer without applying it.
                if (connectionSetting == null)
                    updateSucceeded = _clientSettingController.ClientSetting.ActiveConnectionSettingNullAllowed;
                else
                    updateSucceeded = CommunicationContext.UpdateCommunicationLayerViaExistingChannelBuilderAndNewSetting(connectionSetting, ClientId, pretendUpdate:true);

                // HandleConnectionSettingUpdated is async void and is not awaited, so the
                // notification below can fire before its preview callbacks and forced log-off
                // finish.
                if (updateSucceeded)
                    HandleConnectionSettingUpdated(connectionSetting, logonRequired);

                //Notify UI
                OnPropertyChanged(nameof(ConnectionSetting));
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        private void HandleConnectionClosed(object sender, EventArgs e)
        {
            // Ignored after Dispose so a closing channel cannot restart the disposed timer.
            if (_disposed)
                return; //Do not begin setting status if disposed

            // The closed case passes false, which makes the shared handler raise LogOffSuccessful
            // rather than ConnectionFaulted.
            LantavoTaskExtensions.WaitNot(HandleConnectionClosedOrFaultedAsync(false), nameof(LantavoConnectionController<TSetting>) + @".HandleConnectionClosed");
        }

        private void HandleConnectionFaulted(object sender, EventArgs e)
        {
            if (_disposed)
                return; //Do not begin setting status if disposed

            LantavoTaskExtensions.WaitNot(HandleConnectionClosedOrFaultedAsync(true), nameof(LantavoConnectionController<TSetting>) + @".HandleConnectionFaulted");
        }

        /// <summary>
        /// Shared by the closed and faulted callbacks: picks the status text, marks the connection
        /// as failed, clears IsLoggedOn on the dispatcher, raises the matching event and usually
        /// restarts the reconnect timer. Exceptions are traced and not rethrown.
        /// </summary>
        private async Task HandleConnectionClosedOrFaultedAsync(bool isFaulted)
        {
            try
            {
                //Determine new server status
                Tuple<string, object[]> serverStatusTextTuple;

                // A known version mismatch takes precedence over the plain disconnected text.
                // Example: a newer server version gives ServerStatus_ServerNewer_Format with the
                // server version as its argument.
                if (_versionMismatch != null && _versionMismatch.ServerNewer)
                {
                    serverStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_ServerNewer_Format", new object[] { _versionMismatch.ServerVersion });
                }
                else if (_versionMismatch != null && _versionMismatch.ClientNewer)
                {
                    serverStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_ClientNewer_Format", new object[] { _versionMismatch.ClientVersion });
                }
                else
                {
                    serverStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_Disconnected_Format", null);
                }

                // This status assignment is started without awaiting, while the IsLoggedOn change
                // below is awaited before events are raised.
                LantavoTaskExtensions.WaitNot(LantavoDispatcherHelper.RunNormalPriorityAsync(() => ServerStatusTextTuple = serverStatusTextTuple), nameof(HandleConnectionClosedOrFaultedAsync) + @"-" + nameof(ServerStatusTextTuple));

                _connectionFailed = true;

                if (IsLoggedOn)
                {
                    await LantavoDispatcherHelper.RunNormalPriorityAsync(() => IsLoggedOn = false).ConfigureAwait(true);
                }

                if (isFaulted)
                {
                    OnConnectionFaulted();
                }
                else
                {
                    OnLogOffSuccessful();
                }

                // Example: with a shutdown pending and a client type that is neither monitor nor
                // client, no reconnect starts; without a pending shutdown every type reconnects.
                if (!_shutdownPending || ClientType.HasAny(LantavoClientTypes.LantavoMonitor | LantavoClientTypes.LantavoClient))
                {
                    StartReconnectTimer(ConnectionSetting);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Background work marshals UI-bound setters to the dispatcher without waiting; otherwise
        /// the action runs inline on the caller's thread.
        /// </summary>
        private static void ExecuteActionDispatchedIfNecessary(bool inNewThread, Action action)
        {
            if (inNewThread)
            {
                LantavoTaskExtensions.WaitNot(LantavoDispatcherHelper.RunNormalPriorityAsync(action), @"ConnectionController_Dispatcher");
            }
            else
            {
                action();
            }
        }

        private void OpenConnection(ILantavoClientConnectionSettingReadOnly connectionSetting, bool inNewThread)
        {
            // Read once so the checks and calls below all use the same channel instance.
            ILantavoCommunicationObject communicationChannel = CommunicationContext.CommunicationChannel;

            // Returns without touching _connectionFailed, so the caller then sees whatever value
            // it held before.
            if (communicationChannel == null) //Happens when disposed already
                return;

            //Create readable connection representation
            string connectionStatus = communicationChannel.RemoteAddress == null ? "???" : communicationChannel.RemoteAddress.Uri.Host + ":" + communicationChannel.RemoteAddress.Uri.Port.ToString();

            Exception exception = null;
            try
            {
                //Inform user that we are connecting
                ExecuteActionDispatchedIfNecessary(inNewThread, () =>
                {
                    ServerStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_Connecting_Format", null);
                });

                //Open underlying channel connection
                if (communicationChannel.State != CommunicationState.Opened)
                {
                    communicationChannel.Open();
                    _connectionFailed = false;
                    LantavoTracer.TraceInfo(@"Channel to server at {0} opened. SessionId: {1}", connectionStatus, communicationChannel.SessionId);

                    //Lookup MAC address for WoL purposes
                    try
                    {
                        if (_clientSettingController.ServerType.IsOffline())
                        {
                            LantavoTracer.TraceInfo("Since working offline the mac address is not determined.");
                        }
                        else if (_wakeOnLanManager != null)
                        {
                            // A writable copy is needed because the active setting is read-only
                            // here.
                            LantavoClientConnectionSetting newSetting = new LantavoClientConnectionSetting(connectionSetting);
                            string macAddressBefore = newSetting.ServerMacAddress == null ? "null" : BitConverter.ToString(newSetting.ServerMacAddress);
                            byte[] macAddressRetrieved = _wakeOnLanManager.RequestMacAddressFromHost(newSetting.ServerHost);

                            if (macAddressRetrieved == null)
                            {
                                LantavoTracer.TraceInfo("The mac address for printer {1} stays {2} because no mac address could be determined. (setting: {0})", newSetting, newSetting.ServerHost, macAddressBefore);
                            }
                            else if (newSetting.ServerMacAddress.ArraysEqual(macAddressRetrieved))
                            {
                                LantavoTracer.TraceInfo("The mac address for printer {1} stays {2} because it is up to date. (setting: {0})", newSetting, newSetting.ServerHost, macAddressBefore);
                            }
                            else
                            {
                                LantavoTracer.TraceInfo("The mac address for printer {1} updates from {2} to {3}. (setting: {0})", newSetting, newSetting.ServerHost, macAddressBefore, BitConverter.ToString(macAddressRetrieved));
                                // The updated address is stored and backed up so later wake-on-LAN
                                // packets use the new address.
                                newSetting.ServerMacAddress = macAddressRetrieved;
                                _clientSettingController.ClientSetting.UpdateConnectionSetting(newSetting);
                                _clientSettingController.BackupClientSetting();
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("There is no wake-on-LAN manager, hence the mac address cannot be determined.");
                        }
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }
                }
            }
            catch (ProtocolException ex)
            {
                // ProtocolException, EndpointNotFoundException and FaultException all derive from
                // CommunicationException, so their catch clauses must stay before it to be
                // reached.
                exception = ex;
                LantavoTracer.TraceWarning(@"Received protocol exception for channel '{0}' during Channel.Open(): {1}.", connectionStatus, exception.MessageAndType());
                // The protocol error and the general communication error both switch the security
                // mode, so the next reconnect attempt tries another combination; endpoint, fault
                // and timeout errors keep the setting.
                ToggleUseSecuredConnection(connectionSetting);
            }
            catch (FaultException ex)
            {
                exception = ex;
                LantavoTracer.TraceWarning(@"Connection to server at {0} could not be established because of fault exception: {1}.", connectionStatus, exception.MessageAndType());
            }
            catch (EndpointNotFoundException ex)
            {
                exception = ex;
                LantavoTracer.TraceWarning(@"Connection to server at {0} could not be established because no endpoint was found.", connectionStatus);
            }
            catch (CommunicationException ex)
            {
                exception = ex;
                LantavoTracer.TraceWarning(@"Connection to channel '{0}' could not be established due to: {1}.", connectionStatus, exception.MessageAndType());
                ToggleUseSecuredConnection(connectionSetting);
            }
            catch (TimeoutException ex)
            {
                exception = ex;
                LantavoTracer.TraceWarning(@"Connection to server at {0} could not be established because a timeout exception occurred.", connectionStatus);
            }
            catch (Exception ex)
            {
                exception = ex;
                LantavoTracer.TraceException(ex);
                LantavoTracer.TraceException(@"Connection to server at {0} threw exception: {1}.", connectionStatus, exception.MessageAndType());
            }

            //If the connection operation has failed, inform user about connection failure
            if (exception != null)
            {
                // The exception is not rethrown; the failure is reported only through the status
                // text and _connectionFailed.
                ExecuteActionDispatchedIfNecessary(inNewThread, () =>
                {
                    ServerStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_Disconnected_Format", null);
                });

                _connectionFailed = true;
            }
        }

        /// <summary>
        /// Cycles through three modes, one step per failed open: unsecured, then secured with
        /// Windows credentials, then secured without them, then unsecured again. Example:
        /// (secured=false) becomes (true, true); (true, true) becomes (true, false); (true, false)
        /// becomes (false, false).
        /// </summary>
        private void ToggleUseSecuredConnection(ILantavoClientConnectionSettingReadOnly connectionSetting)
        {
            LantavoClientConnectionSetting newSetting = new LantavoClientConnectionSetting(connectionSetting);

            if (!newSetting.UseSecuredConnection)
            {
                newSetting.UseSecuredConnection = true;
                newSetting.UseClientCredentialTypeWindows = true;
            }
            else if (newSetting.UseClientCredentialTypeWindows)
            {
                newSetting.UseClientCredentialTypeWindows = false;
            }
            else
            {
                newSetting.UseSecuredConnection = false;
            }

            LantavoTracer.TraceWarning($@"Now changing UseSecuredConnection from {connectionSetting.UseSecuredConnection} to {newSetting.UseSecuredConnection} and UseClientCredentialTypeWindows from {connectionSetting.UseClientCredentialTypeWindows} to {newSetting.UseClientCredentialTypeWindows} and retry.");

            // The new setting is stored and backed up so the next log-on builds its channel from
            // it.
            _clientSettingController.ClientSetting.UpdateConnectionSetting(newSetting);
            _clientSettingController.BackupClientSetting();
        }

        /// <summary>
        /// The guard makes the call a no-op while logged on, while another operation is pending or
        /// without a setting. The background path traces exceptions and returns null at once; the
        /// synchronous path clears the flag and lets exceptions through.
        /// </summary>
        private IEnumerable<LantavoClaim> DoLogOn(bool inNewThread)
        {
            LantavoTracer.TraceInfo(@"LantavoConnectionController DoLogOn");

            IEnumerable<LantavoClaim> claims = null;
            // Captured once so the guard and the log-on both use the same setting even if the
            // active setting changes meanwhile.
            ILantavoClientConnectionSettingReadOnly connectionSetting = ConnectionSetting;
            if (!IsLoggedOn && !_pendingOperation && connectionSetting != null)
            {
                _pendingOperation = true;

                //Check whether in new thread or not
                if (inNewThread)
                {
                    LantavoTaskExtensions.WaitNot(Task.Run(() =>
                    {
                        try
                        {
                            DoLogOnSync(connectionSetting, true);
                        }
                        catch (Exception ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                        finally
                        {
                            _pendingOperation = false;
                        }
                    }), nameof(LantavoConnectionController<TSetting>) + @"." + nameof(DoLogOn));
                }
                else
                {
                    try
                    {
                        claims = DoLogOnSync(connectionSetting, false);
                    }
                    finally
                    {
                        _pendingOperation = false;
                    }
                }
            }

            return claims;
        }

        /// <summary>
        /// Applies the setting, wakes the server, opens the channel, logs on, then validates the
        /// version claim. Closed-channel, concurrent-log-on and invalid-operation errors are turned
        /// into a LogOnFailed event; other exceptions leave the method.
        /// </summary>
        private IEnumerable<LantavoClaim> DoLogOnSync(ILantavoClientConnectionSettingReadOnly connectionSetting, bool inNewThread)
        {
            LantavoTracer.TraceInfo(@"LantavoConnectionController DoLogOnSync");

            IEnumerable<LantavoClaim> claimsToReturn = null;

            //Update channel parameters via connection setting
            if (!CommunicationContext.UpdateCommunicationLayerViaExistingChannelBuilderAndNewSetting(connectionSetting, ClientId, false)) //Changing client id to re-create the base address for the primary channel operation
            {
                // The failed update is only traced; the log-on attempt continues with the previous
                // communication layer.
                LantavoTracer.TraceThisCannotHappen("The CommunicationLayer could not be updated via the current connection setting.");
            }

            // Sent before opening so a server asleep can be woken ahead of the connection attempt;
            // it returns silently when offline or without a manager.
            TrySendWakeOnLanPacket(connectionSetting);
            OpenConnection(connectionSetting, inNewThread);

            if (_connectionFailed)
            {
                LantavoTracer.TraceInfo(@"Connection failed.");
            }
            else
            {
                Exception exception = null;

                try
                {
                    //Try to log on to service
                    claimsToReturn = CommunicationContext.ExecuteNoCatch(service => service.ServiceLogOn(ClientId, ClientType), @"service.ServiceLogOn(ClientId, ClientType)", nameof(DoLogOnSync));

                    LantavoClaim clientVersion = claimsToReturn.FirstOrDefault(c => c.ClaimType.Equals(LantavoClaim.VersionClaimType, StringComparison.OrdinalIgnoreCase));
                    if (clientVersion != null)
                    {
                        Version serverAssemblyVersion = new Version((string) clientVersion.Resource);
                        LantavoTracer.TraceInfo(@"The server assembly version for the login attempt is {0}", serverAssemblyVersion);
                        LantavoTracer.TraceInfo(@"The own assembly version for the login attempt is {0}", ProgramVersion.Version);
                        _versionMismatch = new LantavoVersionMismatch(serverAssemblyVersion, ProgramVersion.Version);
                        if (_versionMismatch.HasMismatch)
                        {
                            LantavoTracer.TraceWarning(@"The server (V: {0}) and client (V: {1}) do not match. The connection will be closed.", serverAssemblyVersion, ProgramVersion.Version);
                        }
                    }
                    else
                    {
                        _versionMismatch = null;
                        LantavoTracer.TraceError(@"The server did not send a version information claim. The connection will be closed.");
                    }

                    // Logged on only with a claim and no mismatch. Example: a missing claim leaves
                    // _versionMismatch null and yields false.
                    bool isLoggedOn = _versionMismatch != null && !_versionMismatch.HasMismatch;
                    ExecuteActionDispatchedIfNecessary(inNewThread, () =>
                    {
                        IsLoggedOn = isLoggedOn;
                    });

                    if (isLoggedOn)
                    {
                        // The reconnect loop later switches to working offline only while the
                        // current setting equals the controller's
                        // ConnectionSettingForWorkingOffline.
                        _clientSettingController.UpdateConnectionSettingForWorkingOffline(connectionSetting);
                    }
                }
                catch (CommunicationException ex)
                {
                    exception = ex;
                }
                catch (LantavoConcurrentLogOnException ex)
                {
                    exception = ex;
                }
                catch (InvalidOperationException ex)
                {
                    exception = ex;
                }

                if (exception != null)
                {
                    // The message is compared exactly; a shutdown-message failure leaves the
                    // status text alone but still counts as a failed log-on.
                    if (exception.Message != @"Operation failed because of server shutdown.")
                    {
                        ExecuteActionDispatchedIfNecessary(inNewThread, () =>
                        {
                            ServerStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_DefaultLogOnException_Format", null);
                        });
                    }

                    _connectionFailed = true;
                    LantavoTracer.TraceInfo(@"LogOn failed with exception: {0}.", exception.MessageAndType());
                    OnLogOnFailed();
                }
                else if (!IsLoggedOn)
                {
                    LantavoTracer.TraceInfo(@"LogOn failed.");

                    ILantavoCommunicationObject communicationObject = CommunicationContext.CommunicationChannel;
                    if (communicationObject != null && communicationObject.State != CommunicationState.Closed)
                    {
                        if (claimsToReturn != null)
                        {
                            CommunicationContext.ExecuteNoCatch(service => service.ServiceLogOff(), @"service.ServiceLogOff()", nameof(DoLogOnSync));
                        }

                        LantavoTracer.TraceInfo(@"Closed the connection due to non matching version information.");
                        // Close applies to an open channel and Abort to a faulted one; a channel
                        // in any other state is left as it is.
                        if (communicationObject.State == CommunicationState.Opened)
                        {
                            communicationObject.Close();
                        }
                        else if (communicationObject.State == CommunicationState.Faulted)
                        {
                            communicationObject.Abort();
                        }
                    }

                    _connectionFailed = true;
                    OnLogOnFailed();
                }
                else
                {
                    LantavoTracer.TraceInfo(@"LogOn succeeded.");
                    OnLogOnSuccessful(new LantavoLogOnSuccessfulEventArgs(claimsToReturn));
                    LantavoTracer.TraceInfo(@"LogOnSuccessful event fired.");
                }
            }

            // Cleared here as well as in DoLogOn, so the background path is unblocked once this
            // method returns normally.
            _pendingOperation = false;

            return claimsToReturn;
        }

        private void DoLogOff(bool inNewThread)
        {
            // A no-op when not logged on or while an operation is pending.
            if (IsLoggedOn && !_pendingOperation)
            {
                _pendingOperation = true;

                if (inNewThread)
                {
                    // Unlike the log-on path, the background task has no try/catch of its own;
                    // DoLogOffSync handles only its listed exception types.
                    LantavoTaskExtensions.WaitNot(Task.Run(() =>
                    {
                        DoLogOffSync(true);
                    }), nameof(LantavoConnectionController<TSetting>) + @"." + nameof(DoLogOff));
                }
                else
                {
                    DoLogOffSync(false);
                }
            }
        }

        /// <summary>
        /// Always closes or aborts the channel and clears IsLoggedOn, even when the service call
        /// failed; the failure only changes the status text and which event is raised.
        /// </summary>
        private void DoLogOffSync(bool inNewThread)
        {
            Exception exception = null;

            try
            {
                //Log off via call to service
                CommunicationContext.ExecuteNoCatch(service => service.ServiceLogOff(), @"service.ServiceLogOff()", nameof(DoLogOffSync));
            }
            catch (CommunicationException ex)
            {
                exception = ex;
            }
            catch (TimeoutException ex)
            {
                exception = ex;
            }

            // Errors while closing are traced and do not count as a log-off failure.
            try
            {
                //Close connection to service
                ILantavoCommunicationObject communicationObject = CommunicationContext.CommunicationChannel;
                if (communicationObject != null)
                {
                    if (communicationObject.State == CommunicationState.Opened)
                    {
                        communicationObject.Close();
                    }
                    else if (communicationObject.State == CommunicationState.Faulted)
                    {
                        communicationObject.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            ExecuteActionDispatchedIfNecessary(inNewThread, () =>
            {
                IsLoggedOn = false;
            });


            if (exception != null)
            {
                LantavoTracer.TraceException(@"LogOff failed with exception: {0}.", exception.MessageAndType());
                ExecuteActionDispatchedIfNecessary(inNewThread, () =>
                {
                    ServerStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_DefaultLogOffException_Format", null);
                });
                OnLogOffFailed();
            }
            else
            {
                LantavoTracer.TraceInfo(@"LogOff succeeded.");
                OnLogOffSuccessful();
            }

            _pendingOperation = false;
        }

        /// <summary>
        /// Logged on: asks the service for its status strings and joins them with spaces, for
        /// example ["Running", "3 jobs"] becomes "Running 3 jobs", and a null result gives an empty
        /// string. Otherwise it picks the same texts as the closed-channel handler.
        /// </summary>
        private async Task UpdateServerStatusViaExecutionHelperAsync()
        {
            //Determine new server status
            Tuple<string, object[]> serverStatusTextTuple;

            if (IsLoggedOn)
            {
                IEnumerable<string> serverStatusEnumerable = await CommunicationContext.ExecuteAsync(service => service.ServiceGetStatus(), @"service.ServiceGetStatus()", nameof(UpdateServerStatusViaExecutionHelperAsync)).ConfigureAwait(false) ?? Array.Empty<string>();
                string serverStatus = string.Join(@" ", serverStatusEnumerable);
                serverStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_LoggedOn_Format", new object[] { serverStatus });
            }
            else if (_versionMismatch != null && _versionMismatch.ServerNewer)
            {
                serverStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_ServerNewer_Format", new object[] { _versionMismatch.ServerVersion });
            }
            else if (_versionMismatch != null && _versionMismatch.ClientNewer)
            {
                serverStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_ClientNewer_Format", new object[] { _versionMismatch.ClientVersion });
            }
            else
            {
                serverStatusTextTuple = new Tuple<string, object[]>(@"ServerStatus_Disconnected_Format", null);
            }

            // ConfigureAwait(false) may resume off the UI thread, which is why the assignment goes
            // through the dispatcher.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() => ServerStatusTextTuple = serverStatusTextTuple).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs only when connection values changed while logged on: preview callbacks are awaited,
        /// then a synchronous log-off. Example: logged on with unchanged values does nothing;
        /// logged off always starts the reconnect timer.
        /// </summary>
        private async void HandleConnectionSettingUpdated(ILantavoClientConnectionSettingReadOnly connectionSetting, bool connectionValuesChanged)
        {
            if (IsLoggedOn)
            {
                if (connectionValuesChanged)
                {
                    //Initiate Preview LogOff callbacks (graceful fallback prior to disconnect)
                    foreach (Func<Task> previewLogOffCallback in _previewLogOffCallbacks)
                    {
                        // ConfigureAwait(true) resumes on the captured context, so LogOff and the
                        // IsLoggedOn check run there.
                        await previewLogOffCallback().ConfigureAwait(true);
                    }

                    LogOff(); //Force logoff since running connection may use old settings
                }
            }

            // Checked again after LogOff, so a successful forced log-off goes straight on to
            // reconnecting with the new setting.
            if (!IsLoggedOn)
            {
                StartReconnectTimer(connectionSetting); //Try reconnect with updated settings
            }
        }

        private Task ReconnectTimerDoWorkAsync(CancellationToken cancellationToken)
        {
            // Raised on every tick so the UI can refresh the attempt counter.
            OnPropertyChanged(nameof(ConnectionAttemptCounter));

            if (!IsLoggedOn
                && !_pendingOperation
                && Interlocked.CompareExchange(ref _externalInitializationCounter, 0, 0) == 0)
            {
                ILantavoClientConnectionSettingReadOnly settingCurrent = ConnectionSetting;
                // A negative maximum disables the switch to working offline.
                long maximumClientReconnectIterationBeforeWorkingOffline = _clientSettingController.MaximumReconnectIterationNumberBeforeWorkingOffline;

                // Example: with a maximum of 10, iteration 11 switches to offline if the current
                // setting is online and equals the offline fallback; the offset then becomes 11,
                // so the visible counter restarts at 0.
                if (_reconnectTimer.IterationNumber > maximumClientReconnectIterationBeforeWorkingOffline 
                    && maximumClientReconnectIterationBeforeWorkingOffline >= 0 
                    && settingCurrent != null 
                    && !settingCurrent.WorkingOffline 
                    && settingCurrent.Equals(_clientSettingController.ConnectionSettingForWorkingOffline)
                    )
                {
                    _clientSettingController.ClientSetting.SetConnectionSettingWorkingOffline(settingCurrent.DisplayName, true);
                    LantavoTracer.TraceInfo(@"Switched to working offline at reconnect attempt #{0}.", _reconnectTimer.IterationNumber);
                    _offsetConnectionAttemptCounter = _reconnectTimer.IterationNumber;
                }

                //Try to logon again
                LogOn();
            }

            // Stops the timer once logged on, whether this tick or another path logged on.
            if (IsLoggedOn)
            {
                _reconnectTimer.Stop();
                _offsetConnectionAttemptCounter = 0;
            }

            // The tick's work is synchronous, so an already completed task is returned.
            return LantavoTaskExtensions.CreateCompletedTask();
        }

        #region Implementation of ILantavoServiceCallback
        /// <summary>
        /// Marks the shutdown, then logs off synchronously with dispatcher marshalling; it does not
        /// check IsLoggedOn or _pendingOperation first. ServerShutdownPending is raised only after
        /// the log-off finishes.
        /// </summary>
        public void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason)
        {
            LantavoTracer.TraceWarning("Received information about an upcoming server shutdown due to {0}.", reason);
            _shutdownPending = true;
            DoLogOffSync(true);
            LantavoNewToolsPortable.Raise(ServerShutdownPending, this, EventArgs.Empty);
        }
        #endregion

        #region Implementation of IDisposable
        /// <summary>
        /// Also read by the closed and faulted handlers, which return early once it is set.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Only stops and disposes the reconnect timer; repeated calls return early.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                if (_reconnectTimer != null)
                {
                    _reconnectTimer.Stop();
                    _reconnectTimer.Dispose();
                }
            }
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
