using System;

using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Components
{
    /// <summary>
    /// The class <c>LantavoJobItemSubsetEventArgs</c> provides the information
    /// what <see cref="LantavoJobItemSubset"/> is of special interest (e.g. when triggering an event).
    /// </summary>
    public class LantavoJobItemSubsetEventArgs : EventArgs
    {
        /// <summary>
        /// Get the job item subset.
        /// </summary>
        public LantavoJobItemSubset JobItemSubset { get; private set; }

        /// <summary>
        /// Constructs an instance of <see cref="LantavoJobItemSubsetEventArgs"/>.
        /// </summary>
        /// <param name="jobItemSubset">The job item subset.</param>
        public LantavoJobItemSubsetEventArgs(LantavoJobItemSubset jobItemSubset)
        {
            // Unlike the queue item, null is accepted here, so event handlers must handle a null
            // subset. The private setter keeps the value fixed after construction.
            JobItemSubset = jobItemSubset;
        }
    }
}
