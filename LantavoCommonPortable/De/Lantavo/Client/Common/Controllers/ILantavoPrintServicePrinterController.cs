using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Funktionsdefinition zur Interaktion mit serverseitigen Druckern und Druckerqueues.
    /// </summary>
    public interface ILantavoPrintServicePrinterController : ILantavoController, ILantavoServiceCallbackPrintServicePrinter
    {
        /// <summary>
        /// Wird bei einem gefundenen Drucker ausgelöst.
        /// </summary>
        event EventHandler<LantavoPrinterChangedEventArgs> PrinterAdded;
        /// <summary>
        /// Wird bei der Aktualisierung eines vorhandenen Druckers ausgelöst.
        /// </summary>
        event EventHandler<LantavoPrinterChangedEventArgs> PrinterUpdated;
        /// <summary>
        /// Wird beim Löschen eines vorhandenen Druckers ausgelöst.
        /// </summary>
        event EventHandler<LantavoPrinterDeletedEventArgs> PrinterDeleted;

        /// <summary>
        /// Raised when the server asks this client to run a function on a host printer.
        /// </summary>
        event EventHandler<LantavoHostPrinterFunctionEventArgs> ExecuteHostPrinterFunctionRequested;

        /// <summary>
        /// Raised when the server asks this client to reset a host printer counter.
        /// </summary>
        event EventHandler<LantavoHostPrinterResetCounterEventArgs> ExecuteHostPrinterResetCounterRequested;

        /// <summary>
        /// Informiert den Server über den Fakt, dass ein Drucker gefunden wurde, der nicht von MW8k ausgelesen wurde.
        /// </summary>
        /// <param name="detectedPrinter">"Fingerprint" des Druckers.</param>
        void InformServerOnDetectedPrinter(string detectedPrinter);

        /// <summary>
        /// Passes a changed state info for the printer with the given id to the controller.
        /// </summary>
        void PrinterStateInfoChanged(long printerId, LantavoPrinterStateInfo printerState);
    }
}
