using System;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Contains the printerId, as well as whether or not the receive test was accepted or not.
    /// The receive test has been accepted if the underlying LantavoPrintSet was accepted or if the
    /// underlying test job is in PrintJobStatusSummaryStatus.Waiting yet.
    /// </summary>
    public class LantavoPrintSetReceiveTestEventArgs : EventArgs
    {
        /// <summary>
        /// The id of the printer to start the receive test with.
        /// </summary>
        public long PrinterId { get; private set; }
        /// <summary>
        /// Is true if the receive is accepted, false if not. Otherwise it is null;
        /// </summary>
        public Boolean? Accepted { get; set; }

        /// <summary>
        /// Creates a new LantavoPrintSetReceiveTestEventArgs object.
        /// </summary>
        /// <param name="printerId">
        /// The id of the printer to start the receive test with.
        /// </param>
        public LantavoPrintSetReceiveTestEventArgs(long printerId, Boolean? accepted)
        {
            PrinterId = printerId;
            // As with the receive request, a handler writes its answer into Accepted on this
            // instance. PrinterId cannot change after construction, and null means no decision has
            // been set.
            Accepted = accepted;
        }

    }
}
