/*
 * Event data pairing an id with an integer result, both stored unchanged and read-only.
 */
using System;

namespace De.Lantavo.Client.Common
{
    public class LantavoEmailResultEventArgs : EventArgs
    {
        #region Properties

        public Guid Id { get; private set; }
        public int SmtpResult { get; private set; }
        #endregion
        #region Construction / Destruction

        public LantavoEmailResultEventArgs(Guid id, int result)
        {
            this.Id = id;
            this.SmtpResult = result;
        }
        #endregion
    }
}
