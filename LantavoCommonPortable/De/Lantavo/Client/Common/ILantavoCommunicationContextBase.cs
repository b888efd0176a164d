/*
 * Generic contract for calling a server service through a delegate over TServiceInterface. Eight
 * Execute forms combine sync or async, with or without a result, and catching or not catching. The
 * context exposes the service interface and channel, can rebuild its communication layer from a
 * new setting, takes callbacks for channel state changes and is disposable.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoCommunicationContextBase<TServiceInterface, TServiceCallback> : INotifyPropertyChanged, IDisposable
    {
        LantavoServerType ServerType { get; }

        TServiceInterface CommunicationLayer { get; }
        ILantavoCommunicationObject CommunicationChannel { get; }

        /// <summary>
        /// The compiler fills callerName with the calling member's name when it is left out, while
        /// methodName is always passed by hand. A call from a method named Load gets callerName
        /// "Load".
        /// </summary>
        void Execute(Action<TServiceInterface> method, string methodName, [CallerMemberName] string callerName = null);
        void ExecuteNoCatch(Action<TServiceInterface> method, string methodName, [CallerMemberName] string callerName = null);
        TReturnType Execute<TReturnType>(Func<TServiceInterface, TReturnType> method, string methodName, [CallerMemberName] string callerName = null);
        TReturnType ExecuteNoCatch<TReturnType>(Func<TServiceInterface, TReturnType> method, string methodName, [CallerMemberName] string callerName = null);

        Task ExecuteAsync(Action<TServiceInterface> method, string methodName, [CallerMemberName]string callerName = null);
        Task ExecuteNoCatchAsync(Action<TServiceInterface> method, string methodName, [CallerMemberName]string callerName = null);
        Task<TReturnType> ExecuteAsync<TReturnType>(Func<TServiceInterface, TReturnType> method, string methodName, [CallerMemberName]string callerName = null);
        Task<TReturnType> ExecuteNoCatchAsync<TReturnType>(Func<TServiceInterface, TReturnType> method, string methodName, [CallerMemberName]string callerName = null);

        /// <summary>
        /// Takes the setting and client id again, plus a pretendUpdate flag, and returns a bool.
        /// </summary>
        bool UpdateCommunicationLayerViaExistingChannelBuilderAndNewSetting(ILantavoClientConnectionSettingReadOnly setting, Guid clientId, bool pretendUpdate);

        void RegisterClosingCallback(Action<object, EventArgs> callbackDelegate);

        void RegisterClosedCallback(Action<object, EventArgs> callbackDelegate);

        void RegisterFaultedCallback(Action<object, EventArgs> callbackDelegate);

        void RegisterOpenedCallback(Action<object, EventArgs> callbackDelegate);
        
        /// <summary>
        /// Cleanup is separate from Dispose, which comes from IDisposable.
        /// </summary>
        void Cleanup();
    }
}
