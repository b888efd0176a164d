/*
 * Tracks the printer's power state on the client and records the time of the last user activity,
 * which the server reads through a callback. Connection events set the state: Unknown after any
 * log off attempt, and a value queried from the server after log on. The server pushes state
 * changes through ServiceCallbackPrinterPowerStateChanged. A timer reset (public, or from a system
 * time change) stamps the activity time. When logged on and the printer is Unknown or GoingToOff
 * with no request pending, it asks the server to wake the printer; when logged off, the reset is
 * replayed after the next successful log on. All of this state is changed under _lockTimer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Ninject;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoPowerSaveController: LantavoController, ILantavoPowerManagementController
    {
        #region Fields
        private readonly ILantavoConnectionController _connectionController;
        /// <summary>
        /// Local DateTime.Now of the last reset; MinValue means no reset has been recorded yet.
        /// </summary>
        private DateTime _idleTimerLastActionLocalDateTime;
        /// <summary>
        /// Pending wake request; Unknown means none is pending. It becomes Waking when a wake
        /// request is sent and returns to Unknown only when a server callback reports Unknown or
        /// GoingToOff.
        /// </summary>
        private LantavoPrinterPowerState _printerPowerStateRequested;
        /// <summary>
        /// Set when a reset happens while logged off. Nothing here sets it back to false, so once
        /// set, every later successful log on also performs a reset.
        /// </summary>
        private bool _recallPowerSaveTimerResetAfterLogOn;
        private LantavoPrinterPowerState _printerPowerState;
        /// <summary>
        /// PropertyChanged fires only on an actual change. Every setter call here happens under
        /// _lockTimer, so handlers run while the lock is held.
        /// </summary>
        public LantavoPrinterPowerState PrinterPowerState
        {
            get => _printerPowerState;
            private set
            {
                if (_printerPowerState != value)
                {
                    _printerPowerState = value;
                    OnPropertyChanged(nameof(PrinterPowerState));
                }
            }
        }
        private readonly object _lockTimer = new object();
        #endregion
        #region Constructor
        [Inject]
        public LantavoPowerSaveController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
            : base(communicationContext, changesManager, connectionController)
        {
            _connectionController = connectionController ?? throw new ArgumentNullException(nameof(connectionController));
            _connectionController.LogOnSuccessful += ConnectionController_LogOnSuccessful;
            _connectionController.LogOnFailed += ConnectionController_LogOnFailed;
            _connectionController.LogOffSuccessful += ConnectionController_LogOffSuccessful;
            _connectionController.LogOffFailed += ConnectionController_LogOffFailed;
            // The stored time is a local DateTime.Now value, so a change of the system clock
            // resets the timer to a fresh timestamp.
            Microsoft.Win32.SystemEvents.TimeChanged += SystemEvents_TimeChanged;
            _idleTimerLastActionLocalDateTime = DateTime.MinValue;
            
            FinalizeConstructor(null, null);
        }
        #endregion
        #region private Methods
        private void ConnectionController_LogOnFailed(object sender, EventArgs e)
        {
            try
            {
                LantavoTracer.TraceInfo("log on failed");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        private void ConnectionController_LogOffFailed(object sender, EventArgs e)
        {
            try
            {
                LantavoTracer.TraceInfo("log off failed");
                lock (_lockTimer)
                {
                    PrinterPowerState = LantavoPrinterPowerState.Unknown;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        private void ConnectionController_LogOffSuccessful(object sender, EventArgs e)
        {
            try
            {
                LantavoTracer.TraceInfo("log off successful");
                lock (_lockTimer)
                {
                    PrinterPowerState = LantavoPrinterPowerState.Unknown;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        /// <summary>
        /// Under the lock, the current state is fetched from the server by a synchronous call, then
        /// any reset deferred while logged off is replayed. If the query throws, the replay is
        /// skipped and the error is traced.
        /// </summary>
        private void ConnectionController_LogOnSuccessful(object sender, LantavoLogOnSuccessfulEventArgs e)
        {
            try
            {
                LantavoTracer.TraceInfo("log on successful");
                lock (_lockTimer)
                {
                    PrinterPowerState = ServiceGetPrinterPowerState();
                    if (_recallPowerSaveTimerResetAfterLogOn)
                    {
                        PowerSaveTimerResetInternal();
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            try
            {
                LantavoTracer.TraceInfo($"A system time changed event has been received. Hence, we will reset the idle timer.");
                lock (_lockTimer)
                {
                    PowerSaveTimerResetInternal();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        #endregion
        #region implementation of ILantavoPowerManagementController
        public void PowerSaveTimerReset()
        {
            lock (_lockTimer)
            {
                PowerSaveTimerResetInternal();
            }
        }
        #endregion
        #region implementation of ILantavoServiceCallbackPowerManagement
        /// <summary>
        /// Returns the last activity time in UTC. Example: local 10:00 at UTC+2 gives 08:00.
        /// MinValue (no activity recorded) is returned as is, not converted.
        /// </summary>
        public DateTime ServiceCallbackRequestLastActivityDateTime()
        {
            DateTime result;
            lock (_lockTimer)
            {
                if (_idleTimerLastActionLocalDateTime > DateTime.MinValue)
                {
                    result = _idleTimerLastActionLocalDateTime.ToUniversalTime();
                }
                else
                {
                    result = DateTime.MinValue;
                }
                LantavoTracer.TraceInfo(string.Format(CultureInfo.InvariantCulture, $"LastActionTime={result}"));
            }
            return result;
        }
        /// <summary>
        /// Server push. Unknown or GoingToOff clears the pending request, so the next timer reset
        /// may send a new wake request.
        /// </summary>
        public void ServiceCallbackPrinterPowerStateChanged(LantavoPrinterPowerState printerPowerState)
        {
            lock (_lockTimer)
            {
                LantavoTracer.TraceInfo($"Change power state from {PrinterPowerState} to {printerPowerState} (callback from server)");
                PrinterPowerState = printerPowerState;
                if (PrinterPowerState == LantavoPrinterPowerState.Unknown || PrinterPowerState == LantavoPrinterPowerState.GoingToOff)
                {
                    _printerPowerStateRequested = LantavoPrinterPowerState.Unknown;
                }
            }
        }
        #endregion
        #region private Methods
        /// <summary>
        /// Synchronous remote call; every caller invokes it while holding _lockTimer.
        /// </summary>
        private LantavoPrinterPowerState ServiceGetPrinterPowerState()
        {
            LantavoPrinterPowerState powerState = this.CommunicationContext.Execute(service => service.ServiceGetPrinterPowerState(),
                                                                                "service.ServiceGetPrinterPowerState()");

            LantavoTracer.TraceInfo($"Current power state is {powerState}.");
            return powerState;
        }
        private void ServiceChangePrinterPowerStateRequest(LantavoPrinterPowerState printerPowerState)
        {
            this.CommunicationContext.Execute(service => service.ServiceChangePrinterPowerStateRequest(printerPowerState),
                                              "service.ServiceChangePrinterPowerStateRequest(_printerPowerStateRequested)");

            LantavoTracer.TraceInfo($"Requested power state change to {printerPowerState}.");
        }
        /// <summary>
        /// Resets the power save timer. 
        /// Sets in absolute terms the last action time to the current date/time, invalidating the previous value.
        /// </summary>
        private void PowerSaveTimerResetInternal()
        {
            // The timestamp is stored first, so it is updated even when logged off or when the
            // server calls below fail.
            _idleTimerLastActionLocalDateTime = DateTime.Now;

            try
            {
                // Example: logged on with state Unknown, the server is queried. If it reports
                // GoingToOff and no request is pending, Waking is requested; if it reports On,
                // nothing is sent.
                if (_connectionController.IsLoggedOn)
                {
                    if (PrinterPowerState == LantavoPrinterPowerState.Unknown)
                    {
                        PrinterPowerState = ServiceGetPrinterPowerState();
                        LantavoTracer.TraceInfo($"Because the printer power state was unknown, the server was called for an update. New power state is {PrinterPowerState}.");
                    }
                    // If (1) we are off/going to off, or (2) notherwise not yet requested the on state, then we initiate the wakeup, to make sure that the printer remains on at the
                    // server side. This may happen for example, if we regain the connection to the server, where-in - at the server end - the printer power state has fallen 
                    // back to On or GoToOff (we therefore first update the local PrinterPowerState object via the callback). 
                    if ((PrinterPowerState == LantavoPrinterPowerState.GoingToOff || PrinterPowerState == LantavoPrinterPowerState.Unknown) && (_printerPowerStateRequested == LantavoPrinterPowerState.Unknown))
                    {
                        // The request is marked Waking before the call. If the call throws, it
                        // stays Waking and blocks further requests until a callback reports
                        // Unknown or GoingToOff. Only InvalidOperationException is caught here;
                        // other exceptions reach the caller.
                        _printerPowerStateRequested = LantavoPrinterPowerState.Waking;
                        ServiceChangePrinterPowerStateRequest(_printerPowerStateRequested);
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo($"Power save timer not yet reset, because the client is not logged in.");
                    // recall the reset after a log on as soon as we are up and running...
                    _recallPowerSaveTimerResetAfterLogOn = true;
                }
            }
            catch (InvalidOperationException ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        #endregion
    }
}
