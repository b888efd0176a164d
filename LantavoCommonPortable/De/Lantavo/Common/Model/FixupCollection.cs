/*
 * An observable collection that ignores inserts of items it already holds, and clears by removing
 * items one at a time.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A Collection class that does not allow double entries.
    /// </summary>
    public class FixupCollection<T> : ObservableCollection<T>
    {
        protected override void ClearItems()
        {
            // Iterates a copy so that Remove can change the collection inside the loop, and each
            // removal raises its own notification.
            foreach (T item in new List<T>(this))
            {
                Remove(item);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            if (!Contains(item))
            {
                base.InsertItem(index, item);
            }
        }
    }
}
