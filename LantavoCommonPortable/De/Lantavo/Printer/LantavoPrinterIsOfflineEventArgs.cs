using System;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Printer
{
    /// <summary>
    /// Represents an <see cref="EventArgs"/> for the PrinterIsOffline event.
    /// </summary>
    public class LantavoPrinterIsOfflineEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the 'Bidi' handle of the printer.
        /// </summary>
        public ILantavoBidiHandle BidiHandle { get; private set; }

        /// <summary>
        /// Gets the printer state info.
        /// </summary>
        public LantavoPrinterStateInfo PrinterStateInfo { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPrinterIsOfflineEventArgs"/> class.
        /// </summary>
        /// <param name="bidiHandle">The 'Bidi' handle</param>
        /// <param name="printerStateInfo">The printer state info</param>
        public LantavoPrinterIsOfflineEventArgs(ILantavoBidiHandle bidiHandle, LantavoPrinterStateInfo printerStateInfo)
        {
            // Stored as given with no null check, so a handler may receive a null handle or state
            // info and must check before use.
            BidiHandle = bidiHandle;
            PrinterStateInfo = printerStateInfo;
        }
    }
}
