/*
 * Bridges printer-related traffic between the service and the client: callbacks from the service
 * are re-raised as .NET events for local subscribers, and detected printers and printer state
 * changes are sent back to the service through CommunicationContext. Apart from the events, the
 * only state is a lock that serializes the state updates.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.LantavoTransfer;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoPrintServicePrinterController : LantavoController, ILantavoPrintServicePrinterController, ILantavoServiceCallbackPrintServicePrinter
    {
        public LantavoPrintServicePrinterController(ILantavoCommunicationContext communicationContext) : base(communicationContext)
        {
            FinalizeConstructor(null, null);
        }

        public event EventHandler<LantavoPrinterChangedEventArgs> PrinterAdded;
        /// <summary>
        /// Each OnService callback forwards the service's event args unchanged to the matching
        /// event via LantavoNewToolsPortable.Raise, with this controller as sender.
        /// </summary>
        public void OnServiceAddPrinter(LantavoPrinterChangedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(PrinterAdded, this, e);
        }

        public event EventHandler<LantavoPrinterChangedEventArgs> PrinterUpdated;
        public void OnServiceUpdatePrinter(LantavoPrinterChangedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(PrinterUpdated, this, e);
        }

        public event EventHandler<LantavoHostPrinterFunctionEventArgs> ExecuteHostPrinterFunctionRequested;
        public void OnServiceExecuteHostPrinterFunction(LantavoHostPrinterFunctionEventArgs e)
        {
            LantavoNewToolsPortable.Raise(ExecuteHostPrinterFunctionRequested, this, e);
        }

        public event EventHandler<LantavoHostPrinterResetCounterEventArgs> ExecuteHostPrinterResetCounterRequested;
        public void OnServiceExecuteHostPrinterResetCounter(LantavoHostPrinterResetCounterEventArgs e)
        {
            LantavoNewToolsPortable.Raise(ExecuteHostPrinterResetCounterRequested, this, e);
        }

        public event EventHandler<LantavoPrinterDeletedEventArgs> PrinterDeleted;
        public void OnServiceDeletePrinter(LantavoPrinterDeletedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(PrinterDeleted, this, e);
        }

        /// <summary>
        /// Exceptions from the service call are caught and traced rather than thrown, so a caller
        /// reporting a detected printer is not interrupted by a communication error.
        /// </summary>
        public void InformServerOnDetectedPrinter(string detectedPrinter)
        {
            try
            {
                LantavoTracer.TraceInfo("Sending detected printer \"{0}\" to server.", detectedPrinter);
                CommunicationContext.Execute(service => service.ServiceInformServerOnDetectedPrinter(detectedPrinter), "service.ServiceInformServerOnDetectedPrinter(detectedPrinter)");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex, "Could not send detected printer \"{0}\" to server.", detectedPrinter);
            }
        }

        /// <summary>
        /// Serializes PrinterStateInfoChanged so that only one clone-and-send runs at a time.
        /// </summary>
        private readonly object _printerStateSendingLock = new object();

        public void PrinterStateInfoChanged(long printerId, LantavoPrinterStateInfo printerState)
        {
            lock (_printerStateSendingLock)
            {
                // i counts the cloning attempts: the loop stops after the first non-null clone or
                // after 10 tries. For example, success on the third try leaves i at 3 and logs it,
                // success on the first leaves i at 1 and logs nothing, and ten failures leave i at
                // 10.
                var i = 0;
                LantavoPrinterStateInfo clonedPrinterState = null;
                for (; i < 10 && clonedPrinterState == null; i++)
                {
                    clonedPrinterState = LantavoNewTools.DeepClone(printerState);
                }

                if (clonedPrinterState != null)
                {
                    if (i > 1)
                    {
                        LantavoTracer.TraceInfo("required {0} attempts to successfully clone the printerState.", i);
                    }
                    // The clone, not the caller's object, is handed to the service call, and
                    // printerId is sent alongside it.
                    CommunicationContext.Execute(service => service.ServiceUpdatePrinterStateInfo(clonedPrinterState, printerId), "service.ServiceUpdatePrinterStateInfo(clonedPrinterState, printerId)");
                }
                else
                {
                    LantavoTracer.TraceError("Although {0} attempts were made to clone the printerState, the cloning was not successful.", i);
                }
            }
        }
    }
}
