using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    ///  This class provides everything needed to work offline with files from a fixed storage
    /// </summary>
    public interface ILantavoClientOfflineServerManager
    {
        /// <summary>
        /// Offline calls serve files from fixed storage.
        /// </summary>
        bool IsOfflineServerRunning { get; }
        /// <summary>
        /// Starts the offline server for one server type.
        /// </summary>
        void StartOfflineServer(LantavoServerType serverType);
        void StopOfflineServer();
        ILantavoClientConnectionSettingReadOnly ReadConnectionSettingForWorkingOffline();
        bool WriteConnectionSettingForWorkingOffline(ILantavoClientConnectionSettingReadOnly connectionSetting);
        /// <summary>
        /// Returns a plain bool, unlike the bool? in ILantavoCommunicationContext.
        /// </summary>
        bool CopyImageFile(string sourcePath, LantavoTagType tagType, bool overwrite);
        bool WriteXmlFile<T>(T item);
        bool WriteXmlFile<T>(IEnumerable<T> items);
        /// <summary>
        /// Writes one file per list entry.
        /// </summary>
        bool WriteXmlFiles<T>(IEnumerable<T> items) where T : ILantavoListEntry;
        bool WriteCsvFile<T>(string fileNameSuffix, IEnumerable<T> items);
    }
}
