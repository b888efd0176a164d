using System;
using System.ServiceModel;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Exposes a WCF client channel as a communication object; state and events are the
    /// channel's own.
    /// </summary>
    public sealed class LantavoCommunicationObjectWcf : LantavoCommunicationObjectBase
    {
        private readonly IContextChannel _channel;

        public LantavoCommunicationObjectWcf(IContextChannel channel)
            : base((channel ?? throw new ArgumentNullException(nameof(channel))).RemoteAddress, null)
        {
            _channel = channel;
            _channel.Opened += (sender, e) => { TraceStateChanged(CommunicationState.Opened); OnOpened(e); };
            _channel.Closing += (sender, e) => { TraceStateChanged(CommunicationState.Closing); OnClosing(e); };
            _channel.Closed += (sender, e) => { TraceStateChanged(CommunicationState.Closed); OnClosed(e); };
            _channel.Faulted += (sender, e) => { TraceStateChanged(CommunicationState.Faulted); OnFaulted(e); };
        }

        public override CommunicationState State => _channel.State;

        /// <summary>
        /// WCF assigns the session id when the channel opens.
        /// </summary>
        public override string SessionId => _channel.SessionId;

        public override void Open() => _channel.Open();

        public override void Close() => _channel.Close();

        public override void Abort() => _channel.Abort();

        public override void TraceStateChanged(CommunicationState state)
        {
            TraceStateChanged(state, "Context: WCF.");
        }
    }
}
