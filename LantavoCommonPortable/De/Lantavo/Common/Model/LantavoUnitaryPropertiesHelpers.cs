using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Base of the job tree nodes and the aggregation of a value across a selection: a value is
    /// "unitary" when all elements hold the same one.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class LantavoUnitaryPropertiesHelpers
    {
        /// <summary>
        /// The value all <paramref name="items"/> share, or <paramref name="nonUnitaryValue"/> when they
        /// differ. No items give <paramref name="nonUnitaryValue"/> as well.
        /// </summary>
        public static TValue UnitaryAggregator<TSource, TValue>(IEnumerable<TSource> items, Func<TSource, TValue> selector)
            => UnitaryAggregator(items, selector, default(TValue));

        /// <summary>
        /// As the 3-argument form; in addition an item holding <paramref name="undefinedValue"/> makes the
        /// result <paramref name="nonUnitaryValue"/>.
        /// </summary>
        public static TValue UnitaryAggregator<TSource, TValue>(IEnumerable<TSource> items, Func<TSource, TValue> selector, TValue undefinedValue, TValue nonUnitaryValue)
            => UnitaryAggregator(items, x =>
            {
                var value = selector(x);
                return EqualityComparer<TValue>.Default.Equals(value, undefinedValue) ? nonUnitaryValue : value;
            }, nonUnitaryValue);

        public static TValue UnitaryAggregator<TSource, TValue>(IEnumerable<TSource> items, Func<TSource, TValue> selector, TValue nonUnitaryValue)
        {
            if (items == null) return nonUnitaryValue;
            var first = true;
            var result = nonUnitaryValue;
            foreach (var item in items)
            {
                var value = selector(item);
                if (first)
                {
                    result = value;
                    first = false;
                }
                else if (!EqualityComparer<TValue>.Default.Equals(result, value))
                {
                    return nonUnitaryValue;
                }
            }

            return first ? nonUnitaryValue : result;
        }

        /// <summary>
        /// Applies <paramref name="aggregate"/> to the non-null items; no items give the default.
        /// </summary>
        public static TValue GeneralAggregator<TSource, TValue>(IEnumerable<TSource> items, Func<IEnumerable<TSource>, TValue> aggregate)
        {
            var list = items?.Where(x => x != null).ToList();
            return list == null || list.Count == 0 ? default : aggregate(list);
        }
    }

    public static class LantavoUnitaryRoundingExtensions
    {
        /// <summary>Rounds an absolute (millimeter) value to 1/100 so that equal sizes compare equal.</summary>
        public static double UnitaryRoundAbsolutes(this double value) => Math.Round(value, 2);
    }
}
