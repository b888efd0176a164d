/*
 * Event data carrying a single key-code string, fixed at construction and exposed read-only.
 */
using System;

namespace De.Lantavo.Client.Common
{
    public class DesiredKeyCodeChangedEventArgs : EventArgs
    {
        #region Variables

        private string desiredKeyCode;
        #endregion
        #region Properties

        public string DesiredKeyCode { get { return this.desiredKeyCode; } }
        #endregion
        #region Construction / Destruction

        public DesiredKeyCodeChangedEventArgs(string desiredKeyCode)
        {
            this.desiredKeyCode = desiredKeyCode;
        }
        #endregion
    }
}
