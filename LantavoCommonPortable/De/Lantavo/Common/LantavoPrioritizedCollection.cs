/*
 * Keeps items in a list sorted by key, greatest first, so TryRemoveFirst takes an item of highest
 * priority. Include scans from the front for the insertion point, and Remove and Clear never
 * reorder what stays, so the order holds without re-sorting.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace De.Lantavo.Common
{
    /// <summary>
    /// A list kept in priority order, highest first: an item whose key compares greater comes
    /// earlier. Among items of equal priority, Include puts the new one before them (asFirst) or
    /// after them. Not thread-safe; callers lock.
    /// </summary>
    public class LantavoPrioritizedCollection<TItem, TKey> : IEnumerable<TItem>
    {
        private readonly List<TItem> _items = new List<TItem>();
        private readonly Func<TItem, TKey> _keySelector;
        private readonly Comparison<TKey> _comparison;

        public LantavoPrioritizedCollection(Func<TItem, TKey> keySelector, Comparison<TKey> comparison)
        {
            _keySelector = keySelector ?? throw new ArgumentNullException("keySelector");
            _comparison = comparison ?? throw new ArgumentNullException("comparison");
        }

        public int Count => _items.Count;

        public void Include(TItem item, bool asFirst)
        {
            TKey key = _keySelector(item);
            int index = 0;
            while (index < _items.Count)
            {
                // Example with int keys and a comparison where greater compares positive: for the
                // list [5, 3, 3, 1] and a new key 3, asFirst breaks at index 1 on the first equal
                // key. Without asFirst the loop passes both 3s and breaks at index 3, before the
                // 1.
                int compared = _comparison(key, _keySelector(_items[index]));
                if (compared > 0 || (asFirst && compared == 0)) break;
                index++;
            }
            // If nothing broke the loop, index equals Count and the item is appended, which is
            // also the case for an empty list.
            _items.Insert(index, item);
        }

        public bool TryRemoveFirst(out TItem item)
        {
            if (_items.Count == 0)
            {
                item = default(TItem);
                return false;
            }
            item = _items[0];
            _items.RemoveAt(0);
            return true;
        }

        /// <summary>
        /// Uses the list's default equality and removes only the first matching item.
        /// </summary>
        public bool Remove(TItem item)
        {
            return _items.Remove(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
