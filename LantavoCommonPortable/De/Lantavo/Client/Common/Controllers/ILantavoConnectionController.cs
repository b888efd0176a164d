/*
 * Contract for the client's connection to the server. It logs on and off, counts connection
 * attempts, exposes the active connection setting and the server status, and raises events for
 * log-on, log-off, faults and a pending shutdown. LogOn hands back the granted claims, while
 * BeginLogOn returns nothing. A caller of BeginLogOn can only learn the outcome from the events or
 * from IsLoggedOn.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoConnectionController : ILantavoController, ILantavoServiceCallbackConnection
    {
        long ConnectionAttemptCounter { get; }

        Guid ClientId { get; }

        LantavoClientTypes ClientType { get; }

        ILantavoClientConnectionSettingReadOnly ConnectionSetting { get; }

        bool IsLoggedOn { get; }

        /// <summary>
        /// The status text comes as a string paired with an object array, not as one finished
        /// string.
        /// </summary>
        Tuple<string, object[]> ServerStatusTextTuple { get; }

        LantavoProgramVersionInfo ProgramVersion { get; }

        event EventHandler<LantavoLogOnSuccessfulEventArgs> LogOnSuccessful;
        event EventHandler<EventArgs> LogOnFailed;
        event EventHandler<EventArgs> LogOffSuccessful;
        event EventHandler<EventArgs> LogOffFailed;
        event EventHandler<EventArgs> ConnectionFaulted;
        event EventHandler<EventArgs> ServerShutdownPending;

        void IncrementInitializationCounter();
        void DecrementInitializationCounter();

        void BeginLogOn();
        void BeginLogOff();

        IEnumerable<LantavoClaim> LogOn();
        void LogOff();

        /// <summary>
        /// The callback is a Func&lt;Task&gt;, so the work done before log-off can be asynchronous
        /// and awaited.
        /// </summary>
        void RegisterPreviewLogOffCallback(Func<Task> callbackPreviewLogOff);

        void StartReconnectTimer();

        /// <summary>
        /// The setting carries ServerMacAddress, the value a Wake-on-LAN magic packet is built
        /// from.
        /// </summary>
        void TrySendWakeOnLanPacket(ILantavoClientConnectionSettingReadOnly connectionSetting);

        bool IsAlive(ILantavoClientConnectionSettingReadOnly connectionSetting);
    }
}
