using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Access to system settings, key code, network, time, domain membership and reboot on the
    /// server.
    /// </summary>
    public interface ILantavoSettingController : ILantavoController, ILantavoServiceCallbackSetting
    {
        /// <summary>
        /// True when KeyCodeData holds valid data.
        /// </summary>
        bool KeyCodeDataValid { get; }

        LantavoDomainInformation DomainInformation { get; }

        /// <summary>
        /// Retrieve the full current printer configuration.
        /// </summary>
        LantavoSystemSetting Setting { get; }

        /// <summary>
        ///     Retrieve the full static printer configuration.
        /// </summary>
        LantavoSystemSettingStatic StaticSetting { get; }

        /// <summary>
        ///     Retrieve the list of available notification placeholders.
        /// </summary>
        ObservableCollection<LantavoNotificationPlaceholder> NotificationPlaceholders { get; }

        /// <summary>
        ///     Retrieve the list of available stamp placeholders.
        /// </summary>
        ObservableCollection<LantavoPlaceholder> StampPlaceholders { get; }

        /// <summary>
        /// Informations about the printers keycode
        /// </summary>
        LantavoKeyCodeData KeyCodeData { get; }

        /// <summary>
        /// True when a reboot is needed before pending changes take effect.
        /// </summary>
        bool RebootPending { get; }

        /// <summary>
        /// Number of database tasks still waiting in the server queue.
        /// </summary>
        int DatabaseTasksQueueCount { get; }

        /// <summary>
        /// Raised with the result of a test email, which is matched to the caller by the
        /// interactionId passed to SendTestEmail or SendTestNotificationEmail.
        /// </summary>
        event EventHandler<LantavoEmailResultEventArgs> TestEmailSent;

        /// <summary>
        /// Codet den aktuellen Drucker frei.
        /// </summary>
        /// <param name="keyCode">Der im Portal ausgestellte KeyCode.</param>
        void SetKeyCode(string keyCode);

        /// <summary>
        /// Aktualisiert die Systemkonfiguration des Servers.
        /// </summary>
        /// <param name="setting">Alle in der Hauptkonfiguration gültigen Werte.</param>
        void UpdateSetting(LantavoSystemSetting setting);

        /// <summary>
        /// Aktualisiert die Karteneinstellungen 
        /// </summary>
        /// <param name="setting">Die Karteneinstellungen</param>
        /// <param name="mergeMode">Wie mit doppelten Karten und unbelegten Karten und gültigen Registrierungen umgegangen wird</param>
        /// <returns>true wenn Daten aktualisiert wurden</returns>
        Task<bool> UpdateCardReaderSettingAsync(LantavoCardReaderSetting setting, LantavoCardReaderSettingMergeMode mergeMode);

        /// <summary>
        /// Sendet eine (Test)-Email, ohne den Postausgang zu verwenden
        /// </summary>
        /// <param name="setting">Die SMTP-Einstellungen</param>
        /// <param name="interactionId">Eine Nummer, anhand der sich die Interaction des Aufrufers identifizieren lässt</param>
        /// <param name="recipient">Der Empfänger</param>
        /// <param name="subject">Der Betreff</param>
        /// <param name="emailBody">Der Inhalt (wird wie eine Benachrichtigung behandtelt)</param>
        void SendTestEmail(LantavoSmtpSetting setting, Guid interactionId, string recipient, string subject, string emailBody);

        /// <summary>
        /// Sends a test email for the given notification entry. The interactionId is returned in
        /// TestEmailSent so the caller can recognize its own result.
        /// </summary>
        void SendTestNotificationEmail(Guid interactionId, LantavoNotificationEntry notificationEntry);

        /// <summary>
        /// Ruft die aktuell gültigen Zeit- und TimeZoneEinstellungen vom Server ab.
        /// </summary>
        /// <returns>Die aktuell für den Server geltenden TimeSetting des Servers.</returns>
        LantavoTimeSetting RetrieveCurrentTimeSetting();

        /// <summary>
        /// Setzt die Uhrzeit des Servers.
        /// </summary>
        /// <param name="time">Aktuelle UTC-Zeit.</param>
        /// <param name="timeZoneId">Die Zeitzone (z.B."GMT Standard Time").</param>
        void SetServerTime(DateTime time, string timeZoneId);

        /// <summary>
        /// Returns the network setting that currently applies on the server.
        /// </summary>
        LantavoNetworkSetting RetrieveCurrentNetworkSetting();

        void ServiceSetNetworkSetting(LantavoNetworkSetting setting);

        /// <summary>
        /// Reboots the server. When doCleanQueue is true the queue is cleared as part of the
        /// reboot.
        /// </summary>
        void ServiceDoReboot(bool doCleanQueue);

        /// <summary>
        /// Both methods return true on success and need credentials in secureUserSetting.
        /// </summary>
        bool JoinDomainOrWorkgroup(string domainOrWorkgroupName, LantavoSecureUserSetting secureUserSetting);

        bool UnjoinDomainOrWorkgroup(LantavoSecureUserSetting secureUserSetting);
    }
}
