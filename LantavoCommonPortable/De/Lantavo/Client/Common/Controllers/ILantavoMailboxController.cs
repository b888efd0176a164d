using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PrivoZo.Helpers;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Funktionensdefinition zur Interaktion mit serverseitigen Ausgabemulden.
    /// </summary>
    public interface ILantavoMailboxController : ILantavoController, ILantavoServiceCallbackMailbox
    {
        /// <summary>
        /// Alle Mulden.
        /// </summary>
        ObservableCollection<LantavoMailboxInfo> AllMailboxes { get; }

        /// <summary>
        /// Für den Client verfügbare Mulden.
        /// </summary>
        ObservableCollection<LantavoMailboxInfo> AvailableMailboxes { get; }

        /// <summary>
        /// All available mailbox types.
        /// </summary>
        ObservableCollection<LantavoExtendedMailboxType> AvailableMailboxModules { get; }

        /// <summary>
        /// Ruft bei einem unterstützten System das Dateisystem ab.
        /// </summary>
        /// <param name="mailboxKey">Id der Mulde</param>
        void SetCurrentDirectory(Guid mailboxKey, LantavoMailboxObject directory);
        /// <summary>
        /// Ruft bei einem unterstützten System das übergeordnete Verzeichnis ab.
        /// </summary>
        /// <param name="mailboxKey">Id der Mulde</param>
        void SetCurrentDirectoryToParent(Guid mailboxKey, LantavoMailboxObject directory);
        /// <summary>
        /// Ruft bei einem unterstützten System ein Stammverzeichnis ab.
        /// </summary>
        /// <param name="mailboxKey">Id der Mulde</param>
        void SetCurrentDirectoryToRoot(Guid mailboxKey, LantavoMailboxInfo mailbox);

        /// <summary>
        /// Gibt die <see cref="LantavoMailboxHelper"/>-Instanz zurück, die der übergebenen Id entspricht.
        /// </summary>
        /// <returns>Ergebnis der Operation, ggf. null, falls es keine Instanz mit der Id gibt.</returns>
        LantavoMailboxHelper GetMailboxHelper(Guid mailboxKey);

        /// <summary>
        /// Entfernt den <see cref="LantavoMailboxHelper"/> mit der übergebenen Id.
        /// </summary>
        /// <param name="mailboxKey">Id des Eintrags.</param>
        /// <returns>true, wenn der Eintrag erfolgreich entfernt wurde, sonst false.</returns>
        bool RemoveMailboxHelper(Guid mailboxKey);

        /// <summary>
        /// Gibt die <see cref="LantavoMailboxHelper"/>-Instanz zurück, in dem die Children-Auflistung die übergebene Eigenschaft hat.
        /// </summary>
        /// <returns>Instanz der Entspreschenden <see cref="LantavoMailboxHelper"/>-Instanz.</returns>
        LantavoMailboxHelper GetMailboxHelperByChildrenObject(object children);


        /// <summary>
        /// Gibt die Id einer <see cref="LantavoMailboxHelper"/>-Instanz zurück, in dem die Children-Auflistung die übergebene Eigenschaft hat.
        /// </summary>
        /// <returns>Id der entsprechenden Mulde.</returns>
        Guid GetMailboxKeyByChildrenObject(object children);

        /// <summary>
        /// Gibt die Id einer <see cref="LantavoMailboxHelper"/>-Instanz zurück, in dem die Children-Auflistung die übergebene Eigenschaft hat.
        /// </summary>
        /// <returns>Id der entsprechenden Mulde.</returns>
        Guid GetMailboxKeyByMailboxHelper(object mailboxHelper);

        /// <summary>
        /// Verwendet die lokale Auflistung AllMailboxes und fügt den übergebenen Datensatz ein bzw. aktualisiert diesen.
        /// </summary>
        /// <param name="mailbox">Mailbox, die eine gültige Id haben muss.</param>
        void AddOrUpdateListEntry(LantavoMailboxInfo mailbox);

        /// <summary>
        /// Finalizes the authentication phase of a mailbox.
        /// </summary>
        /// <param name="mailboxKey">Id of a mailbox.</param>
        /// <param name="canceled">Authentication process was canceled from the user so the folder choose dialog must be closed.</param>
        void FinishMailboxAuthenticationNeeded(Guid mailboxKey, bool canceled);

        /// <summary>
        /// Passes an authentication code to a dispatcher.
        /// </summary>
        /// <param name="requestId">Id of a dispatcher.</param>
        /// <param name="code">Authentication code.</param>
        void DispatchAuthorizationCode(Guid requestId, string code);

        /// <summary>
        /// Finishes (successfully or unsuccessfully) an authorization process.
        /// </summary>
        /// <param name="requestId">Id of a dispatcher.</param>
        void DispatchAuthorizationCompleted(Guid requestId);

        /// <summary>
        /// Creates a new mailbox (for a specified type).
        /// </summary>
        /// <param name="mailboxType">Mailbox type of a new mailbox.</param>
        /// <returns>Reference to a new mailbox.</returns>
        LantavoMailboxInfo CreateNewMailbox(LantavoMailboxType mailboxType);

        /// <summary>
        /// Führt beim Server ein Löschen aller Dateien aus.
        /// </summary>
        /// <param name="mailboxId">Id der Mulde.</param>
        void EmptyMailbox(int mailboxId);

        /// <summary>
        /// Führt beim Server ein Transfer nach der übergebenen Datei aus.
        /// </summary>
        /// <param name="mailboxId">Id der Mulde.</param>
        /// <param name="targetFile">Datei, die den neuen Transferordner angibt.</param>
        void TransferMailbox(int mailboxId, ILantavoFileInfo targetFile);

        /// <summary>
        /// Testet die existierende Verbindung für ein Postfach.
        /// </summary>
        /// <param name="mailboxHelperKey">Id des LantavoMailboxHelper.</param>
        /// <param name="mailboxId">Id der Mulde.</param>
        void TestMailboxConnection(Guid mailboxHelperKey, int mailboxId);

        /// <summary>
        /// Testet die übergebene Verbindung.
        /// </summary>
        /// <param name="mailboxHelperKey">Id des LantavoMailboxHelper.</param>
        /// <param name="mailboxId">Id der Mulde.</param>
        void TestMailboxConnectionExplicit(Guid mailboxHelperKey, int mailboxId, string parameter);

        /// <summary>
        /// Überträgt eine Dateiliste von einem Ordner anhand der Kategorie an die Mulde.
        /// </summary>
        /// <param name="requestedFileType">Kategorie der Dateien (z.B. ICC-Profile).</param>
        /// <param name="mailboxId">Id der Mulde.</param>
        /// <param name="path">Absoluter Pfad, in dem sich die Dateien befsondern.</param>
        void CustomFilesToMailbox(Guid requestId, LantavoCustomUploadCategory requestedFileType, int mailboxId, string path);

        /// <summary>
        /// Wird geworfen, wenn eine Datei beim Server für einen Upload abgelegt wurde, z.B. durch einen Scan-Job(s.
        /// a. <see cref="LantavoServerFileUploadFinishedEventArgs"/>)/
        /// </summary>
        event EventHandler<LantavoServerFileUploadFinishedEventArgs> ServerFileUploadFinished;

        /// <summary>
        /// Fetches the root objects of a mailbox and reports them through the callback, not a
        /// return value. Callers must handle both the object list and the LantavoMailboxError passed
        /// alongside it.
        /// </summary>
        void GetRootObjectForMailboxRoot(int mailboxId, Action<IEnumerable<LantavoMailboxObject>, LantavoMailboxError> callback);
        /// <summary>
        /// Fetches the children of a mailbox object through the callback. As with the root call,
        /// the result arrives as an object list together with an LantavoMailboxError.
        /// </summary>
        void GetChildrenForMailboxObject(LantavoMailboxObject parent, Action<IEnumerable<LantavoMailboxObject>, LantavoMailboxError> callback);

        /// <summary>
        /// Checks the scan-to-file destination that results from a scan setting, the current naming
        /// schema and the naming schema counter, for the mailbox with the given helper key.
        /// </summary>
        void TestScanToFileDestinationPath(Guid mailboxKey, LantavoScanSetting scanSetting, string currentNamingSchema, int namingSchemaCounter);

        /// <summary>
        /// Drops the last valid state kept for the mailbox with this id, so the next use does not
        /// rely on it.
        /// </summary>
        void InvalidateLastValidState(int mailboxId);
    }
}
