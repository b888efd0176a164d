using System;
using Ninject;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Starts the local graphics engine found in LantavoGraphicsEngineFactoryFactory.GraphicsEngineFolder
    /// as the graphics engine provider. Whenever the client is logged on (at the start and at every
    /// log-on) the installed engine is compared with the server's; when it is missing or of another
    /// version, the server is asked for the engine.
    /// </summary>
    public class LantavoGraphicsEngineController<TSetting> : LantavoController, ILantavoGraphicsEngineController, IDisposable
        where TSetting : LantavoClientSetting, ILantavoGraphicsEngineClientSetting, new()
    {
        private readonly ILantavoClientSettingController<TSetting> _clientSettingController;
        /// <summary>
        /// The provider of the last start, started or not; its version record is the installed
        /// engine's.
        /// </summary>
        private ILantavoGraphicsEngineProvider _installedGraphicsEngine;
        private ILantavoGraphicsEngineProvider _graphicsEngineProvider;
        private bool _disposed;

        /// <summary>
        /// Ninject uses this constructor.
        /// </summary>
        [Inject]
        public LantavoGraphicsEngineController(ILantavoCommunicationContext communicationContext, ILantavoConnectionController connectionController,
            ILantavoClientSettingController<TSetting> clientSettingController)
            : base(communicationContext, connectionController)
        {
            _clientSettingController = clientSettingController ?? throw new ArgumentNullException(nameof(clientSettingController));
            ConnectionController.LogOnSuccessful += ConnectionController_LogOnSuccessful;

            FinalizeConstructor(null, null);
        }

        /// <summary>
        /// The started engine; null until one has started. The job items controller and the
        /// preview manager follow its changes.
        /// </summary>
        public ILantavoGraphicsEngineProvider GraphicsEngineProvider
        {
            get => _graphicsEngineProvider;
            private set
            {
                if (_graphicsEngineProvider != value)
                {
                    _graphicsEngineProvider = value;
                    OnPropertyChanged(nameof(GraphicsEngineProvider));
                }
            }
        }

        public string GetServerGraphicsEngineVersion()
            => CommunicationContext.Execute(service => service.ServiceGetGraphicsEngineVersion(), "service.ServiceGetGraphicsEngineVersion()");

        public void RequestGraphicsEngineDownload()
            => CommunicationContext.Execute(service => service.ServiceRequestGraphicsEngineDownload(null), "service.ServiceRequestGraphicsEngineDownload(null)");

        /// <summary>
        /// A started engine replaces the one running before, which is stopped.
        /// </summary>
        public bool StartGraphicsEngineProvider()
        {
            var graphicsEngineProvider = new LantavoGraphicsEngineProvider(_clientSettingController.ClientSetting);
            _installedGraphicsEngine = graphicsEngineProvider;
            if (ConnectionController.IsLoggedOn)
            {
                CompareGraphicsEngineVersion();
            }

            try
            {
                graphicsEngineProvider.Initialize();
            }
            catch (InvalidOperationException ex)
            {
                LantavoTracer.TraceWarning("The local graphics engine did not start: {0}", ex.MessageAndType());
                return false;
            }

            var previousGraphicsEngineProvider = GraphicsEngineProvider;
            GraphicsEngineProvider = graphicsEngineProvider;
            previousGraphicsEngineProvider?.StopGraphicsEngine();
            return true;
        }

        /// <summary>
        /// Asks for the engine when the installed one has no version record or another version
        /// than the server's.
        /// </summary>
        private void CompareGraphicsEngineVersion()
        {
            var installedVersion = _installedGraphicsEngine?.GraphicsEngineVersion;
            var serverVersion = GetServerGraphicsEngineVersion();
            LantavoTracer.TraceInfo("Graphics engine version installed: '{0}', on the server: '{1}'.", installedVersion, serverVersion);
            if (string.IsNullOrEmpty(installedVersion) || !string.Equals(installedVersion, serverVersion, StringComparison.OrdinalIgnoreCase))
            {
                RequestGraphicsEngineDownload();
            }
        }

        private void ConnectionController_LogOnSuccessful(object sender, LantavoLogOnSuccessfulEventArgs e)
        {
            try
            {
                CompareGraphicsEngineVersion();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Stops the engine processes of the running provider.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    ConnectionController.LogOnSuccessful -= ConnectionController_LogOnSuccessful;
                    _graphicsEngineProvider?.StopGraphicsEngine();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
