namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoClientSettingController<out TSetting> : ILantavoController
        where TSetting : ILantavoClientSetting
    {
        /// <summary>
        /// Covariant, so a controller of a derived setting type can be used wherever a controller
        /// of ILantavoClientSetting is expected.
        /// </summary>
        TSetting ClientSetting { get; }
        bool IsClientSettingBackedUp { get; }

        /// <summary>
        /// A long count of reconnect attempts after which the client switches to working offline.
        /// </summary>
        long MaximumReconnectIterationNumberBeforeWorkingOffline { get; }

        ILantavoClientConnectionSettingReadOnly ConnectionSettingForWorkingOffline { get; }

        bool UseADNetworkSearch { get; }

        void BackupClientSetting();

        /// <summary>
        /// Returns false when the offline connection setting could not be stored.
        /// </summary>
        bool UpdateConnectionSettingForWorkingOffline(ILantavoClientConnectionSettingReadOnly connectionSetting);
    }
}
