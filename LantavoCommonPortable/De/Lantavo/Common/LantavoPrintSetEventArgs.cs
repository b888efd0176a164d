/*
 * Event-argument types for print sets and print jobs: a received print set, a printer id for a
 * test submission, and a print job id with its cancel type. Each is a DataContract whose
 * [DataMember] properties have private setters, so they are set only in the constructor or by the
 * serializer when reading them back.
 */
using System;
using System.Runtime.Serialization;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common {

    /// <summary>
    /// Used for the event LantavoService.PrintSetReceived
    /// </summary>
    [DataContract]
    public class LantavoPrintSetReceivedEventArgs : EventArgs {
        [DataMember]
        public LantavoPrintSet PrintSet { get; private set; }

        public LantavoPrintSetReceivedEventArgs(LantavoPrintSet printSet) {
            this.PrintSet = printSet;
        }
    }

    /// <summary>
    /// Used for the event LantavoService.PrintSetTest
    /// </summary>
    [DataContract]
    public class LantavoPrintSetTestEventArgs : EventArgs {
        [DataMember]
        public long PrinterId { get; private set; }

        public LantavoPrintSetTestEventArgs(long printerId) {
            this.PrinterId = printerId;
        }
    }

    /// <summary>
    /// Used for the event LantavoService.PrintJobInterrupted
    /// </summary>
    [DataContract]
    public class LantavoPrintJobInterruptedEventArgs : EventArgs {
        [DataMember]
        public long PrintJobId { get; private set; }
        /// <summary>
        /// Sent with PrintJobId; both are fixed at construction and serialized together, so a
        /// receiver gets the job and the kind of cancellation in one object.
        /// </summary>
        [DataMember]
        public LantavoCancelType CancelType { get; private set; }

        public LantavoPrintJobInterruptedEventArgs(long printJobId, LantavoCancelType cancelType) {
            this.PrintJobId = printJobId;
            this.CancelType = cancelType;
        }
    }
}
