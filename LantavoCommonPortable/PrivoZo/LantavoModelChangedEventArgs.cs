/*
 * Carries the id of a changed job and the category of the change as read-only values for
 * model-changed event handlers.
 */
using System;
using De.Lantavo.Client.Common;

namespace PrivoZo
{
    public class LantavoModelChangedEventArgs : EventArgs
    {

        public long JobId { get; private set; }
        public LantavoJobChangeCategory JobChangeCategory { get; private set; }
        public LantavoModelChangedEventArgs(long jobId, LantavoJobChangeCategory jobChangeCategory)
        {
            JobId = jobId;
            JobChangeCategory = jobChangeCategory;
        }
    }
}
