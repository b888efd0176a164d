/*
 * Carries the newly active connection setting, and whether a fresh logon is needed, to change
 * handlers; the constructor fixes both values because the setters are private.
 */
using System;

namespace De.Lantavo.Client.Common
{
    public class ActiveConnectionSettingChangedEventArgs : EventArgs
    {
        public ILantavoClientConnectionSettingReadOnly ConnectionSetting { get; private set; }
        public bool LogonRequired { get; private set; }

        public ActiveConnectionSettingChangedEventArgs(ILantavoClientConnectionSettingReadOnly activeConnectionSetting, bool newLogonRequired)
        {
            this.ConnectionSetting = activeConnectionSetting;
            this.LogonRequired = newLogonRequired;
        }
    }
}
