using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace De.Lantavo.Common
{
    // Helpers the WPF client (018) calls on lists.
    public static partial class LantavoCollectionExtensions
    {
        /// <summary>
        /// UpdateSortedFrom without updating the kept instances: target items without a match are
        /// handed to removed, an incoming item equal to a kept one to afterUpdate(kept, incoming).
        /// </summary>
        public static bool UpdateSortedCollectionFrom<T>(this IList<T> target, IEnumerable<T> source,
            IComparer<T> comparer = null, Action<T> removed = null, Action<T, T> afterUpdate = null)
        {
            return UpdateSortedFrom(target, source, null, comparer, removed, afterUpdate);
        }

        /// <summary>True if index is a valid position in the collection.</summary>
        public static bool IsInRange<T>(this ICollection<T> collection, int index)
        {
            return collection != null && index >= 0 && index < collection.Count;
        }

        /// <summary>Replaces the content of target by the items of source.</summary>
        public static void ReplaceCollection<T>(this ICollection<T> target, IEnumerable<T> source)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (source == null) throw new ArgumentNullException(nameof(source));
            target.Clear();
            foreach (T item in source)
            {
                target.Add(item);
            }
        }

        /// <summary>
        /// Moves the given items (keeping their order): relative moves step each of them by value
        /// places, stopping at the ends without passing another moved item; other moves place them
        /// at value as <see cref="Move{T}(ObservableCollection{T}, IEnumerable{T}, int)"/> does
        /// (0 = first, int.MaxValue = last).
        /// </summary>
        public static void Move<T>(this ObservableCollection<T> collection, IEnumerable<T> items, int value, bool relative)
        {
            if (!relative)
            {
                collection.Move(items, value);
                return;
            }
            if (collection == null || items == null || value == 0) return;
            List<T> moving = items.Where(x => x != null && collection.Contains(x)).Distinct().OrderBy(collection.IndexOf).ToList();
            if (value > 0)
            {
                moving.Reverse();
            }
            int bound = value > 0 ? collection.Count - 1 : 0;
            foreach (T item in moving)
            {
                int oldIndex = collection.IndexOf(item);
                int newIndex = value > 0 ? Math.Min(bound, oldIndex + value) : Math.Max(bound, oldIndex + value);
                if (newIndex != oldIndex)
                {
                    collection.Move(oldIndex, newIndex);
                }
                bound = value > 0 ? newIndex - 1 : newIndex + 1;
            }
        }
    }
}
