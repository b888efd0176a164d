/*
 * Generic cache that stores a collection of reference-type values under a key and hands back one
 * item chosen by predicate, an observable collection, or a copy into a list the caller owns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoCache<TKeyType, TValueType> where TValueType : class
    {
        void Store(TKeyType key, IEnumerable<TValueType> items);

        /// <summary>
        /// Remove always takes a long key, whatever TKeyType is.
        /// </summary>
        bool Remove(long key);

        TValueType Take(TKeyType key, Func<TValueType, bool> selectorPredicate);

        ObservableCollection<TValueType> TakeMany(TKeyType key);

        void TakeManyAndCopyTo(TKeyType key, IList<TValueType> targetCollection);
    }
}
