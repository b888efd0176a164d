using System;

using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Components
{
    /// <summary>
    /// The class <c>LantavoFilterChainManagerQueueItem</c>
    /// contains the information to forward a part of a
    /// frame to a filter chain.
    /// </summary>
    public class LantavoFilterChainManagerQueueItem
    {
        /// <summary>
        /// Gets the job area, to which the frame belongs.
        /// </summary>
        public LantavoJobArea JobArea { get; private set; }

        /// <summary>
        /// Gets the rectangle, which identifies the part of the
        /// frame, for which the histogram shall be calculated.
        /// </summary>
        public LantavoRelativeRectangle Rectangle { get; private set; }

        /// <summary>
        /// Gets the callback when the to be calculated histogram
        /// is ready.
        /// </summary>
        public Action<LantavoHistogram, LantavoJobArea> FinishCallback { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <c>LantavoFilterChainManagerQueueItem</c> class.
        /// </summary>
        /// <param name="jobArea">Job area, to which the frame belongs.</param>
        /// <param name="rectangle">
        /// The rectangle, which identifies the part of the frame, for which
        /// the histogram shall be calculated.
        /// </param>
        /// <param name="finishCallback">The callback when the to be calculated histogram is ready.</param>
        public LantavoFilterChainManagerQueueItem(LantavoJobArea jobArea, LantavoRelativeRectangle rectangle, Action<LantavoHistogram, LantavoJobArea> finishCallback)
        {
            // Each argument is checked before it is stored, and the setters are private, so no
            // property of a constructed item can ever be null. When several arguments are null,
            // the exception names the first one in this order.
            JobArea = jobArea ?? throw new ArgumentNullException(nameof(jobArea));
            Rectangle = rectangle ?? throw new ArgumentNullException(nameof(rectangle));
            // Because the callback is never null, whoever processes the item can invoke it
            // directly, without checking for null first.
            FinishCallback = finishCallback ?? throw new ArgumentNullException(nameof(finishCallback));
        }
    }
}
