using System.Collections.Generic;

namespace De.Lantavo.Common
{
    // Helpers the WPF client (018) calls on LantavoNewToolsPortable.
    public static partial class LantavoNewToolsPortable
    {
        #region Casting and rounding

        /// <summary>
        /// Casts <paramref name="value"/> to <typeparamref name="TOut"/>. A null value casts only to a type
        /// whose default is null (reference or nullable type).
        /// </summary>
        public static bool TryCast<TIn, TOut>(this TIn value, out TOut result)
        {
            if (value is TOut cast)
            {
                result = cast;
                return true;
            }

            result = default(TOut);
            return value == null && result == null;
        }

        /// <summary>The largest whole number not above <paramref name="value"/>.</summary>
        public static double RoundDown(this double value) => System.Math.Floor(value);

        /// <summary>The smallest whole number not below <paramref name="value"/>.</summary>
        public static double RoundUp(this double value) => System.Math.Ceiling(value);

        #endregion Casting and rounding

        #region Duplicates keeping the order

        /// <summary>Each item once, at the place of its first occurrence.</summary>
        public static IEnumerable<T> RemoveDuplicatesKeepOrder<T>(this IEnumerable<T> source)
        {
            var seen = new HashSet<T>();
            foreach (var item in source)
            {
                if (seen.Add(item))
                    yield return item;
            }
        }

        /// <summary>Same as <see cref="RemoveDuplicatesKeepOrder{T}"/>.</summary>
        public static IEnumerable<T> GetUniqueKeepOrder<T>(this IEnumerable<T> source) => source.RemoveDuplicatesKeepOrder();

        /// <summary>Every repeated occurrence of an item (all but the first), in order.</summary>
        public static IEnumerable<T> GetDuplicatesKeepOrder<T>(this IEnumerable<T> source)
        {
            var seen = new HashSet<T>();
            foreach (var item in source)
            {
                if (!seen.Add(item))
                    yield return item;
            }
        }

        #endregion Duplicates keeping the order

        #region Values for display and file names

        /// <summary>True only when <paramref name="value"/> has a value and it is true.</summary>
        public static bool Valid(this bool? value) => value.GetValueOrDefault();

        /// <summary>
        /// The time as culture-independent text that can stand in a file name ("yyyy-MM-dd-HH-mm-ss"),
        /// in local time or (useLocalTime false) in UTC.
        /// </summary>
        public static string ToStringInvariant(this System.DateTime dateTime, bool useLocalTime)
            => (useLocalTime ? dateTime.ToLocalTime() : dateTime.ToUniversalTime()).ToString("yyyy-MM-dd-HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture);

        #endregion Values for display and file names
    }
}
