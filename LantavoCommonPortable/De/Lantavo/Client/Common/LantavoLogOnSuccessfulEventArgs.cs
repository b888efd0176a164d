/*
 * Event data holding the claims from a successful log-on, stored as given and possibly null.
 */
using De.Lantavo.Common;
using System;
using System.Collections.Generic;

namespace De.Lantavo.Client.Common
{
    public class LantavoLogOnSuccessfulEventArgs : EventArgs
    {
        #region Properties

        public IEnumerable<LantavoClaim> Claims { get; private set; }
        #endregion
        #region Construction / Destruction

        public LantavoLogOnSuccessfulEventArgs(IEnumerable<LantavoClaim> claims)
        {
            this.Claims = claims;
        }
        #endregion
    }
}
