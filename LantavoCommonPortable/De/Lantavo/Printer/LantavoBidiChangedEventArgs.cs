using System;
using De.Lantavo.Common.Model;
namespace De.Lantavo.Printer
{
    /// <summary>
    /// Represents an <see cref="EventArgs"/> for the BidiChanged event.
    /// </summary>
    public class LantavoBidiChangedEventArgs : EventArgs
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
        /// Initializes a new instance of the <see cref="LantavoBidiChangedEventArgs"/> class.
        /// </summary>
        /// <param name="bidiHandle">The 'Bidi' handle</param>
        /// <param name="printerStateInfo">The printer state info</param>
        public LantavoBidiChangedEventArgs(ILantavoBidiHandle bidiHandle, LantavoPrinterStateInfo printerStateInfo)
        {
            // Both values are stored as given without a null check, so handlers must allow for a
            // null handle or state info.
            BidiHandle = bidiHandle;
            PrinterStateInfo = printerStateInfo;
        }
    }
}
