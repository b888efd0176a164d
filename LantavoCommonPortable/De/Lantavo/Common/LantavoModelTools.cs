using System;
using System.Collections.Generic;
using System.Threading;

namespace De.Lantavo.Common
{
    /// <summary>Compares instances by a key taken from each.</summary>
    public class LantavoTransformationComparer<T, TKey> : IEqualityComparer<T>
    {
        private readonly Func<T, TKey> _transformation;

        public LantavoTransformationComparer(Func<T, TKey> transformation)
        {
            _transformation = transformation ?? throw new ArgumentNullException(nameof(transformation));
        }

        public bool Equals(T x, T y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return EqualityComparer<TKey>.Default.Equals(_transformation(x), _transformation(y));
        }

        public int GetHashCode(T obj) => obj == null ? 0 : EqualityComparer<TKey>.Default.GetHashCode(_transformation(obj));
    }

    /// <summary>
    /// Temporary ids for new instances not yet stored: negative, unique per type within the process.
    /// </summary>
    public static class LantavoIdGenerator
    {
        private static class Counter<T>
        {
            public static long Last;
        }

        public static long GenerateNewInt64<T>() => Interlocked.Decrement(ref Counter<T>.Last);
    }

    /// <summary>Helpers to make one object graph value-equal to another.</summary>
    public static class LantavoEqualityTools
    {
        /// <summary>
        /// The value of <paramref name="current"/> made equal to <paramref name="other"/>: the same
        /// instance equalized when both have the same id, else a copy of <paramref name="other"/>
        /// (or null), in which case <paramref name="actionWhenRemoved"/> gets the replaced instance.
        /// </summary>
        public static T GetValueEqualized<T, TBase>(T current, T other, IEqualityComparer<TBase> idComparer, Action<object> actionWhenRemoved)
            where T : class, TBase, new()
            where TBase : ILantavoValueEqualizable<TBase>
        {
            if (other == null)
            {
                if (current != null) actionWhenRemoved?.Invoke(current);
                return null;
            }

            if (current != null && idComparer.Equals(current, other))
            {
                current.ValueEqualizeTo(other, actionWhenRemoved);
                return current;
            }

            if (current != null) actionWhenRemoved?.Invoke(current);
            var result = new T();
            result.ValueEqualizeTo(other, actionWhenRemoved);
            return result;
        }
    }
}
