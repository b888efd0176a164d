/*
 * Holds a client's fixed settings-file location and connection hook: the constructor stores each
 * argument once into a get-only property, so an instance never changes after construction.
 */
using System;
using System.ServiceModel;

#pragma warning disable CS1591
namespace De.Lantavo.Client.Common
{
    public class LantavoClientSettingStaticData
    {
        #region properties

        public De.Lantavo.Common.LantavoClientTypes ClientType { get; }

        public System.Environment.SpecialFolder Folder { get; }

        public string DirectoryName { get; }

        public string FileName { get; }

        public bool OverrideHost { get; }

        public string FileNameKey { get; }

        /// <summary>
        /// Can be null, because the constructor stores whatever value it is given.
        /// </summary>
        public Action<LantavoClientConnectionSetting> AdjustConnectionSetting { get; }
        #endregion
        #region constructor(s) and destructor(es)

        /// <summary>
        /// The fallback directory and file names become DirectoryName and FileName unchanged, and
        /// the key becomes FileNameKey; no argument is checked, so null strings or a null callback
        /// are kept as null.
        /// </summary>
        public LantavoClientSettingStaticData(De.Lantavo.Common.LantavoClientTypes clientType,
                                          System.Environment.SpecialFolder folder,
                                          string fallbackDirectoryName,
                                          string fallbackSettingFileName,
                                          bool overrideHost,
                                          string settingFileNameKey,
                                          Action<LantavoClientConnectionSetting> adjustConnectionSetting)
        {
            this.ClientType = clientType;
            this.Folder = folder;
            this.DirectoryName =
                fallbackDirectoryName;
            this.FileName =
                fallbackSettingFileName;
            this.OverrideHost = overrideHost;
            this.FileNameKey = settingFileNameKey;
            this.AdjustConnectionSetting = adjustConnectionSetting;
        }
        #endregion
    }
}
#pragma warning restore CS1591
