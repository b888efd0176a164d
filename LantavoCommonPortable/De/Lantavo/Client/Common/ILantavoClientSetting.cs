/*
 * Client-wide setting contract: client id and type, a list of connection settings with one active,
 * and change events. The list is a ReadOnlyObservableCollection, so callers can watch it but
 * cannot add to it directly. Renaming, updating and removing go through the methods here, which
 * name the entry by display name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoClientSetting : INotifyPropertyChanged
    {
        Guid ClientId { get; }
        LantavoClientTypes ClientType { get; }

        ReadOnlyObservableCollection<ILantavoClientConnectionSettingReadOnly> ConnectionSettings { get; }
        ILantavoClientConnectionSettingReadOnly ActiveConnectionSetting { get; }
        bool ActiveConnectionSettingNullAllowed { get; }

        bool WorkingScanOnly { get; }

        event EventHandler<ActiveConnectionSettingChangedEventArgs> ActiveConnectionSettingChanged;
        event EventHandler<EventArgs> ClientSettingChanged;

        bool ContainsConnectionSetting(string settingDisplayName);

        ILantavoClientConnectionSettingReadOnly GetConnectionSetting(string settingDisplayName);

        bool RenameConnectionSetting(string settingDisplayName, string newDisplayName);

        /// <summary>
        /// Unlike the overload below, no display name is passed; only newValues identifies the
        /// entry.
        /// </summary>
        bool UpdateConnectionSetting(ILantavoClientConnectionSettingReadOnly newValues);

        bool UpdateConnectionSetting(string settingDisplayName, ILantavoClientConnectionSettingReadOnly newValues);
        
        bool RemoveConnectionSetting(string settingDisplayName);

        /// <summary>
        /// This one returns nothing, unlike the other name-keyed methods, which report a bool.
        /// </summary>
        void SetActiveConnectionSetting(string settingDisplayName);

        /// <summary>
        /// Returns the concrete LantavoClientConnectionSetting rather than the read-only interface.
        /// </summary>
        LantavoClientConnectionSetting CreateNewConnectionSetting(string displayNamePrefix);

        bool SetConnectionSettingWorkingOffline(string settingDisplayName, bool workingOffline);
    }
}
