using System;
using System.ServiceModel;

namespace De.Lantavo.Common
{
    /// <summary>
    /// The connection under a service proxy, WCF channel or SignalR hub connection alike: its
    /// state, its lifecycle events and opening and closing it.
    /// </summary>
    public interface ILantavoCommunicationObject
    {
        CommunicationState State { get; }

        EndpointAddress RemoteAddress { get; }

        string SessionId { get; }

        event EventHandler Opened;

        event EventHandler Closing;

        event EventHandler Closed;

        event EventHandler Faulted;

        void Open();

        void Close();

        void Abort();
    }
}
