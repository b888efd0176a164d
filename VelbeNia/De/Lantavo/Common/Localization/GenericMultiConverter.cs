/*
 * Adapts typed delegates to WPF's IMultiValueConverter, so a binding over several source values
 * can be converted with plain typed functions. The generic subclasses wrap their typed delegates
 * into object-array functions and pass them through ForeConverterBase and BackConverterBase. Those
 * handle the placeholders Binding.DoNothing and DependencyProperty.UnsetValue and can convert one
 * extra source value as a fallback. Convert and ConvertBack run the wrapped functions and turn any
 * exception into UnsetValue or null. The simple variants use the result type as the fallback type
 * with an identity fallback, so an unconvertible primary value lets the next source through
 * unchanged.
 */
using System.Linq;
using De.Lantavo.Common;
using System.Windows;
using System.Windows.Data;
using System;
using System.Windows.Controls;
using System.Globalization;

namespace De.Lantavo.Common.Localization
{
    public abstract class LantavoGenericFallbackMultiConverter : IMultiValueConverter
    {
        private readonly Func<Object[], Object> _foreConverter;
        /// <summary>
        /// Optional; when it is null, ConvertBack returns null.
        /// </summary>
        private readonly Func<Object, Object[]> _backConverter;

        protected LantavoGenericFallbackMultiConverter(Func<Object[], Object> foreConverter, Func<Object, Object[]> backConverter)
        {
            // ForeConverterBase returns null when given no core function, so a subclass built with
            // a null fore-converter function fails here with ArgumentNullException.
            _foreConverter = foreConverter ?? throw new ArgumentNullException(nameof(foreConverter));
            _backConverter = backConverter;
        }

        public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            // Any exception from the wrapped function is logged with the incoming values and
            // reported as UnsetValue, which WPF bindings treat as the converter producing no
            // value. This includes invalid casts in the multi-argument subclasses.
            try
            {
                return _foreConverter(values);
            }
            catch(Exception e)
            {
                // Values are logged as a bracketed comma list, with null entries written as
                // "null".
                LantavoTracer.TraceDebug("Exception {2} in foreconverter. Returning '{0}' instead. values={1}", DependencyProperty.UnsetValue, values != null ? $"[" + string.Join(",", values.Select(v => v == null ? "null" : v.ToString())) + $"]" : "null", e.MessageAndType());
                return DependencyProperty.UnsetValue;
            }
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            if (_backConverter == null)
                return null;

            // Exceptions from the back function are logged and reported as null.
            try
            {
                return _backConverter(value);
            }
            catch(Exception e)
            {
                LantavoTracer.TraceDebug("Exception {2} in backconverter. Returning '{0}' instead. value={1}", "null", value == null ? "null" : value.ToString(), e.MessageAndType());
                return null;
            }
        }

        /// <summary>
        /// Builds the object-array function used by Convert: placeholder checks first, then the
        /// core function, then an optional fallback. The first numberOfRelevantSources entries feed
        /// the core function, and the entry just after them feeds the fallback.
        /// </summary>
        protected static Func<Object[], Object> ForeConverterBase(Int32 numberOfRelevantSources, Func<Object[], Object> foreConverterCore, Func<Object, Object> fallbackConverterCore)
        {
            if (numberOfRelevantSources < 0)
                throw new ArgumentException("The number of relevant binding sources is negative.", nameof(numberOfRelevantSources));

            if (foreConverterCore == null)
                return null;

            return values =>
            {
                // DoNothing anywhere in the array wins, even past the relevant sources. UnsetValue
                // only counts among the first numberOfRelevantSources entries. With two sources
                // and values [5, Unset, "x"], the core is skipped, the result is UnsetValue, and
                // the fallback then receives "x".
                Object converted;

                // first check whether any of the relevant binding sources is in a temporary state
                if (values.Contains(Binding.DoNothing))
                    converted = Binding.DoNothing;
                else if (values.Take(numberOfRelevantSources).Contains(DependencyProperty.UnsetValue))
                    converted = DependencyProperty.UnsetValue;
                else
                {
                    // perform the actual conversion
                    converted = foreConverterCore(values);
                }

                // fallback
                if (converted == DependencyProperty.UnsetValue && fallbackConverterCore != null)
                {
                    // The core function's own UnsetValue result reaches the fallback too, not just
                    // a placeholder input. The fallback reads the entry at index
                    // numberOfRelevantSources; if that entry is missing, the index throws and
                    // Convert returns UnsetValue.
                    var fallbackSource = values[numberOfRelevantSources];

                    // A placeholder in the fallback source is passed on unchanged instead of being
                    // converted.
                    if (fallbackSource == Binding.DoNothing)
                        converted = Binding.DoNothing;
                    else if (fallbackSource == DependencyProperty.UnsetValue)
                        converted = DependencyProperty.UnsetValue;
                    else
                        converted = fallbackConverterCore(fallbackSource);
                }

                return converted;
            };
        }

        /// <summary>
        /// Builds the function used by ConvertBack. A DoNothing or UnsetValue target is answered
        /// with an array of that placeholder, one per relevant source, without calling the core.
        /// With three sources, UnsetValue becomes [Unset, Unset, Unset].
        /// </summary>
        protected static Func<Object, Object[]> BackConverterBase(Int32 numberOfRelevantSources, Func<Object, Object[]> backConverterCore)
        {
            if (numberOfRelevantSources < 0)
                throw new ArgumentException("The number of relevant binding sources is negative.", nameof(numberOfRelevantSources));

            // No core function means no back conversion, and ConvertBack then returns null.
            if (backConverterCore == null)
                return null;

            return value =>
            {
                if (value == Binding.DoNothing)
                    return Enumerable.Repeat(Binding.DoNothing, numberOfRelevantSources).ToArray();
                else if (value == DependencyProperty.UnsetValue)
                    return Enumerable.Repeat(DependencyProperty.UnsetValue, numberOfRelevantSources).ToArray();

                return backConverterCore(value);
            };
        }
    }

    /// <summary>
    /// Single-source form: entry 0 is the value to convert and entry 1 is the fallback source.
    /// </summary>
    public class LantavoGenericFallbackMultiConverter<T1, TFallback, T> : LantavoGenericFallbackMultiConverter
    {
        public LantavoGenericFallbackMultiConverter(Func<T1, T> foreConverterFunction, Func<T, T1> backConverterFunction, Func<TFallback, T> fallbackConverterFunction)
        : base(ForeConverter(foreConverterFunction, fallbackConverterFunction), BackConverter(backConverterFunction))
        {
        }

        private static Func<Object[], Object> ForeConverter(Func<T1, T> foreConverterFunction, Func<TFallback, T> fallbackConverterFunction)
        {
            Func<Object[], Object> converter = null;
            if(foreConverterFunction != null)
            {
                converter = values =>
                {
                    // This is a type test rather than a cast, so a value of another type, or null,
                    // gives UnsetValue and goes to the fallback instead of throwing.
                    if(values.Length > 0 && values[0] is T1 value)
                        return foreConverterFunction(value);

                    return DependencyProperty.UnsetValue;
                };
            }

            Func<Object, Object> fallbackConverter = null;
            if(fallbackConverterFunction != null)
            {
                // The cast throws when the fallback source is not a TFallback, and Convert then
                // reports UnsetValue.
                fallbackConverter = fallback => fallbackConverterFunction((TFallback)fallback);
            }

            return LantavoGenericFallbackMultiConverter.ForeConverterBase(1, converter, fallbackConverter);
        }

        private static Func<Object, Object[]> BackConverter(Func<T, T1> backConverterFunction)
        {
            Func<Object, Object[]> converter = null;
            if(backConverterFunction != null)
            {
                // Wraps the single result in a one-element array, matching the one relevant
                // source.
                converter = value => new Object[] { backConverterFunction((T)value) };
            }

            return LantavoGenericFallbackMultiConverter.BackConverterBase(1, converter);
        }
    }

    /// <summary>
    /// Two-source form: entries 0 and 1 feed the function and entry 2 is the fallback source.
    /// </summary>
    public class LantavoGenericFallbackMultiConverter<T1, T2, TFallback, T> : LantavoGenericFallbackMultiConverter
    {
        public LantavoGenericFallbackMultiConverter(Func<T1, T2, T> foreConverterFunction, Func<T, Tuple<T1, T2>> backConverterFunction, Func<TFallback, T> fallbackConverterFunction)
        : base(ForeConverter(foreConverterFunction, fallbackConverterFunction), BackConverter(backConverterFunction))
        {
        }

        private static Func<Object[], Object> ForeConverter(Func<T1, T2, T> foreConverterFunction, Func<TFallback, T> fallbackConverterFunction)
        {
            Func<Object[], Object> converter = null;
            if (foreConverterFunction != null)
            {
                // These are direct casts, unlike the single-source form. A value of the wrong
                // type, or null for a value type, throws, and Convert returns UnsetValue without
                // trying the fallback.
                converter = values => foreConverterFunction((T1)values[0], (T2)values[1]);
            }

            Func<Object, Object> fallbackConverter = null;
            if (fallbackConverterFunction != null)
            {
                fallbackConverter = fallback => fallbackConverterFunction((TFallback)fallback);
            }

            return LantavoGenericFallbackMultiConverter.ForeConverterBase(2, converter, fallbackConverter);
        }

        private static Func<Object, Object[]> BackConverter(Func<T, Tuple<T1, T2>> backConverterFunction)
        {
            Func<Object, Object[]> converter = null;
            if (backConverterFunction != null)
            {
                converter = value =>
                {
                    var result = backConverterFunction((T)value);
                    // A null tuple is returned as null rather than as an array.
                    if (result == null)
                        return null;

                    return new Object[] { result.Item1, result.Item2 };
                };
            }

            return LantavoGenericFallbackMultiConverter.BackConverterBase(2, converter);
        }
    }

    /// <summary>
    /// Three-source form: entries 0 to 2 feed the function and entry 3 is the fallback source.
    /// Casts and back conversion behave as in the two-source form.
    /// </summary>
    public class LantavoGenericFallbackMultiConverter<T1, T2, T3, TFallback, T> : LantavoGenericFallbackMultiConverter
    {
        public LantavoGenericFallbackMultiConverter(Func<T1, T2, T3, T> foreConverterFunction, Func<T, Tuple<T1, T2, T3>> backConverterFunction, Func<TFallback, T> fallbackConverterFunction)
        : base(ForeConverter(foreConverterFunction, fallbackConverterFunction), BackConverter(backConverterFunction))
        {
        }

        private static Func<Object[], Object> ForeConverter(Func<T1, T2, T3, T> foreConverterFunction, Func<TFallback, T> fallbackConverterFunction)
        {
            Func<Object[], Object> converter = null;
            if (foreConverterFunction != null)
            {
                converter = values => foreConverterFunction((T1)values[0], (T2)values[1], (T3)values[2]);
            }

            Func<Object, Object> fallbackConverter = null;
            if (fallbackConverterFunction != null)
            {
                fallbackConverter = fallback => fallbackConverterFunction((TFallback)fallback);
            }

            return LantavoGenericFallbackMultiConverter.ForeConverterBase(3, converter, fallbackConverter);
        }

        private static Func<Object, Object[]> BackConverter(Func<T, Tuple<T1, T2, T3>> backConverterFunction)
        {
            Func<Object, Object[]> converter = null;
            if (backConverterFunction != null)
            {
                converter = value =>
                {
                    var result = backConverterFunction((T)value);
                    if (result == null)
                        return null;

                    return new Object[] { result.Item1, result.Item2, result.Item3 };
                };
            }

            return LantavoGenericFallbackMultiConverter.BackConverterBase(3, converter);
        }
    }

    /// <summary>
    /// Four-source form: entries 0 to 3 feed the function and entry 4 is the fallback source. Casts
    /// and back conversion behave as in the two-source form.
    /// </summary>
    public class LantavoGenericFallbackMultiConverter<T1, T2, T3, T4, TFallback, T> : LantavoGenericFallbackMultiConverter
    {
        public LantavoGenericFallbackMultiConverter(Func<T1, T2, T3, T4, T> foreConverterFunction, Func<T, Tuple<T1, T2, T3, T4>> backConverterFunction, Func<TFallback, T> fallbackConverterFunction)
        : base(ForeConverter(foreConverterFunction, fallbackConverterFunction), BackConverter(backConverterFunction))
        {
        }

        private static Func<Object[], Object> ForeConverter(Func<T1, T2, T3, T4, T> foreConverterFunction, Func<TFallback, T> fallbackConverterFunction)
        {
            Func<Object[], Object> converter = null;
            if (foreConverterFunction != null)
            {
                converter = values => foreConverterFunction((T1)values[0], (T2)values[1], (T3)values[2], (T4)values[3]);
            }

            Func<Object, Object> fallbackConverter = null;
            if (fallbackConverterFunction != null)
            {
                fallbackConverter = fallback => fallbackConverterFunction((TFallback)fallback);
            }

            return LantavoGenericFallbackMultiConverter.ForeConverterBase(4, converter, fallbackConverter);
        }

        private static Func<Object, Object[]> BackConverter(Func<T, Tuple<T1, T2, T3, T4>> backConverterFunction)
        {
            Func<Object, Object[]> converter = null;
            if (backConverterFunction != null)
            {
                converter = value =>
                {
                    var result = backConverterFunction((T)value);
                    if (result == null)
                        return null;

                    return new Object[] { result.Item1, result.Item2, result.Item3, result.Item4 };
                };
            }

            return LantavoGenericFallbackMultiConverter.BackConverterBase(4, converter);
        }
    }

    /// <summary>
    /// Uses T as the fallback type with an identity fallback. With T1 int and T string, values
    /// ["abc", "shown"] give "shown", because "abc" is not an int.
    /// </summary>
    public class LantavoGenericSimpleMultiConverter<T1, T> : LantavoGenericFallbackMultiConverter<T1, T, T>
    {
        public LantavoGenericSimpleMultiConverter(Func<T1, T> foreConverterFunction, Func<T, T1> backConverterFunction)
        : base(foreConverterFunction, backConverterFunction, fallback => fallback)
        {
        }
    }

    /// <summary>
    /// Two-source counterpart: entry 2, cast to T, is shown whenever the conversion yields
    /// UnsetValue.
    /// </summary>
    public class LantavoGenericSimpleMultiConverter<T1, T2, T> : LantavoGenericFallbackMultiConverter<T1, T2, T, T>
    {
        public LantavoGenericSimpleMultiConverter(Func<T1, T2, T> foreConverterFunction, Func<T, Tuple<T1, T2>> backConverterFunction)
        : base(foreConverterFunction, backConverterFunction, fallback => fallback)
        {
        }

    }

}
