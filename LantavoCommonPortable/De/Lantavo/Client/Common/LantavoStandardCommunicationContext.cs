/*
 * Holds the current service proxy and its communication object, runs calls against that proxy with
 * uniform handling of WCF exceptions, and swaps both when a new connection setting is applied
 * through the channel builder. Callbacks for Closing, Closed, Opened and Faulted are kept in lists
 * and re-attached to every channel installed later, so subscribers survive reconnects. Every
 * Execute variant throws until a non-null service has been installed. Offline-server file and
 * setting operations are forwarded to the offline manager, and changes of ServerType,
 * CommunicationChannel and CommunicationLayer raise PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    public class LantavoStandardCommunicationContext : ILantavoCommunicationContext, ILantavoCommunicationContextBase<ILantavoService, ILantavoServiceCallback>, INotifyPropertyChanged, IDisposable
    {
        private readonly ILantavoClientOfflineServerManager _offlineServerManager;
        private readonly ILantavoChannelBuilder _channelBuilder;
        /// <summary>
        /// Kept so each handler can be moved to the next channel; nothing in this class removes
        /// entries, and a delegate registered twice is kept twice.
        /// </summary>
        private readonly IList<EventHandler> _closingCallbacks;
        private readonly IList<EventHandler> _closedCallbacks;
        private readonly IList<EventHandler> _openedCallbacks;
        private readonly IList<EventHandler> _faultedCallbacks;
        /// <summary>
        /// True only while CommunicationLayer is non-null; UpdateCommunicationService clears it
        /// during a swap.
        /// </summary>
        private bool _initializedCommunicationLayer;
        private LantavoServerType _serverType;
        private bool _disposed;

        public LantavoServerType ServerType
        {
            get { return _serverType; }
            private set
            {
                // Raises PropertyChanged only when the value actually changes.
                if (_serverType != value)
                {
                    _serverType = value;
                    OnPropertyChanged(nameof(ServerType));
                }
            }
        }

        /// <summary>
        /// Null until a service is installed, and null again after an update with a null setting or
        /// a failed build.
        /// </summary>
        public ILantavoService CommunicationLayer { get; private set; }

        public ILantavoCommunicationObject CommunicationChannel { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public LantavoStandardCommunicationContext(ILantavoClientOfflineServerManager offlineServerManager, ILantavoChannelBuilder channelBuilder)
        {
            Console.WriteLine($"Creating LantavoStandardCommunicationContext with channelBuilder {channelBuilder?.GetType()} {channelBuilder}");
            // Both dependencies may be null; every use below goes through a null check or a
            // null-conditional call.
            _offlineServerManager = offlineServerManager;
            _channelBuilder = channelBuilder;
            _closingCallbacks = new List<EventHandler>();
            _closedCallbacks = new List<EventHandler>();
            _faultedCallbacks = new List<EventHandler>();
            _openedCallbacks = new List<EventHandler>();
            // Goes through the setter, so PropertyChanged fires here only if the field's default
            // differs from None.
            ServerType = LantavoServerType.None;
            // Both properties are still null here, so this only leaves the initialized flag false;
            // Execute calls throw until a later update installs a service.
            UpdateCommunicationService(null, null);
        }

        public void Execute(Action<ILantavoService> method, string methodName, [CallerMemberName] string callerName = null)
        {
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            // Passing true means a CommunicationException that is not a service fault is traced
            // and swallowed, so the call returns as if it had succeeded.
            DoExecute(method, true, methodName, callerName);
        }

        public void ExecuteNoCatch(Action<ILantavoService> method, string methodName, [CallerMemberName] string callerName = null)
        {
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            // With false, every CommunicationException propagates to the caller.
            DoExecute(method, false, methodName, callerName);
        }

        public TReturnType Execute<TReturnType>(Func<ILantavoService, TReturnType> method, string methodName, [CallerMemberName] string callerName = null)
        {
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            // On a swallowed CommunicationException the caller gets default(TReturnType), for
            // example null for a reference type or 0 for an int.
            return DoExecute(method, true, methodName, callerName);
        }

        public TReturnType ExecuteNoCatch<TReturnType>(Func<ILantavoService, TReturnType> method, string methodName, [CallerMemberName] string callerName = null)
        {
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            return DoExecute(method, false, methodName, callerName);
        }

        public Task ExecuteAsync(Action<ILantavoService> method, string methodName, [CallerMemberName] string callerName = null)
        {
            // Validation runs synchronously, so these exceptions are thrown by ExecuteAsync itself
            // rather than stored in the returned task.
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            // CommunicationLayer is read when the pooled task runs, not now, so method receives
            // whatever layer is current at that moment.
            return Task.Run(() => DoExecute(method, true, methodName, callerName));
        }

        public Task ExecuteNoCatchAsync(Action<ILantavoService> method, string methodName, [CallerMemberName] string callerName = null)
        {
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            // A CommunicationException here ends up as the faulted state of the returned task
            // rather than being thrown by this call.
            return Task.Run(() => DoExecute(method, false, methodName, callerName));
        }

        public Task<TReturnType> ExecuteAsync<TReturnType>(Func<ILantavoService, TReturnType> method, string methodName, [CallerMemberName] string callerName = null)
        {
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            // The generic overload goes through Task.Run with a result, so the task's result is
            // DoExecute's return value.
            return Task.Run(() => DoExecute(method, true, methodName, callerName));
        }

        public Task<TReturnType> ExecuteNoCatchAsync<TReturnType>(Func<ILantavoService, TReturnType> method, string methodName, [CallerMemberName] string callerName = null)
        {
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            return Task.Run(() => DoExecute(method, false, methodName, callerName));
        }

        public bool UpdateCommunicationLayerViaExistingChannelBuilderAndNewSetting(ILantavoClientConnectionSettingReadOnly setting, Guid clientId, bool pretendUpdate)
        {
            // The builder is called even when pretendUpdate is true, so a pretend update still
            // builds a channel and reports whether that worked; the built channel is then not
            // installed.
            ILantavoChannelBuilder builder = _channelBuilder;
            (ILantavoCommunicationObject channel, ILantavoService service) = builder == null
                ? ((ILantavoCommunicationObject)null, (ILantavoService)null)
                : builder.BuildChannelWithSetting(setting, clientId);

            if (!pretendUpdate)
            {
                // A null setting is treated like an online one, so ServerType becomes None and the
                // offline server is stopped below.
                bool workingOffline = setting != null && setting.WorkingOffline;
                // Set before the offline server is started, which receives the new value.
                ServerType = GetServerType(setting);
                if (workingOffline)
                {
                    // Started before the new service is installed, while the stop below happens
                    // only after installation.
                    _offlineServerManager?.StartOfflineServer(ServerType);
                }
                UpdateCommunicationService(channel, service);
                LantavoTracer.TraceInfo("The communication layer was updated with a {0} service for connection type {1} and server type {2}.",
                    service == null ? "null" : "new",
                    setting != null ? setting.ClientConnectionType : LantavoClientConnectionType.None,
                    ServerType);
                if (!workingOffline)
                {
                    _offlineServerManager?.StopOfflineServer();
                }
            }
            // The return value reports only whether a service was built, in pretend mode as well.
            return service != null;
        }

        public void RegisterClosingCallback(Action<object, EventArgs> callbackDelegate)
        {
            // The wrapper is created once and stored, so the same instance can later be detached
            // with -= when the channel changes.
            var handler = new EventHandler(callbackDelegate.Invoke);
            _closingCallbacks.Add(handler);
            ILantavoCommunicationObject channel = CommunicationChannel;
            if (channel != null)
            {
                // Attached at once to the current channel; later channels receive it through
                // RegisterCallbacksToClientChannel.
                channel.Closing += handler;
            }
        }

        public void RegisterClosedCallback(Action<object, EventArgs> callbackDelegate)
        {
            var handler = new EventHandler(callbackDelegate.Invoke);
            _closedCallbacks.Add(handler);
            ILantavoCommunicationObject channel = CommunicationChannel;
            if (channel != null)
            {
                channel.Closed += handler;
            }
        }

        public void RegisterOpenedCallback(Action<object, EventArgs> callbackDelegate)
        {
            var handler = new EventHandler(callbackDelegate.Invoke);
            _openedCallbacks.Add(handler);
            ILantavoCommunicationObject channel = CommunicationChannel;
            if (channel != null)
            {
                channel.Opened += handler;
            }
        }

        public void RegisterFaultedCallback(Action<object, EventArgs> callbackDelegate)
        {
            var handler = new EventHandler(callbackDelegate.Invoke);
            _faultedCallbacks.Add(handler);
            ILantavoCommunicationObject channel = CommunicationChannel;
            if (channel != null)
            {
                channel.Faulted += handler;
            }
        }

        public ILantavoClientConnectionSettingReadOnly ReadConnectionSettingForWorkingOffline()
        {
            return _offlineServerManager?.ReadConnectionSettingForWorkingOffline();
        }

        /// <summary>
        /// These forwarding members yield null when no offline manager was supplied, which callers
        /// can tell apart from a false result of the manager.
        /// </summary>
        public bool? WriteConnectionSettingForWorkingOffline(ILantavoClientConnectionSettingReadOnly connectionSetting)
        {
            return _offlineServerManager?.WriteConnectionSettingForWorkingOffline(connectionSetting);
        }

        public bool? CopyImageFile(string sourcePath, LantavoTagType tagType, bool overwrite)
        {
            return _offlineServerManager?.CopyImageFile(sourcePath, tagType, overwrite);
        }

        public bool? WriteXmlFile<T>(T item)
        {
            return _offlineServerManager?.WriteXmlFile(item);
        }

        public bool? WriteXmlFile<T>(IEnumerable<T> items)
        {
            return _offlineServerManager?.WriteXmlFile(items);
        }

        public bool? WriteXmlFiles<T>(IEnumerable<T> items) where T : ILantavoListEntry
        {
            return _offlineServerManager?.WriteXmlFiles(items);
        }

        public bool? WriteCsvFile<T>(string fileNameSuffix, IEnumerable<T> items)
        {
            return _offlineServerManager?.WriteCsvFile(fileNameSuffix, items);
        }

        /// <summary>
        /// Stops the offline server only; the channel, service and callbacks stay as they are.
        /// </summary>
        public void Cleanup()
        {
            _offlineServerManager?.StopOfflineServer();
        }

        protected void UpdateCommunicationService(ILantavoCommunicationObject channel, ILantavoService service)
        {
            // Cleared first, so Execute calls that check during the swap throw instead of
            // proceeding.
            _initializedCommunicationLayer = false;
            bool channelChanged = false;
            bool layerChanged = false;
            // Compared by reference; handlers leave the old channel before the new one is stored
            // and then attach to it, so the old channel keeps none of the registered handlers.
            if (CommunicationChannel != channel)
            {
                UnregisterCallbacksFromClientChannel();
                CommunicationChannel = channel;
                RegisterCallbacksToClientChannel();
                channelChanged = true;
            }
            if (CommunicationLayer != service)
            {
                CommunicationLayer = service;
                layerChanged = true;
            }
            // A new channel paired with a null service still leaves the context uninitialized.
            _initializedCommunicationLayer = CommunicationLayer != null;
            // Events are raised only after both properties and the flag are set, so listeners see
            // a consistent state.
            if (channelChanged)
            {
                OnPropertyChanged(nameof(CommunicationChannel));
            }
            if (layerChanged)
            {
                OnPropertyChanged(nameof(CommunicationLayer));
            }
        }

        private static LantavoServerType GetServerType(ILantavoClientConnectionSettingReadOnly setting)
        {
            // Examples: offline with display name "<Standalone: scan-only>" gives ScanOnly,
            // offline with a demo name gives Demo, any other offline name gives Offline, online
            // with a connection type other than None gives Online, and a null setting or online
            // type None gives None.
            LantavoServerType serverType = LantavoServerType.None;
            if (setting != null)
            {
                if (setting.WorkingOffline)
                {
                    // The scan-only name is compared exactly and checked before the demo names, so
                    // it wins if both would match.
                    if (setting.DisplayName == "<Standalone: scan-only>")
                    {
                        serverType = LantavoServerType.ScanOnly;
                    }
                    else if (LantavoClientConnectionSetting.IsDemoDisplayName(setting.DisplayName))
                    {
                        serverType = LantavoServerType.Demo;
                    }
                    else
                    {
                        serverType = LantavoServerType.Offline;
                    }
                }
                else if (setting.ClientConnectionType != LantavoClientConnectionType.None)
                {
                    serverType = LantavoServerType.Online;
                }
            }
            return serverType;
        }

        private void DoExecute(Action<ILantavoService> method, bool catchCommunicationException, string methodName, string callerName)
        {
            // Only CommunicationException and its subclasses are handled; other exceptions,
            // TimeoutException included, reach the caller in both modes.
            try
            {
                method(CommunicationLayer);
            }
            catch (FaultException<LantavoServiceFaultDetail> ex)
            {
                // The fault is matched by detail type name. Any name containing this text is
                // rethrown as a local LantavoConcurrentLogOnException, with the fault kept as the
                // inner exception.
                if (ex.Detail.TypeFullName.Contains("LantavoConcurrentLogOnException"))
                {
                    throw new LantavoConcurrentLogOnException(ex.Detail.Message, ex);
                }
                // Other fault details are rethrown unchanged with their original stack.
                throw;
            }
            catch (FaultException)
            {
                // This rethrow keeps service faults out of the CommunicationException clause
                // below, which they derive from and which would otherwise swallow them in catch
                // mode.
                throw;
            }
            catch (CommunicationException ex)
            {
                if (catchCommunicationException)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex, "exception calling '{0}' from '{1}'", methodName, callerName);
                    // Returning normally makes the failed call look completed to the caller; only
                    // the trace records it.
                    return;
                }
                throw;
            }
        }

        private TReturnType DoExecute<TReturnType>(Func<ILantavoService, TReturnType> method, bool catchCommunicationException, string methodName, string callerName)
        {
            // Same exception mapping as the void overload, returning default(TReturnType) where
            // that overload simply returns.
            try
            {
                return method(CommunicationLayer);
            }
            catch (FaultException<LantavoServiceFaultDetail> ex)
            {
                if (ex.Detail.TypeFullName.Contains("LantavoConcurrentLogOnException"))
                {
                    throw new LantavoConcurrentLogOnException(ex.Detail.Message, ex);
                }
                throw;
            }
            catch (FaultException)
            {
                throw;
            }
            catch (CommunicationException ex)
            {
                if (catchCommunicationException)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex, "exception calling '{0}' from '{1}'", methodName, callerName);
                    return default(TReturnType);
                }
                throw;
            }
        }

        private void RegisterCallbacksToClientChannel()
        {
            // Attaches every stored handler to the newly set channel; a null channel gets none.
            ILantavoCommunicationObject channel = CommunicationChannel;
            if (channel != null)
            {
                foreach (EventHandler handler in _closingCallbacks)
                {
                    channel.Closing += handler;
                }
                foreach (EventHandler handler in _closedCallbacks)
                {
                    channel.Closed += handler;
                }
                foreach (EventHandler handler in _openedCallbacks)
                {
                    channel.Opened += handler;
                }
                foreach (EventHandler handler in _faultedCallbacks)
                {
                    channel.Faulted += handler;
                }
            }
        }

        private void UnregisterCallbacksFromClientChannel()
        {
            // Must run while CommunicationChannel still holds the old channel, which is why
            // UpdateCommunicationService calls it before the assignment.
            ILantavoCommunicationObject channel = CommunicationChannel;
            if (channel != null)
            {
                foreach (EventHandler handler in _closingCallbacks)
                {
                    channel.Closing -= handler;
                }
                foreach (EventHandler handler in _closedCallbacks)
                {
                    channel.Closed -= handler;
                }
                foreach (EventHandler handler in _openedCallbacks)
                {
                    channel.Opened -= handler;
                }
                foreach (EventHandler handler in _faultedCallbacks)
                {
                    channel.Faulted -= handler;
                }
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Both overloads raise through LantavoNewToolsPortable.Raise with this context as
            // sender.
            LantavoNewToolsPortable.Raise(PropertyChanged, this, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only detaches the stored handlers from the current channel; the channel, service,
        /// builder and offline manager are not disposed here, and repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    UnregisterCallbacksFromClientChannel();
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            // Calls the virtual overload, so a subclass override of Dispose(bool) takes part.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
