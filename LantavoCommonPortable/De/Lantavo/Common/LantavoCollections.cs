using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace De.Lantavo.Common
{
    /// <summary>
    /// ObservableCollection with range operations that notify once (Reset) instead of per item.
    /// </summary>
    [CollectionDataContract]
    public class LantavoObservableCollection<T> : ObservableCollection<T>
    {
        public LantavoObservableCollection()
        {
        }

        public LantavoObservableCollection(IEnumerable<T> items)
            : base(items ?? Enumerable.Empty<T>())
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            ReplaceItems(Items.Concat(items ?? Enumerable.Empty<T>()).ToList());
        }

        /// <summary>
        /// Replaces the whole content.
        /// </summary>
        public void ReplaceAllRange(IEnumerable<T> items)
        {
            ReplaceItems((items ?? Enumerable.Empty<T>()).ToList());
        }

        /// <summary>
        /// Makes the content equal to items position by position: equal items stay, others are
        /// replaced, surplus removed, missing added (one notification per change).
        /// </summary>
        public void ReplaceRangeSuccessively(IEnumerable<T> items)
        {
            List<T> list = (items ?? Enumerable.Empty<T>()).ToList();
            for (int i = 0; i < list.Count; i++)
            {
                if (i < Count)
                {
                    if (!EqualityComparer<T>.Default.Equals(this[i], list[i])) this[i] = list[i];
                }
                else
                {
                    Add(list[i]);
                }
            }
            while (Count > list.Count)
            {
                RemoveAt(Count - 1);
            }
        }

        private void ReplaceItems(List<T> items)
        {
            CheckReentrancy();
            Items.Clear();
            foreach (T item in items)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    /// <summary>
    /// Child collection of the job tree: its owner listens to CollectionChanged to set the
    /// parent of added elements; serialized as a plain list.
    /// </summary>
    [CollectionDataContract]
    public class LantavoTrackableCollection<T> : LantavoObservableCollection<T>
    {
        public LantavoTrackableCollection()
        {
        }

        public LantavoTrackableCollection(IEnumerable<T> items)
            : base(items)
        {
        }
    }

    /// <summary>
    /// Merging and ordering of (observable) lists in place, so bound views keep their items.
    /// </summary>
    public static partial class LantavoCollectionExtensions
    {
        /// <summary>
        /// As <see cref="UpdateFrom{T}(IList{T}, IEnumerable{T}, IEqualityComparer{T}, Action{T, T})"/>, with an
        /// updater that reports whether it changed the kept item; such a change counts as a change
        /// of the list.
        /// </summary>
        public static bool UpdateFrom<T>(this IList<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer, Func<T, T, bool> updater)
        {
            if (updater == null) return UpdateFrom(target, source, comparer, (Action<T, T>)null);
            bool itemChanged = false;
            bool listChanged = UpdateFrom(target, source, comparer, (Action<T, T>)((item, latest) => itemChanged |= updater(item, latest)));
            return listChanged || itemChanged;
        }

        /// <summary>
        /// Makes target equal to source keeping the instances of target that the comparer finds
        /// in source: those are updated by updater(current, latest) and moved to the order of
        /// source; the others are removed, new ones inserted. True if the list itself changed.
        /// </summary>
        public static bool UpdateFrom<T>(this IList<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer, Action<T, T> updater = null)
        {
            if (target == null) throw new ArgumentNullException("target");
            List<T> latest = (source ?? Enumerable.Empty<T>()).ToList();
            comparer = comparer ?? EqualityComparer<T>.Default;
            bool changed = false;

            for (int i = target.Count - 1; i >= 0; i--)
            {
                if (!latest.Contains(target[i], comparer))
                {
                    target.RemoveAt(i);
                    changed = true;
                }
            }
            for (int i = 0; i < latest.Count; i++)
            {
                int found = -1;
                for (int j = i; j < target.Count; j++)
                {
                    if (comparer.Equals(target[j], latest[i])) { found = j; break; }
                }
                if (found < 0)
                {
                    target.Insert(i, latest[i]);
                    changed = true;
                    continue;
                }
                if (updater != null && !ReferenceEquals(target[found], latest[i]))
                {
                    updater(target[found], latest[i]);
                }
                if (found != i)
                {
                    MoveItem(target, found, i);
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// UpdateFrom without updating the kept instances.
        /// </summary>
        public static bool UpdateCollectionFrom<T>(this IList<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer)
        {
            return UpdateFrom(target, source, comparer, null);
        }

        /// <summary>
        /// UpdateFrom without updating the kept instances.
        /// </summary>
        public static bool UpdateFromList<T>(this IList<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer)
        {
            return UpdateFrom(target, source, comparer, null);
        }

        /// <summary>
        /// Sorts the list in place (stable) by the comparer, with Move notifications.
        /// </summary>
        public static void ReorderCollection<T>(this IList<T> collection, IComparer<T> comparer)
        {
            if (collection == null) return;
            List<T> sorted = collection.Select((item, index) => (item, index))
                .OrderBy(x => x.item, comparer ?? Comparer<T>.Default)
                .ThenBy(x => x.index)
                .Select(x => x.item)
                .ToList();
            ApplyOrder(collection, sorted);
        }

        /// <summary>
        /// Sorts the list in place (stable) by the key; string keys compare ordinal, or
        /// ordinal ignoring case with ignoreCase.
        /// </summary>
        public static void ReorderCollection<T, TKey>(this IList<T> collection, Func<T, TKey> keySelector, bool useDescendingOrder = false, bool ignoreCase = false)
        {
            if (collection == null) return;
            if (keySelector == null) throw new ArgumentNullException("keySelector");
            IComparer<TKey> keyComparer = typeof(TKey) == typeof(string)
                ? (IComparer<TKey>)(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal)
                : Comparer<TKey>.Default;
            var keyed = collection.Select((item, index) => (item, key: keySelector(item), index));
            var ordered = useDescendingOrder
                ? keyed.OrderByDescending(x => x.key, keyComparer)
                : keyed.OrderBy(x => x.key, keyComparer);
            ApplyOrder(collection, ordered.ThenBy(x => x.index).Select(x => x.item).ToList());
        }

        /// <summary>
        /// Reverses the list in place; withMoveNotifications moves the items of an observable
        /// collection one by one instead of replacing them.
        /// </summary>
        public static void ReverseCollection<T>(this IList<T> collection, bool withMoveNotifications = false)
        {
            if (collection == null) return;
            List<T> reversed = collection.Reverse().ToList();
            if (withMoveNotifications)
            {
                ApplyOrder(collection, reversed);
                return;
            }
            for (int i = 0; i < reversed.Count; i++)
            {
                collection[i] = reversed[i];
            }
        }

        /// <summary>
        /// Merges source into the sorted target (order by comparer, default: the items' own
        /// comparison, which throws ArgumentException for items that are not comparable). An item
        /// comparing equal to a target item updates it (updater(existing, incoming)), after which
        /// afterUpdate(existing, incoming) may release the incoming duplicate; target items without
        /// a match are removed and handed to removed; the rest is inserted at its sorted place.
        /// True if the list itself changed.
        /// </summary>
        public static bool UpdateSortedFrom<T>(this IList<T> target, IEnumerable<T> source, Action<T, T> updater,
            IComparer<T> comparer = null, Action<T> removed = null, Action<T, T> afterUpdate = null)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (source == null) throw new ArgumentNullException(nameof(source));
            comparer = comparer ?? Comparer<T>.Default;
            List<T> incoming = source.ToList();
            incoming.Sort(comparer);
            bool changed = false;

            for (int i = target.Count - 1; i >= 0; i--)
            {
                T existing = target[i];
                if (!incoming.Any(x => comparer.Compare(x, existing) == 0))
                {
                    target.RemoveAt(i);
                    removed?.Invoke(existing);
                    changed = true;
                }
            }

            int index = 0;
            foreach (T item in incoming)
            {
                while (index < target.Count && comparer.Compare(target[index], item) < 0)
                {
                    index++;
                }
                if (index < target.Count && comparer.Compare(target[index], item) == 0)
                {
                    if (!ReferenceEquals(target[index], item))
                    {
                        updater?.Invoke(target[index], item);
                        afterUpdate?.Invoke(target[index], item);
                    }
                }
                else
                {
                    target.Insert(index, item);
                    changed = true;
                }
                index++;
            }
            return changed;
        }

        /// <summary>
        /// Moves the given items (keeping their order) so that they stand where targetIndex
        /// pointed before the move; items not in the collection are ignored.
        /// </summary>
        public static void Move<T>(this ObservableCollection<T> collection, IEnumerable<T> items, int targetIndex)
        {
            if (collection == null || items == null) return;
            List<T> moving = items.Where(x => x != null && collection.Contains(x)).Distinct().OrderBy(collection.IndexOf).ToList();
            int target = Math.Max(0, Math.Min(targetIndex, collection.Count));
            int insertAt = target - moving.Count(x => collection.IndexOf(x) < target);
            for (int k = 0; k < moving.Count; k++)
            {
                int from = collection.IndexOf(moving[k]);
                int to = Math.Min(insertAt + k, collection.Count - 1);
                if (from != to) collection.Move(from, to);
            }
        }

        /// <summary>
        /// The element if there is exactly one, else default (never throws).
        /// </summary>
        public static T SingleOnlyOrDefault<T>(this IEnumerable<T> source)
        {
            if (source == null) return default(T);
            using (IEnumerator<T> enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext()) return default(T);
                T first = enumerator.Current;
                return enumerator.MoveNext() ? default(T) : first;
            }
        }

        private static void ApplyOrder<T>(IList<T> collection, List<T> order)
        {
            for (int i = 0; i < order.Count; i++)
            {
                if (ReferenceEquals(collection[i], order[i]) || EqualityComparer<T>.Default.Equals(collection[i], order[i])) continue;
                int from = -1;
                for (int j = i + 1; j < collection.Count; j++)
                {
                    if (ReferenceEquals(collection[j], order[i]) || EqualityComparer<T>.Default.Equals(collection[j], order[i])) { from = j; break; }
                }
                if (from > i) MoveItem(collection, from, i);
            }
        }

        private static void MoveItem<T>(IList<T> collection, int from, int to)
        {
            if (collection is ObservableCollection<T> observable)
            {
                observable.Move(from, to);
            }
            else
            {
                T item = collection[from];
                collection.RemoveAt(from);
                collection.Insert(to, item);
            }
        }
    }
}
