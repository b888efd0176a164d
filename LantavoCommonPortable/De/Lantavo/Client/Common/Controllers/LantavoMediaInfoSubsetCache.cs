/*
 * Keeps media info subsets in memory, keyed by printer id, as one ObservableCollection per key,
 * with every operation taking the same lock. Store reuses the existing collection for a known key,
 * so an instance returned from TakeMany sees later refreshes.
 */
using De.Lantavo.Common.Media;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoMediaInfoSubsetCache : ILantavoCache<long, LantavoMediaInfoSubset>
    {
        private readonly IDictionary<long, ObservableCollection<LantavoMediaInfoSubset>> _mediaInfoSubsetsPerPrinterId;
        private readonly object _atomicOperationLock = new();

        public LantavoMediaInfoSubsetCache()
        {
            _mediaInfoSubsetsPerPrinterId = new Dictionary<long, ObservableCollection<LantavoMediaInfoSubset>>();
        }

        /// <summary>
        /// Null items throws before the lock is taken. Example: key 5 holding [a,b] followed by
        /// Store(5,[c]) leaves the same instance holding [c], after a Reset notification and one
        /// Add notification.
        /// </summary>
        public void Store(long key, IEnumerable<LantavoMediaInfoSubset> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            lock (_atomicOperationLock)
            {
                if (_mediaInfoSubsetsPerPrinterId.TryGetValue(key, out var observableCollection))
                {
                    var cachedPrinterMedias = observableCollection;
                    cachedPrinterMedias.Clear();

                    foreach (var item in items)
                    {
                        cachedPrinterMedias.Add(item);
                    }
                }
                else
                {
                    _mediaInfoSubsetsPerPrinterId[key] = new ObservableCollection<LantavoMediaInfoSubset>(items);
                }
            }
        }

        public bool Remove(long key)
        {
            lock (_atomicOperationLock)
            {
                return _mediaInfoSubsetsPerPrinterId.Remove(key);
            }
        }

        /// <summary>
        /// Returns null when the key is absent or nothing matches; the predicate runs while the
        /// lock is held.
        /// </summary>
        public LantavoMediaInfoSubset? Take(long key, Func<LantavoMediaInfoSubset, bool> selectorPredicate)
        {
            LantavoMediaInfoSubset? result = null;

            lock (_atomicOperationLock)
            {
                if (_mediaInfoSubsetsPerPrinterId.TryGetValue(key, out var observableCollection))
                {
                    result = observableCollection.FirstOrDefault(selectorPredicate);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the live cached instance rather than a copy. An unknown key throws
        /// KeyNotFoundException, which the controller turns into an empty result.
        /// </summary>
        public ObservableCollection<LantavoMediaInfoSubset> TakeMany(long key)
        {
            lock (_atomicOperationLock)
            {
                return _mediaInfoSubsetsPerPrinterId[key];
            }
        }

        /// <summary>
        /// A null target is ignored. The target is cleared before the lock, so an unknown key
        /// throws only after the target has already been emptied.
        /// </summary>
        public void TakeManyAndCopyTo(long key, IList<LantavoMediaInfoSubset> targetCollection)
        {
            if (targetCollection != null)
            {
                targetCollection.Clear();

                lock (_atomicOperationLock)
                {
                    foreach (var item in _mediaInfoSubsetsPerPrinterId[key])
                    {
                        targetCollection.Add(item);
                    }
                }
            }
        }
    }
}
