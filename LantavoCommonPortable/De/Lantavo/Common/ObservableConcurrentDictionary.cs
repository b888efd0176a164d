/*
 * Wraps a plain Dictionary so that every read and write takes one private lock, and reports each
 * successful Add or Remove through CollectionChanged with the affected key and value. Events are
 * raised only after the lock has been released. Enumeration walks a list copied under the lock
 * rather than the live dictionary. LantavoIsBusyChangedEventArgs carries a Guid and a busy flag,
 * both fixed when it is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Thread-safe dictionary that reports additions and removals through CollectionChanged
    /// (raised outside its lock).
    /// </summary>
    public class ObservableConcurrentDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged
    {
        /// <summary>
        /// Guards every access to _dictionary; no member touches the dictionary without holding it.
        /// </summary>
        private readonly object _sync = new object();
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count
        {
            get { lock (_sync) return _dictionary.Count; }
        }

        public bool ContainsKey(TKey key)
        {
            lock (_sync) return _dictionary.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_sync) return _dictionary.TryGetValue(key, out value);
        }

        /// <summary>
        /// Throws ArgumentException if the key exists.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            // A duplicate key makes Dictionary.Add throw inside the lock, so no event is raised
            // and the stored value stays as it was.
            var pair = new KeyValuePair<TKey, TValue>(key, value);
            lock (_sync) _dictionary.Add(key, value);
            // The handlers run without the lock, so other threads are not blocked meanwhile;
            // events from two threads may therefore arrive in a different order than the changes
            // were made.
            CollectionChanged.Raise(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, pair));
        }

        public bool Remove(TKey key)
        {
            TValue value;
            lock (_sync)
            {
                // Looking up and removing under the same lock makes the reported pair the one
                // actually removed; a missing key returns false and raises nothing.
                if (!_dictionary.TryGetValue(key, out value)) return false;
                _dictionary.Remove(key);
            }
            CollectionChanged.Raise(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, value)));
            return true;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            List<KeyValuePair<TKey, TValue>> snapshot;
            // The copy is taken under the lock, so the caller enumerates without holding it and
            // sees none of the later changes.
            lock (_sync) snapshot = _dictionary.ToList();
            return snapshot.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The busy state of the work for one custom id changed.
    /// </summary>
    public class LantavoIsBusyChangedEventArgs : EventArgs
    {
        public LantavoIsBusyChangedEventArgs(Guid customId, bool isBusy)
        {
            CustomId = customId;
            IsBusy = isBusy;
        }

        public Guid CustomId { get; }
        public bool IsBusy { get; }
    }
}
