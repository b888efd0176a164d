using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Stellt Funktionen bereit um ListEntry-basierte Daten zu verwalten.
    /// </summary>
    public interface ILantavoListEntryController<T> : ILantavoControllerBase, ILantavoDownloadAcceptor, ILantavoListEntryProvider<T> where T : ILantavoListEntry
    {
        /// <summary>
        /// Lock-Objekt für threadsichere Zugriffe auf die Auflistungen der Elemente. Siehe auch: <see cref="ILantavoListEntryController{T}.AllListEntries"/>, <see cref="ILantavoListEntryController{T}.VisibleListEntries"/>
        /// und <see cref="ILantavoListEntryController{T}.ActiveListEntries"/>.
        /// </summary>
        object Synchronization { get; }

        /// <summary>
        /// Gibt alle Elemente zurück.
        /// </summary>
        /// <remarks>Für Änderungen an der Auflistung muss das Element <see cref="ILantavoListEntryController{T}.Synchronization"/> zunächst mithilfe der lock-Anweisung gesperrt werden, ggf.
        /// nachdem mithilfe der asychronen Methode <see cref="ILantavoDownloadAcceptor.WaitForDownloadCompleteAsync"/> sichergestellt ist, dass keine andere Instanz
        /// des Objekts gerade einen Download-Update durchführt.</remarks>
        ReadOnlyObservableCollection<T> AllListEntries { get; }

        /// <summary>
        /// Gibt alle Elemente zurück, die das Attribut <code>ILantavoListEntry.Visible == true</code> haben.
        /// </summary>
        /// <remarks>Für Änderungen an der Auflistung muss das Element <see cref="ILantavoListEntryController{T}.Synchronization"/> zunächst mithilfe der lock-Anweisung gesperrt werden, ggf.
        /// nachdem mithilfe der asychronen Methode <see cref="ILantavoDownloadAcceptor.WaitForDownloadCompleteAsync"/> sichergestellt ist, dass keine andere Instanz
        /// des Objekts gerade einen Download-Update durchführt.</remarks>
        ReadOnlyObservableCollection<T> VisibleListEntries { get; }

        /// <summary>
        /// Gibt alle Elemente zurück, die nicht das Attribut <code>ILantavoListEntry.Deleted == true</code> haben.
        /// </summary>
        /// <remarks>Für Änderungen an der Auflistung muss das Element <see cref="ILantavoListEntryController{T}.Synchronization"/> zunächst mithilfe der lock-Anweisung gesperrt werden, ggf.
        /// nachdem mithilfe der asychronen Methode <see cref="ILantavoDownloadAcceptor.WaitForDownloadCompleteAsync"/> sichergestellt ist, dass keine andere Instanz
        /// des Objekts gerade einen Download-Update durchführt.</remarks>
        ReadOnlyObservableCollection<T> ActiveListEntries { get; }

        /// <summary>
        /// Fügt einen <see cref="ILantavoListEntry"/>-Datensatz hinzu. Falls dieser Datensatz bereits existiert, wird der Datensatz auf den Wert von entry aktualisiert.
        /// </summary>
        /// <param name="entry">Zu speichernder Datensatz, hat die Id des Datensatz, das <see cref="ILantavoListEntry.MetaData"/> muss gültige Daten enthalten. Für Änderungen muss die Version aktuell sein.
        /// Zur Erweiterung erstmal <see cref="ILantavoListEntry"/> verwenden.
        /// </param>
        /// <returns>Liefert eine Auflistung (id, version, hasBeenReassigned) des Datensatzes und ggf. verbundener Datensätze. Die version ist gültig sofern bei der Übergabe
        /// eine gültige Version übergeben wird. hasBeenReassigned == true, wenn die Id des Ursprungsdatensatzes innerhalb der Datenbank geändert wurde.</returns>
        Task<IEnumerable<(string, int, bool)>> AddOrUpdateListEntryAsync(T entry);

        /// <summary>
        /// Batch form of AddOrUpdateListEntryAsync with the same rules per entry: each needs its id
        /// and valid MetaData, and updates need the current version. The result holds one (id,
        /// version, hasBeenReassigned) tuple per stored or linked record, so its count need not
        /// match the input count.
        /// </summary>
        Task<IEnumerable<(string, int, bool)>> AddOrUpdateListEntriesAsync(IEnumerable<T> entries);

        /// <summary>
        /// Overload for entries typed only as ILantavoListEntry, so mixed or base-typed records can be
        /// stored through a typed controller. Each entry carries the same id, MetaData and version
        /// rules as the typed batch.
        /// </summary>
        Task<IEnumerable<(string, int, bool)>> AddOrUpdateListEntriesAsync(IEnumerable<ILantavoListEntry> entries);

        /// <summary>
        /// Wird bei erfolgreicher Aktualisierung von <see cref="AllListEntries"/> ausgelöst.
        /// </summary>
        event EventHandler<EventArgs> AllListEntriesUpdatedSuccessfully;

        /// <summary>
        /// Wird bei erfolgreicher Aktualisierung von <see cref="VisibleListEntries"/> ausgelöst.
        /// </summary>
        event EventHandler<EventArgs> VisibleListEntriesUpdatedSuccessfully;

        /// <summary>
        /// Wird bei erfolgreicher Aktualisierung einer Liste <see cref="AllListEntries"/>, <see cref="VisibleListEntries"/> oder <see cref="ActiveListEntries"/> ausgelöst.
        /// </summary>
        event EventHandler<EventArgs> ListEntriesUpdated;

        /// <summary>
        /// Wird bei erfolgreicher Aktualisierung von <see cref="ActiveListEntries"/> ausgelöst.
        /// </summary>
        event EventHandler<EventArgs> ActiveListEntriesUpdatedSuccessfully;
    }
}
