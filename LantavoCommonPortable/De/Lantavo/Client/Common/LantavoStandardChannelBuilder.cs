/*
 * Builds a WCF duplex channel to the service for one connection setting. The address factory and
 * the injected binding factory turn the setting into a URI and a binding, a callback listener
 * wrapping the given handler receives server calls, and a new DuplexChannelFactory creates the
 * proxy. Each build replaces the stored factory, and Dispose closes or aborts only the one stored
 * last. A null setting, address or binding yields (null, null) without touching the stored
 * factory.
 */
using System;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    public sealed class LantavoStandardChannelBuilder : ILantavoChannelBuilder, ILantavoChannelBuilder<ILantavoService, ILantavoServiceCallback>, IDisposable
    {
        private readonly ILantavoServiceCallback _serviceCallbackHandler;
        private readonly ILantavoAddressUriFactory _addressFactory;
        private readonly ILantavoBindingFactory _bindingFactory;
        /// <summary>
        /// Holds only the factory from the latest successful build; earlier factories are no longer
        /// referenced here.
        /// </summary>
        private DuplexChannelFactory<ILantavoService> _channelFactory;
        private bool _disposed;

        public LantavoStandardChannelBuilder(ILantavoServiceCallback serviceCallbackHandler, ILantavoBindingFactory bindingFactory)
        {
            Console.WriteLine($"Creating LantavoStandardChannelBuilder with serviceCallbackHandler {serviceCallbackHandler} and bindingFactory {bindingFactory}");
            _serviceCallbackHandler = serviceCallbackHandler ?? throw new ArgumentNullException(nameof(serviceCallbackHandler));
            _bindingFactory = bindingFactory ?? throw new ArgumentNullException(nameof(bindingFactory));
            _addressFactory = new LantavoAddressUriFactory();
            _channelFactory = null;
        }

        public (ILantavoCommunicationObject, ILantavoService) BuildChannelWithSetting(ILantavoClientConnectionSettingReadOnly setting, Guid clientId)
        {
            if (setting == null)
            {
                return (null, null);
            }

            // Process-wide setting, reapplied on every build; it sets the default connection limit
            // per endpoint for the whole application.
            ServicePointManager.DefaultConnectionLimit = 200;
            Uri address = _addressFactory.CreateAddressFor(setting);
            Console.WriteLine($"WCF BuildChannelWithSetting (connecting to): {address}");
            Binding binding = _bindingFactory.CreateBindingFor(setting);
            // Checked before the old factory is touched, so a failed lookup leaves the previous
            // factory in place.
            if (address == null || binding == null)
            {
                return (null, null);
            }

            var endpointAddress = new EndpointAddress(address);
            // Server-to-client calls on this channel are delivered to the listener, which wraps
            // the handler passed to the constructor.
            var instanceContext = new InstanceContext(new LantavoServiceCallbackListener(_serviceCallbackHandler));

            // Null when no factory was built yet, in which case nothing is traced.
            CommunicationState? oldState = _channelFactory?.State;
            if (oldState.HasValue)
            {
                switch (oldState.Value)
                {
                    case CommunicationState.Opening:
                        LantavoTracer.TraceWarning("We are about to create a new channel factory, although the old one is still opening.");
                        break;
                    case CommunicationState.Opened:
                        LantavoTracer.TraceWarning("We are about to create a new channel factory, although the old one is still open.");
                        break;
                    case CommunicationState.Created:
                        LantavoTracer.TraceWarning("We are about to create a new channel factory, although the old one is just created.");
                        break;
                    default:
                        LantavoTracer.TraceInfo("We are about to create a new channel factory, while the old one is {0}.", _channelFactory.State);
                        break;
                }
            }

            _channelFactory = new DuplexChannelFactory<ILantavoService>(instanceContext, binding, endpointAddress);

            ILantavoService service = _channelFactory.CreateChannel();
            // Used only for tracing; the session id is read only when the channel exposes a
            // non-null Session.
            var sessionChannel = service as IRequestSessionChannel;
            if (sessionChannel == null)
            {
                LantavoTracer.TraceInfo("Created channel to address {0}", endpointAddress);
            }
            else if (sessionChannel.Session == null)
            {
                LantavoTracer.TraceInfo("Created channel to address {0}, state: {1}.", endpointAddress, sessionChannel.State);
            }
            else
            {
                LantavoTracer.TraceInfo("Created channel to address {0}, id: {1}, state: {2}.", endpointAddress, sessionChannel.Session.Id, sessionChannel.State);
            }

            var contextChannel = service as IContextChannel;
            // The communication object wraps the proxy for state events; if the proxy is not an
            // IContextChannel, the first item is null while the service is still returned.
            return (contextChannel != null ? (ILantavoCommunicationObject)new LantavoCommunicationObjectWcf(contextChannel) : null, service);
        }

        private void Dispose(bool disposing)
        {
            // Repeat calls do nothing; with disposing false only the flag changes.
            if (!_disposed)
            {
                if (disposing && _channelFactory != null)
                {
                    // Closing fails when a channel of the factory has faulted; the factory is
                    // then aborted instead.
                    try { ((IDisposable)_channelFactory).Dispose(); }
                    catch (CommunicationException) { _channelFactory.Abort(); }
                    _channelFactory = null;
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
