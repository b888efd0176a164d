using De.Lantavo.Common.Model;
using System;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Contains the request, as well as whether or not the request was accepted or not.
    /// </summary>
    /// <remarks>
    /// For the server, "Accepted" means, that the receive request was accepted, that means
    /// the event handler was able to initiate the receive of the print set.
    /// </remarks>
    public class LantavoPrintSetReceiveRequestEventArgs : System.EventArgs
    {
        /// <summary>
        /// The LantavoPrintSet to be received.
        /// </summary>
        public LantavoPrintSet PrintSet { get; private set; }
        /// <summary>
        /// Is true if the receive is accepted, false if not. Otherwise it is null;
        /// </summary>
        public Boolean? Accepted { get; set; }

        /// <summary>
        /// Creates a new LantavoPrintSetReceiveRequestEventArgs object.
        /// </summary>
        /// <param name="printSet">
        /// The LantavoPrintSet that *should* be received.
        /// </param>
        public LantavoPrintSetReceiveRequestEventArgs(LantavoPrintSet printSet, Boolean? accepted)
        {
            PrintSet = printSet;
            // Accepted stays writable so a handler can report its answer through this same
            // instance, while PrintSet is fixed. The initial value is kept until a handler sets
            // true or false.
            Accepted = accepted;
        }
    }
}
