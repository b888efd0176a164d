using System;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Printer
{
    /// <summary>
    /// Represents an <see cref="EventArgs"/> for the BidiFaulted event.
    /// </summary>
    public class LantavoBidiFaultedEventArgs : EventArgs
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
        /// Initializes a new instance of the <see cref="LantavoBidiFaultedEventArgs"/> class.
        /// </summary>
        /// <param name="bidiHandle">The 'Bidi' handle</param>
        /// <param name="printerStateInfo">The printer state info</param>
        public LantavoBidiFaultedEventArgs(ILantavoBidiHandle bidiHandle, LantavoPrinterStateInfo printerStateInfo)
        {
            // No null check is made here; handlers of the faulted event must allow for either
            // value being null.
            BidiHandle = bidiHandle;
            PrinterStateInfo = printerStateInfo;
        }
    }
}
