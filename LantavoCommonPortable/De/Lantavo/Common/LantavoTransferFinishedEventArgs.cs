using System;

namespace De.Lantavo.Common {

    /// <summary>
    /// Used for transfer events including job progress, file transfer, settings and page mail.
    /// </summary>
    public class LantavoTransferFinishedEventArgs : EventArgs {

        /// <summary>
        /// Carries no data; handlers only learn that the transfer finished, not which one or how.
        /// </summary>
        public LantavoTransferFinishedEventArgs() {
        }
    }
}
