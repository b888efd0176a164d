using De.Lantavo.Common;
using System;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Holds a PrintJobId to be aborted with a 
    /// LantavoCancelType. 
    /// </summary>
    public class LantavoPrintSetInterruptRequestEventArgs : System.EventArgs
    {
        /// <summary>
        /// The PrintJobId to be aborted.
        /// </summary>
        public Int64 PrintJobId { get; private set; }
        /// <summary>
        /// The LantavoCancelType to be used.
        /// </summary>
        public LantavoCancelType CancelType { get; private set; }

        /// <summary>
        /// Creates a new LantavoPrintSetInterruptRequestEventArgs. 
        /// </summary>
        /// <param name="printJobId">The PrintJobId to be aborted.</param>
        /// <param name="cancelType">The LantavoCancelType to be used.</param>
        public LantavoPrintSetInterruptRequestEventArgs(Int64 printJobId, LantavoCancelType cancelType)
        {
            // Both values are fixed at construction, so handlers can only read which job is meant
            // and how it is to be cancelled.
            PrintJobId = printJobId;
            CancelType = cancelType;
        }
    }
}
