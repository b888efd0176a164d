/*
 * Event-argument types for printer events pushed by the print service: an added or changed
 * printer, a deleted printer's id, and requests to run a host printer function or reset a counter
 * on a printer given by id. All are DataContracts whose [DataMember] properties have private
 * setters, so values are assigned only in the constructor or by deserialization.
 */
using System;
using System.Runtime.Serialization;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common {

    /// <summary>
    /// Used for the event LantavoService.PrinterChanged (print service has changed a printer).
    /// </summary>
    [DataContract]
    public class LantavoPrinterChangedEventArgs : EventArgs {
        /// <summary>
        /// The global:: prefix makes the compiler resolve De.Lantavo.Printer from the root
        /// namespace, not relative to the enclosing De.Lantavo.Common namespace.
        /// </summary>
        [DataMember]
        public global::De.Lantavo.Printer.LantavoInstalledPrinter Printer { get; private set; }

        public LantavoPrinterChangedEventArgs(global::De.Lantavo.Printer.LantavoInstalledPrinter printer) {
            this.Printer = printer;
        }
    }

    /// <summary>
    /// Used for the event LantavoService.PrinterDeleted (print service has deleted a printer).
    /// </summary>
    [DataContract]
    public class LantavoPrinterDeletedEventArgs : EventArgs {
        [DataMember]
        public long PrinterId { get; private set; }

        public LantavoPrinterDeletedEventArgs(long printerId) {
            this.PrinterId = printerId;
        }
    }

    /// <summary>
    /// Used for the event LantavoService.HostPrinterFunction
    /// </summary>
    [DataContract]
    public class LantavoHostPrinterFunctionEventArgs : EventArgs {
        [DataMember]
        public long PrinterId { get; private set; }
        [DataMember]
        public LantavoOpenApiExecuteFunction RequestedFunction { get; private set; }
        /// <summary>
        /// Plain integer passed along with RequestedFunction; nothing here checks its range or ties
        /// its meaning to the function chosen.
        /// </summary>
        [DataMember]
        public int Parameter { get; private set; }

        public LantavoHostPrinterFunctionEventArgs(long printerId, LantavoOpenApiExecuteFunction requestedFunction, int parameter) {
            this.PrinterId = printerId;
            this.RequestedFunction = requestedFunction;
            this.Parameter = parameter;
        }
    }

    /// <summary>
    /// Used for the event LantavoService.HostPrinterResetCounter
    /// </summary>
    [DataContract]
    public class LantavoHostPrinterResetCounterEventArgs : EventArgs {
        [DataMember]
        public long PrinterId { get; private set; }
        /// <summary>
        /// Names which counter to reset on the printer given by PrinterId.
        /// </summary>
        [DataMember]
        public LantavoOpenApiCounters Counter { get; private set; }

        public LantavoHostPrinterResetCounterEventArgs(long printerId, LantavoOpenApiCounters counter) {
            this.PrinterId = printerId;
            this.Counter = counter;
        }
    }
}
