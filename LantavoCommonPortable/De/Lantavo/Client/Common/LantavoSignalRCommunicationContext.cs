/*
 * Holds the service proxy and channel that client code calls through, and sends each call through
 * Execute-style wrappers that refuse to run until a non-null service has been installed.
 * UpdateCommunicationLayerViaExistingChannelBuilderAndNewSetting asks the channel builder for a
 * channel and service pair, derives the server type from the setting, starts or stops the offline
 * server around the swap, and passes the pair to UpdateCommunicationService. Callbacks registered
 * for Closing, Closed, Opened and Faulted are kept in lists so they can be moved from the old
 * channel to each new one. DoExecute turns a concurrent-logon fault into a local exception,
 * rethrows other faults, and either logs or rethrows communication failures. File and setting
 * operations for working offline are handed on to the offline server manager.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Service.InterfacePortable;

namespace De.Lantavo.Client.Common
{
    public class LantavoSignalRCommunicationContext : ILantavoCommunicationContext
    {
        private readonly ILantavoClientOfflineServerManager _offlineServerManager;
        private readonly ILantavoChannelBuilder _channelBuilder;
        /// <summary>
        /// These lists hold the exact EventHandler instances that were subscribed, which is what
        /// lets the -= calls find them again when callbacks move from an old channel to a new one.
        /// </summary>
        private readonly IList<EventHandler> _closingCallbacks;
        private readonly IList<EventHandler> _closedCallbacks;
        private readonly IList<EventHandler> _openedCallbacks;
        private readonly IList<EventHandler> _faultedCallbacks;
        /// <summary>
        /// True only while CommunicationLayer is non-null; every Execute variant checks it first
        /// and throws InvalidOperationException otherwise.
        /// </summary>
        private bool _initializedCommunicationLayer;
        private LantavoServerType _serverType;
        private bool _disposed;

        public LantavoServerType ServerType
        {
            get { return _serverType; }
            // PropertyChanged is raised only on a real change, so assigning the current value
            // again notifies nobody.
            private set
            {
                if (_serverType != value)
                {
                    _serverType = value;
                    OnPropertyChanged(nameof(ServerType));
                }
            }
        }

        public ILantavoService CommunicationLayer { get; private set; }

        public ILantavoCommunicationObject CommunicationChannel { get; private set; }

        public LantavoSignalRCommunicationContext(ILantavoClientOfflineServerManager offlineServerManager, ILantavoChannelBuilder channelBuilder)
        {
            _offlineServerManager = offlineServerManager;
            _channelBuilder = channelBuilder;
            _closingCallbacks = new List<EventHandler>();
            _closedCallbacks = new List<EventHandler>();
            _faultedCallbacks = new List<EventHandler>();
            _openedCallbacks = new List<EventHandler>();
            ServerType = LantavoServerType.None;

            // Both arguments are null and CommunicationChannel starts null, so no callbacks move
            // and the flag stays false; every Execute call throws until an update installs a
            // non-null service.
            UpdateCommunicationService(null, null);
        }

        /// <summary>
        /// Runs method against CommunicationLayer on the calling thread; a communication failure is
        /// traced with methodName and callerName and swallowed, while server faults still
        /// propagate.
        /// </summary>
        public void Execute(Action<ILantavoService> method, string methodName, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
        {
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method is null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            DoExecute(method, true, methodName, callerName);
        }

        /// <summary>
        /// Same as Execute, but a communication failure propagates to the caller instead of being
        /// traced.
        /// </summary>
        public void ExecuteNoCatch(Action<ILantavoService> method, string methodName, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
        {
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method is null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            DoExecute(method, false, methodName, callerName);
        }

        /// <summary>
        /// A swallowed communication failure makes this return default(TReturnType), for example
        /// null for a reference type, 0 for int or false for bool.
        /// </summary>
        public TReturnType Execute<TReturnType>(Func<ILantavoService, TReturnType> method, string methodName, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
        {
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method is null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            return DoExecute(method, true, methodName, callerName);
        }

        public TReturnType ExecuteNoCatch<TReturnType>(Func<ILantavoService, TReturnType> method, string methodName, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
        {
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method is null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            return DoExecute(method, false, methodName, callerName);
        }

        /// <summary>
        /// The initialisation and null checks run synchronously, so those errors are thrown
        /// straight to the caller rather than stored in the returned task; only DoExecute runs on
        /// the thread pool.
        /// </summary>
        public Task ExecuteAsync(Action<ILantavoService> method, string methodName, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
        {
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method is null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            return Task.Run(() =>
            {
                DoExecute(method, true, methodName, callerName);
            });
        }

        /// <summary>
        /// Communication failures fault the returned task instead of being swallowed.
        /// </summary>
        public Task ExecuteNoCatchAsync(Action<ILantavoService> method, string methodName, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
        {
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method is null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            return Task.Run(() =>
            {
                DoExecute(method, false, methodName, callerName);
            });
        }

        /// <summary>
        /// A swallowed communication failure completes the task with default(TReturnType) rather
        /// than faulting it.
        /// </summary>
        public Task<TReturnType> ExecuteAsync<TReturnType>(Func<ILantavoService, TReturnType> method, string methodName, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
        {
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method is null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            return Task.Run(() =>
            {
                return DoExecute(method, true, methodName, callerName);
            });
        }

        public Task<TReturnType> ExecuteNoCatchAsync<TReturnType>(Func<ILantavoService, TReturnType> method, string methodName, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
        {
            if (!_initializedCommunicationLayer)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (method is null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            return Task.Run(() =>
            {
                return DoExecute(method, false, methodName, callerName);
            });
        }

        /// <summary>
        /// Returns whether the builder produced a service; with pretendUpdate true the built pair
        /// is thrown away and the context is left unchanged, so the result only tests whether the
        /// setting yields a service.
        /// </summary>
        public bool UpdateCommunicationLayerViaExistingChannelBuilderAndNewSetting(ILantavoClientConnectionSettingReadOnly setting, Guid clientId, bool pretendUpdate)
        {
            // The process ends at once when the injected builder is the standard one rather than a
            // SignalR builder.
            if(_channelBuilder is LantavoStandardChannelBuilder)
            {
                Console.WriteLine($"LantavoSignalRCommunicationContext needs a LantavoSignalRChannelBuilder to work");
                Environment.Exit(321);
            }
            // A null builder gives (null, null); the update then clears the service and the method
            // returns false.
            var (channel, service) = _channelBuilder?.BuildChannelWithSetting(setting, clientId) ?? (null, null);

            if (!pretendUpdate)
            {
                // A null setting counts as online.
                var workingOffline = setting?.WorkingOffline ?? false;
                ServerType = GetServerType(setting);
                // The offline server is started for the derived ServerType before the new service
                // is installed, and for online settings it is stopped only after the swap.
                if (workingOffline)
                {
                    _offlineServerManager?.StartOfflineServer(ServerType);
                }

                UpdateCommunicationService(channel, service);
                // The trace says "null" when no service was built and falls back to Local when the
                // setting is null.
                LantavoTracer.TraceInfo("The communication layer was updated with a {0} service for connection type {1} and server type {2}.",
                    service == null ? "null" : "new", setting?.ClientConnectionType ?? LantavoClientConnectionType.Local, ServerType);

                if (!workingOffline)
                {
                    _offlineServerManager?.StopOfflineServer();
                }
            }

            return service != null;
        }


        /// <summary>
        /// Each registration wraps the delegate in a new EventHandler, so registering the same
        /// delegate twice adds two handlers and both fire.
        /// </summary>
        public void RegisterClosingCallback(Action<object, EventArgs> callbackDelegate)
        {
            var callback = new EventHandler(callbackDelegate.Invoke);
            _closingCallbacks.Add(callback);
            // With no channel yet, the handler is only stored and is attached when
            // UpdateCommunicationService installs a channel.
            var client = CommunicationChannel;
            if (client != null)
            {
                client.Closing += callback;
            }
        }

        public void RegisterClosedCallback(Action<object, EventArgs> callbackDelegate)
        {
            var callback = new EventHandler(callbackDelegate.Invoke);
            _closedCallbacks.Add(callback);
            var client = CommunicationChannel;
            if (client != null)
            {
                client.Closed += callback;
            }
        }

        public void RegisterOpenedCallback(Action<object, EventArgs> callbackDelegate)
        {
            var callback = new EventHandler(callbackDelegate.Invoke);
            _openedCallbacks.Add(callback);
            var client = CommunicationChannel;
            if (client != null)
            {
                client.Opened += callback;
            }
        }

        public void RegisterFaultedCallback(Action<object, EventArgs> callbackDelegate)
        {
            var callback = new EventHandler(callbackDelegate.Invoke);
            _faultedCallbacks.Add(callback);
            var client = CommunicationChannel;
            if (client != null)
            {
                client.Faulted += callback;
            }
        }

        /// <summary>
        /// These offline-storage members forward to the offline server manager and return null when
        /// no manager was supplied.
        /// </summary>
        public ILantavoClientConnectionSettingReadOnly ReadConnectionSettingForWorkingOffline()
        {
            return _offlineServerManager?.ReadConnectionSettingForWorkingOffline();
        }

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
        /// Only stops the offline server; the channel, service and registered callbacks stay in
        /// place.
        /// </summary>
        public void Cleanup()
        {
            _offlineServerManager?.StopOfflineServer();
        }

        #region Non public methods

        protected void UpdateCommunicationService(ILantavoCommunicationObject channel, ILantavoService service)
        {
            // The flag stays cleared during the swap and is set again only if the resulting
            // service is non-null.
            _initializedCommunicationLayer = false;
            var updatedChannel = false;
            var updatedService = false;

            // Compared by reference: passing the current channel again leaves callbacks alone,
            // while a different one, including null, first detaches all stored callbacks from the
            // old channel and then attaches them to the new one, so no handler stays on a
            // discarded channel.
            if (CommunicationChannel != channel)
            {
                UnregisterCallbacksFromClientChannel();
                CommunicationChannel = channel;
                RegisterCallbacksToClientChannel();
                updatedChannel = true;
            }

            if (CommunicationLayer != service)
            {
                CommunicationLayer = service;
                updatedService = true;
            }

            _initializedCommunicationLayer = CommunicationLayer != null;
            // Notifications are raised only after both properties and the flag hold their new
            // values, so listeners see a consistent state.
            if (updatedChannel)
            {
                OnPropertyChanged(nameof(CommunicationChannel));
            }

            if (updatedService)
            {
                OnPropertyChanged(nameof(CommunicationLayer));
            }
        }

        /// <summary>
        /// Examples: a null setting gives None; WorkingOffline with display name "&lt;Standalone:
        /// scan-only&gt;" gives OfflineScanner; WorkingOffline with a demo name gives OfflineDemo,
        /// with any other name OfflinePatient; online with a connection type other than Local gives
        /// Online, and online Local gives None.
        /// </summary>
        private static LantavoServerType GetServerType(ILantavoClientConnectionSettingReadOnly setting)
        {
            var serverType = LantavoServerType.None;
            if (setting != null)
            {
                if (setting.WorkingOffline)
                {
                    if (setting.DisplayName == "<Standalone: scan-only>")
                    {
                        serverType = LantavoServerType.OfflineScanner;
                    }
                    else if (LantavoClientConnectionSetting.IsDemoDisplayName(setting.DisplayName))
                    {
                        serverType = LantavoServerType.OfflineDemo;
                    }
                    else
                    {
                        serverType = LantavoServerType.OfflinePatient;
                    }
                }
                else if (setting.ClientConnectionType != LantavoClientConnectionType.Local)
                {
                    serverType = LantavoServerType.Online;
                }
            }

            return serverType;
        }

        // WCF serialization does only handle things correctly, if the exception details are thrown from the server side as a FaultException<LantavoServiceFaultDetail>:
        // - it preserves type information (= LantavoServiceFaultDetail)
        // - it does include our meaningful messages.
        // For some other exceptions (e.g. SQLException) the FaultException<LantavoServiceFaultDetail> can be empty. In this case we use the FaultException instead, because it at least preserves the type information.
        private void DoExecute(Action<ILantavoService> method, bool catchCommunicationException, string methodName, string callerName)
        {
            try
            {
                method(CommunicationLayer);
            }
            catch (System.ServiceModel.FaultException<LantavoServiceFaultDetail> fe)
            {
                // The server-side type is matched by substring of its full name; a match becomes a
                // local LantavoConcurrentLogOnException carrying the server's message with the
                // fault as inner exception, and any other detailed fault is rethrown unchanged.
                if (fe.Detail.TypeFullName.Contains("LantavoConcurrentLogOnException"))
                {
                    // The client should deal with this by trying again.
                    throw new LantavoConcurrentLogOnException(fe.Detail.Message, fe);
                }
                else
                {
                    throw;
                }
            }
            catch (System.ServiceModel.FaultException)
            {
                // In WCF, FaultException derives from CommunicationException, so both fault
                // clauses must stay above the CommunicationException clause or server faults would
                // be swallowed whenever catchCommunicationException is true.
                throw;
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                // Only non-fault communication failures reach here; with catching on they are
                // traced and the call returns normally, so the caller cannot tell a failed void
                // call from a successful one.
                if (catchCommunicationException)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ce, "exception calling '{0}' from '{1}'", methodName, callerName);
                }
                else
                {
                    throw;
                }
            }
        }

        // WCF serialization does only handle things correctly, if the exception details are thrown from the server side as a FaultException<LantavoServiceFaultDetail>:
        // - it preserves type information (= LantavoServiceFaultDetail)
        // - it does include our meaningful messages.
        // For some other exceptions (e.g. SQLException) the FaultException<LantavoServiceFaultDetail> can be empty. In this case we use the FaultException instead, because it at least preserves the type information.
        private TReturnType DoExecute<TReturnType>(Func<ILantavoService, TReturnType> method, bool catchCommunicationException, string methodName, string callerName)
        {
            try
            {
                return method(CommunicationLayer);
            }
            catch (System.ServiceModel.FaultException<LantavoServiceFaultDetail> fe)
            {
                if (fe.Detail.TypeFullName.Contains("LantavoConcurrentLogOnException"))
                {
                    // The client should deal with this by trying again.
                    throw new LantavoConcurrentLogOnException(fe.Detail.Message, fe);
                }
                else
                {
                    throw;
                }
            }
            catch (System.ServiceModel.FaultException)
            {
                throw;
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                if (catchCommunicationException)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ce, "exception calling '{0}' from '{1}'", methodName, callerName);
                    // Example: a failed Execute<int> returns 0 and a failed Execute<string>
                    // returns null.
                    return default;
                }
                else
                {
                    throw;
                }
            }
        }

        private void RegisterCallbacksToClientChannel()
        {
            // Attaches the stored callbacks in list order; UpdateCommunicationService detaches
            // them from the previous channel before calling this.
            var client = CommunicationChannel;
            if (client != null)
            {
                foreach (var callback in _closingCallbacks)
                {
                    client.Closing += callback;
                }
                foreach (var callback in _closedCallbacks)
                {
                    client.Closed += callback;
                }
                foreach (var callback in _openedCallbacks)
                {
                    client.Opened += callback;
                }
                foreach (var callback in _faultedCallbacks)
                {
                    client.Faulted += callback;
                }
            }
        }

        private void UnregisterCallbacksFromClientChannel()
        {
            // Uses the channel still in CommunicationChannel, so it must run before that property
            // is replaced.
            var client = CommunicationChannel;
            if (client != null)
            {
                foreach (var callback in _closingCallbacks)
                {
                    client.Closing -= callback;
                }
                foreach (var callback in _closedCallbacks)
                {
                    client.Closed -= callback;
                }
                foreach (var callback in _openedCallbacks)
                {
                    client.Opened -= callback;
                }
                foreach (var callback in _faultedCallbacks)
                {
                    client.Faulted -= callback;
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged interface

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged.Raise(this, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region IDisposable implementation

        protected virtual void Dispose(bool disposing)
        {
            // Only detaches callbacks from the current channel and leaves the channel, service and
            // offline server as they are; the flag makes any later call do nothing.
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
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
