using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Stellt Funktionen einer Pseudo-Instanz für einen <see cref="ILantavoListEntryController{T}"/> bereit, z.B. für Tests.
    /// </summary>
    public interface ILantavoListEntryPseudoController<T> : INotifyPropertyChanged where T : ILantavoListEntry
    {
        /// <summary>
        /// Gets all currently available list entries, understands the <see cref="ILantavoListEntry.Deleted"/> attribute.
        /// </summary>
        ObservableCollection<T> AllListEntries { get; }

        /// <summary>
        /// Gets all list entries which are currently visible for the user.
        /// </summary>
        ObservableCollection<T> VisibleListEntries { get; }

        /// <summary>
        /// Gets all list entries which are are not deleted.
        /// </summary>
        ObservableCollection<T> ActiveListEntries { get; }

        /// <summary>
        /// Adds a list entry to the collection.
        /// </summary>
        /// <param name="entry">New list entry. Alternatively this list entry is updated if an entry with the same id already exists. The <see cref="ILantavoListEntry"/> attribute
        /// MUST have been assigned.</param>
        void AddOrUpdateListEntry(T entry);

        /// <summary>
        /// Adds a list of list entries to the collection.
        /// </summary>
        /// <param name="entries">New list entries. Alternatively these list entries are updated if entries with the same ids already exist in the collection. The <see cref="ILantavoListEntry"/> attributes
        /// MUST have been assigned.</param>
        void AddOrUpdateListEntries(IEnumerable<T> entries);

        /// <summary>
        /// Raised when the <see cref="AllListEntries"/> value has changed successfully.
        /// </summary>
        event EventHandler<EventArgs> AllListEntriesUpdatedSuccessfully;

        /// <summary>
        /// Raised when the <see cref="VisibleListEntries"/> value has changed successfully.
        /// </summary>
        event EventHandler<EventArgs> VisibleListEntriesUpdatedSuccessfully;

        /// <summary>
        /// Raised when any list was updated
        /// </summary>
        event EventHandler<EventArgs> ListEntriesUpdated;

        /// <summary>
        /// Raised when the <see cref="ActiveListEntries"/> value has changed successfully.
        /// </summary>
        event EventHandler<EventArgs> ActiveListEntriesUpdatedSuccessfully;
    }
}
