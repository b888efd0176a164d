/*
 * Wraps a SignalR hub connection and adapts it to the communication-object state model.
 * SignalRClient builds and starts the connection and turns the hub's Closed and Reconnected
 * callbacks into plain events. LantavoCommunicationObjectSignalR subscribes to those events in its
 * constructor and maps each one to a CommunicationState through setState. Open must run before any
 * invoke, because InvokeAsync throws while Connection is null. Close or Abort resets Connection to
 * null once disconnection finishes.
 */
using System;
using Microsoft.AspNetCore.SignalR.Client;

using System.Threading.Tasks;
using System.ServiceModel;

namespace De.Lantavo.Common
{
    public class SignalRClient
    {
        /// <summary>
        /// Null until ConnectAsync runs and null again after DisconnectAsync completes; InvokeAsync
        /// relies on this to detect a client that was never connected.
        /// </summary>
        public HubConnection Connection { get; private set; }

        public event EventHandler Closed;

        public event EventHandler Closing;

        public event EventHandler Faulted;

        public event EventHandler Opened;

        public event EventHandler Opening;

        /// <summary>
        /// Builds a new connection on every call. The handlers are attached before StartAsync, so a
        /// close during start is still reported, and Opening is raised synchronously before the
        /// start is awaited.
        /// </summary>
        public async Task ConnectAsync(string url)
        {
            this.Connection = new HubConnectionBuilder().WithUrl(url).Build();
            this.Connection.Closed += this._hubConnection_Closed;
            this.Connection.Reconnected += this._hubConnection_Reconnected;
            var opening = this.Opening;
            if (opening != null)
                opening(this, new EventArgs());
            await this.Connection.StartAsync();
        }

        /// <summary>
        /// Reports a completed reconnect as Opened, so the owning object moves back to the Opened
        /// state.
        /// </summary>
        private Task _hubConnection_Reconnected(string arg)
        {
            this.Opened?.Invoke(this, new EventArgs());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Raises Closing and then Closed in that order, so subscribers see both transitions for a
        /// single hub close; the exception argument is not passed on.
        /// </summary>
        private Task _hubConnection_Closed(Exception arg)
        {
            EventHandler closing = this.Closing;
            if (closing != null)
                closing(this, new EventArgs());
            EventHandler closed = this.Closed;
            if (closed == null)
                return Task.CompletedTask;
            closed(this, new EventArgs());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Lets the owner raise Opened after a successful start, since a completed StartAsync
        /// raises no event of its own here.
        /// </summary>
        public void FireOpened()
        {
            this.Opened?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Blocks the calling thread in 30-second Wait slices until the hub call ends. A faulted
        /// call surfaces from Wait as an AggregateException, and on success the result is already
        /// available when the method returns.
        /// </summary>
        public async Task<T> InvokeAsync<T>(string methodName, string forwardedMethodName, object[] argsAsJson)
        {
            if (this.Connection == null)
                throw new InvalidOperationException("Hub connection has not been initialized. Call ConnectAsync() first.");
            string.Join(", ", argsAsJson);
            Task<T> task = this.Connection.InvokeAsync<T>(methodName, forwardedMethodName, argsAsJson);
            do
            { }
            while (!task.Wait(30000));

            return task.Result;
        }

        /// <summary>
        /// A second call returns at once, because Connection is cleared after disposal.
        /// </summary>
        public async Task DisconnectAsync()
        {
            if (this.Connection == null)
                return;
            await this.Connection.StopAsync();
            await this.Connection.DisposeAsync();
            this.Connection = null;
        }
    }
    public sealed class LantavoCommunicationObjectSignalR: LantavoCommunicationObjectBase
    {
        private CommunicationState _state;

        public override CommunicationState State => this._state;

        /// <summary>
        /// Acts only on a real change: setting Closed twice traces once and raises OnClosed once.
        /// States without a case, such as Opening, are traced but raise no event.
        /// </summary>
        private void setState(CommunicationState cs)
        {
            if (this._state == cs)
                return;
            this._state = cs;
            this.TraceStateChanged(cs);
            switch (cs)
            {
                case CommunicationState.Opened:
                    this.OnOpened(new EventArgs());
                    break;
                case CommunicationState.Closing:
                    this.OnClosing(new EventArgs());
                    break;
                case CommunicationState.Closed:
                    this.OnClosed(new EventArgs());
                    break;
                case CommunicationState.Faulted:
                    this.OnFaulted(new EventArgs());
                    break;
            }
        }

        public LantavoCommunicationObjectSignalR(EndpointAddress remoteAddress, string sessionId)
            : base(remoteAddress, sessionId)
        {
            this.SignalRClient = new SignalRClient();
            this.SignalRClient.Opened += (sender, e) => this.setState(CommunicationState.Opened);
            this.SignalRClient.Closing += (sender, e) => this.setState(CommunicationState.Closing);
            this.SignalRClient.Closed += (sender, e) => this.setState(CommunicationState.Closed);
            this.SignalRClient.Faulted += (sender, e) => this.setState(CommunicationState.Faulted);
        }

        public SignalRClient SignalRClient { get; }

        /// <summary>
        /// Waits in 5-second slices for the start to finish. Wait throws AggregateException for a
        /// faulted or cancelled task, and that exception is swallowed so the task's status can be
        /// checked afterwards. Failure sets Faulted and throws a CommunicationException wrapping
        /// the task's exception; success raises Opened through FireOpened.
        /// </summary>
        public override void Open()
        {
            
            Task t = this.SignalRClient?.ConnectAsync(base.RemoteAddress.Uri.ToString());
            try
            {
                do
                { }
                while (!t.Wait(5000));
            }
            catch (AggregateException)
            {
            }
            if (t.IsFaulted || t.IsCanceled)
            {
                this.setState(CommunicationState.Faulted);
                throw new CommunicationException(string.Format("Could not connect SignalRClient to the server {0}", base.RemoteAddress.Uri), t.Exception);
            }
            else
                this.SignalRClient.FireOpened();

        }

        /// <summary>
        /// Starts the disconnect but does not observe the returned task, so the method can return
        /// before the connection has stopped.
        /// </summary>
        public override void Close() => this.SignalRClient?.DisconnectAsync();

        public override void Abort() => this.SignalRClient?.DisconnectAsync();

        public override void TraceStateChanged(CommunicationState state)
        {
            string context = "Context: SignalR.";
            base.TraceStateChanged(state, context);
        }
    }

}
