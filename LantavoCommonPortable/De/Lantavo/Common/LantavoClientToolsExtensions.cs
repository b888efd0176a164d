using System;
using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Small extensions the client uses for tracing and comparing.
    /// </summary>
    public static class LantavoClientToolsExtensions
    {
        /// <summary>
        /// The bytes as two-digit upper-case hex numbers joined by the separator, as a MAC address
        /// "00:1A:2B:3C:4D:5E".
        /// </summary>
        public static string ByteArrayToHexString(this byte[] bytes, string separator)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }
            return string.Join(separator ?? string.Empty, bytes.Select(b => b.ToString("X2", System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Whether both arrays are null, or have the same bytes in the same order.
        /// </summary>
        public static bool ArraysEqual(this byte[] array1, byte[] array2)
        {
            return LantavoNewToolsPortable.ArraysEqual(array1, array2);
        }

        /// <summary>
        /// The first key (in enumeration order) whose value is <paramref name="value"/>.
        /// </summary>
        public static bool TryGetKey<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TValue value, out TKey key)
        {
            return dictionary.TryGetKey(x => EqualityComparer<TValue>.Default.Equals(x, value), out key);
        }

        /// <summary>
        /// The type name of the instance for trace texts; "null" for none.
        /// </summary>
        public static string GetTypeName(this object instance)
        {
            return instance == null ? "null" : instance.GetType().Name;
        }
    }
}
