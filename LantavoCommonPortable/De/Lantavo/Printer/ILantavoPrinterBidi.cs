using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Printer
{
    /// <summary>Intercom layer with printer, supporting fetching of information and propagating state changes to the printer.</summary>
    public interface ILantavoPrinterBidi : IDisposable
    {
        /// <summary>Retrieves the printerstate info for detection.</summary>
        /// <param name="bidiHandle">The 'Bidi' connection's handle</param>
        /// <returns>The printerstate info for detection.</returns>
        LantavoPrinterStateInfo GetPrinterStateInfoForDetection(ILantavoBidiHandle bidiHandle);

        /// <summary>Retrieves the printerstate info.</summary>
        /// <param name="bidiHandle">The 'Bidi' connection's handle</param>
        /// <returns>The printerstate info.</returns>
        LantavoPrinterStateInfo GetPrinterStateInfo(ILantavoBidiHandle bidiHandle);

        /// <summary>Propagate the printerstate info.</summary>
        /// <param name="bidiHandle">The 'Bidi' connection's handle</param>
        /// <param name="printerStateInfo">The printerstate to propagate.</param>
        void PropagatePrinterStateInfo(ILantavoBidiHandle bidiHandle, LantavoPrinterStateInfo printerStateInfo);

        /// <summary>Executes the host printer function.</summary>
        /// <param name="bidiHandle">The 'Bidi' connection's handle</param>
        /// <param name="requestedFunction">The requested function.</param>
        /// <param name="parameter">The parameter.</param>
        void ExecuteHostPrinterFunction(ILantavoBidiHandle bidiHandle, LantavoOpenApiExecuteFunction requestedFunction, int parameter);

        /// <summary>Resets the counter.</summary>
        /// <param name="bidiHandle">The 'Bidi' connection's handle</param>
        /// <param name="counter">The counter.</param>
        void ResetCounter(ILantavoBidiHandle bidiHandle, LantavoOpenApiCounters counter);

        /// <summary>Cancels the print task.</summary>
        /// <param name="bidiHandle">The 'Bidi' connection's handle</param>
        /// <param name="graphicsCorePrintTaskId">The print task id.</param>
        void CancelPrintTask(ILantavoBidiHandle bidiHandle, LantavoGraphicsCorePrintTaskId graphicsCorePrintTaskId);

        /// <summary>
        /// Connects to the given printer via the OpenApi
        /// </summary>
        /// <param name="installedPrinter">The printer to connect to.</param>
        /// <returns>The handle of the 'Bidi' connection, or null if it currently isn't possible to connect.</returns>
        ILantavoBidiHandle Connect(LantavoInstalledPrinter installedPrinter);

        /// <summary>
        /// Closes the 'Bidi' connection regarding to the given 'Bidi' handle.
        /// </summary>
        /// <param name="bidiHandle">The 'Bidi' connection's handle</param>
        void Close(ILantavoBidiHandle bidiHandle);

        /// <summary>
        /// Occurs when [bidi changed]. Note: Never use this event!
        /// </summary>
        event EventHandler<LantavoBidiChangedEventArgs> BidiChanged;

        /// <summary>
        /// Occurs when [printer is offline]. Note: Never use this event!
        /// </summary>
        event EventHandler<LantavoPrinterIsOfflineEventArgs> PrinterIsOffline;

        /// <summary>
        /// Occurs when [bidi faulted]. Note: Never use this event!
        /// </summary>
        event EventHandler<LantavoBidiFaultedEventArgs> BidiFaulted;

        /// <summary>
        /// Retrieves the state information of a lantavo print task.
        /// </summary>
        /// <param name="bidiHandle">The 'Bidi' connection's handle</param>
        /// <param name="graphicsCorePrintTaskId">The print task id.</param>
        /// <returns>The state information of a lantavo print task.</returns>
        LantavoPrintTaskStateInfo GetPrintTaskStateInfo(ILantavoBidiHandle bidiHandle, LantavoGraphicsCorePrintTaskId graphicsCorePrintTaskId);
    }
}
