using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Client.Common.Converters
{
    /// <summary>
    /// Converter from List of objects (which are convertible to bool) to bool using Logical &.
    /// </summary>
    public sealed class BooleansConjunctionToBooleanExtension
        : LantavoGenericMultiConverterMarkupExtension<BooleansConjunctionToBooleanExtension, object, bool>
    {
        public BooleansConjunctionToBooleanExtension()
            : base(BooleansConjunctionToBoolean, null)
        {
        }

        private static bool BooleansConjunctionToBoolean(object[] values, object parameter)
        {
            // Each value is unboxed to bool, so a non-bool value makes the cast throw. An empty
            // array yields true, and every value is evaluated without short-circuit.
            return values.Cast<bool>().Aggregate(true, (agg, v) => agg & v);
        }
    }

    /// <summary>
    /// Converter from List of objects (which are convertible to bool) to bool using Logical & and negation.
    /// </summary>
    public sealed class BooleansConjunctionToBooleanInvertedExtension
        : LantavoGenericMultiConverterMarkupExtension<BooleansConjunctionToBooleanInvertedExtension, object, bool>
    {
        public BooleansConjunctionToBooleanInvertedExtension()
            : base(BooleansConjunctionToBooleanInverted, null)
        {
        }

        private static bool BooleansConjunctionToBooleanInverted(object[] values, object parameter)
        {
            // This is the negation of the conjunction: true as soon as any value is false, and
            // false for an empty array.
            return !values.Cast<bool>().Aggregate(true, (agg, v) => agg & v);
        }
    }
}
