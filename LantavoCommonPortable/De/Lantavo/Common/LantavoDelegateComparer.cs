using System;
using System.Collections.Generic;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Compares by a delegate. Without a hash delegate all items hash alike, so hashing
    /// collections fall back to the equality delegate for every lookup.
    /// </summary>
    public sealed class LantavoDelegateComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;
        private readonly Func<T, int> _getHashCode;

        public LantavoDelegateComparer(Func<T, T, bool> equals, Func<T, int> getHashCode = null)
        {
            _equals = equals ?? throw new ArgumentNullException(nameof(equals));
            _getHashCode = getHashCode;
        }

        public bool Equals(T x, T y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return _equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return obj == null || _getHashCode == null ? 0 : _getHashCode(obj);
        }
    }
}
