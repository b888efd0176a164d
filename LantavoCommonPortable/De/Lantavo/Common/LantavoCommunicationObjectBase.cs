/*
 * Keeps the remote endpoint and session id shared by the communication objects. It declares the
 * state and the Open, Close and Abort operations that subclasses supply. Subclasses call the
 * protected OnOpened, OnClosing, OnClosed and OnFaulted methods to raise the public lifecycle
 * events, and TraceStateChanged with a context string to write a trace line for a state change.
 */
using System;
using System.ServiceModel;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Holds the remote address and session id, raises the lifecycle events and traces state
    /// changes for the communication objects.
    /// </summary>
    public abstract class LantavoCommunicationObjectBase : ILantavoCommunicationObject
    {
        protected LantavoCommunicationObjectBase(EndpointAddress remoteAddress, string sessionId)
        {
            RemoteAddress = remoteAddress;
            _sessionId = sessionId;
        }

        private readonly string _sessionId;

        public abstract CommunicationState State { get; }

        public EndpointAddress RemoteAddress { get; }

        /// <summary>
        /// Virtual so that a subclass can report an id that becomes known only after construction;
        /// the base returns the constructor value unchanged, null included.
        /// </summary>
        public virtual string SessionId => _sessionId;

        public event EventHandler Opened;

        public event EventHandler Closing;

        public event EventHandler Closed;

        public event EventHandler Faulted;

        public abstract void Open();

        public abstract void Close();

        public abstract void Abort();

        /// <summary>
        /// Traces a state change with the kind of connection.
        /// </summary>
        public abstract void TraceStateChanged(CommunicationState state);

        protected void TraceStateChanged(CommunicationState state, string context)
        {
            // RemoteAddress may be null; the null-conditional then passes null for the address
            // instead of throwing. The subclass's context text is placed last, after the state.
            LantavoTracer.TraceInfo("The communication object to {0} (session {1}) is {2}. {3}", RemoteAddress?.Uri, SessionId, state, context);
        }

        /// <summary>
        /// With no subscribers the ?. skips the call, so raising an event nobody handles does
        /// nothing.
        /// </summary>
        protected void OnOpened(EventArgs e) => Opened?.Invoke(this, e);

        protected void OnClosing(EventArgs e) => Closing?.Invoke(this, e);

        protected void OnClosed(EventArgs e) => Closed?.Invoke(this, e);

        protected void OnFaulted(EventArgs e) => Faulted?.Invoke(this, e);
    }
}
