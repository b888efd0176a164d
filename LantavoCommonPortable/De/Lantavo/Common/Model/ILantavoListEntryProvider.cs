using System.Collections.ObjectModel;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Gives the active list entries of one kind (presets, fonts, images, ...) and finds them by id.
    /// Callers reading <see cref="ActiveListEntries"/> from another thread lock on
    /// <see cref="Synchronization"/>.
    /// </summary>
    public interface ILantavoListEntryProvider<T> where T : ILantavoListEntry
    {
        object Synchronization { get; }

        ReadOnlyObservableCollection<T> ActiveListEntries { get; }

        T FindActiveListEntryById(int id);

        T FindAllListEntryById(int id);
    }
}
