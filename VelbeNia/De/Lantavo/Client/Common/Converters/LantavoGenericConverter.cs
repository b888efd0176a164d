using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Converters;

/// <summary>
/// General Converter converting any value into any other type, back and force.
/// </summary>
/// <remarks>This one shouldn't be used directly, create a subclass to make it work specifically for your needs!</remarks>
/// <typeparam name="TSource">The base type of the value that is to be converted into the defined target type</typeparam>
/// <typeparam name="TTarget">The target type of the converter</typeparam>
/// <typeparam name="TParameter">The type of the converter's parameter (if set in the binding)</typeparam>
public class LantavoGenericConverter<TSource, TTarget, TParameter> : IValueConverter
{
    /// <summary>
    /// TParameter usage mode (optional, required, forbidden) for overload resolution
    /// </summary>
    protected enum LantavoGenericConverterParameterMode
    {
        Optional,
        Required,
        Forbidden
    }

    /// <summary>
    /// Fixed at construction. It decides which delegate shapes ForeConverter and BackConverter
    /// accept, so it cannot change after the functions are set.
    /// </summary>
    private readonly LantavoGenericConverterParameterMode _parameterMode;

    private Func<TSource, TParameter, CultureInfo, TTarget> _foreConverter;

    private Func<TTarget, TParameter, CultureInfo, TSource> _backConverter;

    /// <summary>
    /// Gets or sets the fore converter.
    /// </summary>
    /// <value>
    /// The fore converter.
    /// can be:
    /// <code>
    /// <b>Func&lt;TSource, TTarget&gt;</b>
    /// Func&lt;TSource, TParameter, TTarget&gt;
    /// Func&lt;TSource, TParameter, CultureInfo, TTarget&gt;
    /// </code>
    /// </value>
    public object ForeConverter
    {
        // Returns the wrapped four-argument delegate, not the object that was assigned.
        get => _foreConverter;
        // An unmatched delegate stores null. A later Convert then returns Binding.DoNothing.
        set => _foreConverter = GetConverterFunction<TSource, TTarget, TParameter>(value, _parameterMode);
    }

    /// <summary>
    /// Gets or sets the back converter.
    /// </summary>
    /// <value>The back converter.
    /// can be:
    /// <code>
    /// <b>Func&lt;TTarget, TSource&gt;</b>
    /// Func&lt;TTarget, TParameter, TSource&gt;
    /// Func&lt;TTarget, TParameter, CultureInfo, TSource&gt;
    /// </code>
    /// </value>
    public object BackConverter
    {
        get => _backConverter;
        set => _backConverter = GetConverterFunction<TTarget, TSource, TParameter>(value, _parameterMode);
    }

    /// <summary>
    /// Gets the conversion mode which is automatically determined by the converter functions being set or not.
    /// </summary>
    /// <remarks>Has to be set in the xaml in the Binding - if <c>null</c>, <b>Binding Default Mode</b> is used instead</remarks>
    public BindingMode? ConversionMode
    {
        // Reflects only which functions exist. Bindings must set this explicitly, because WPF
        // never reads it on its own.
        get
        {
            if (_foreConverter == null)
            {
                return _backConverter == null ? null : BindingMode.OneWayToSource;
            }

            if (_backConverter == null)
            {
                return BindingMode.OneWay;
            }

            return BindingMode.TwoWay;
        }
    }

    /// <summary>
    /// Initializes a new instance of <see cref="LantavoGenericConverter{TSource,TTarget,TParameter}"/>.
    /// </summary>
    /// <remarks>Requires a <typeparamref name="TParameter"/> for conversion (conversion functions using parameters are preferred)</remarks>
    public LantavoGenericConverter() : this(LantavoGenericConverterParameterMode.Required)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoGenericConverter{TSource,TTarget,TParameter}"/> class.
    /// </summary>
    /// <param name="parameterMode">Specifies the conversion function overload which should be used - with or without <typeparamref name="TParameter"/> argument ![not public]</param>
    protected LantavoGenericConverter(LantavoGenericConverterParameterMode parameterMode)
    {
        _parameterMode = parameterMode;
    }

    /// <summary>
    /// The conversion function for source to target
    /// </summary>
    /// <param name="value">The value to be converted</param>
    /// <param name="targetType">Type of the target</param>
    /// <param name="parameter">The parameter</param>
    /// <param name="culture">The culture</param>
    /// <returns></returns>
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        return ConvertWith(_foreConverter, value, parameter, culture);
    }

    /// <summary>
    /// The conversion function  target to source
    /// </summary>
    /// <param name="value">The value to be converted</param>
    /// <param name="targetType">Type of the target</param>
    /// <param name="parameter">The parameter</param>
    /// <param name="culture">The culture</param>
    /// <returns></returns>
    public object ConvertBack(object? value, Type targetType,object? parameter, CultureInfo culture)
    {
        return ConvertWith(_backConverter, value, parameter, culture);
    }

    /// <summary>
    /// Convert with.
    /// </summary>
    /// <remarks>Ensures, valid argument types of the conversion function</remarks>
    /// <typeparam name="TFrom">The type of the convert from.</typeparam>
    /// <typeparam name="TTo">The type of the convert to.</typeparam>
    /// <param name="converter">The converter function.</param>
    /// <param name="valueObject">The value.</param>
    /// <param name="parameterObject">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <returns></returns>
    private static object ConvertWith<TFrom, TTo>(Func<TFrom, TParameter, CultureInfo, TTo> converter, object? valueObject, object? parameterObject, CultureInfo culture)
    {
        // A null converter returns Binding.DoNothing, which leaves the target unchanged. Type
        // errors and exceptions thrown by the function return UnsetValue instead.
        if (converter != null)
        {
            try
            {
                if (valueObject.TryCast<object, TFrom>(out var value))
                {
                    // A missing parameter becomes default(TParameter), which is null for reference
                    // types, before the type check.
                    parameterObject ??= default(TParameter);

                    if (parameterObject.TryCast<object, TParameter>(out var parameter))
                    {
                        return converter(value, parameter, culture);
                    }

                    LantavoTracer.Trace(1, LantavoTraceLevels.Debug, TypeErrorMessage("Parameter", parameterObject, typeof(TParameter)));
                }
                else
                {
                    LantavoTracer.Trace(1, LantavoTraceLevels.Debug, TypeErrorMessage("Value", valueObject, typeof(TFrom)));
                }
            }
            catch (Exception exception)
            {
                // Exceptions from the user function are traced at Debug and swallowed, so they
                // never reach WPF.
                LantavoTracer.Trace(1, LantavoTraceLevels.Debug, ("Converter function threw exception:" + Environment.NewLine + exception.ToString()).SplitLines());
            }

            return DependencyProperty.UnsetValue;
        }

        LantavoTracer.Trace(1, LantavoTraceLevels.Debug, "Converter function '{0}' is null.", nameof(converter));
        return Binding.DoNothing;
    }

    /// <summary>
    /// returns a well formed error message on wrong type argument
    /// </summary>
    /// <param name="descriptionString">Description string to be inserted in th message.</param>
    /// <param name="obj">The object violating the expected type.</param>
    /// <param name="expectedType">The expected type.</param>
    /// <returns>A string containing a precise and well formed message</returns>
    private static string TypeErrorMessage(string descriptionString, object obj, Type expectedType)
    {
        return LantavoTracer.Format("Converter type error: {0} '{1}' is of type '{2}', expected is type '{3}'.",
                                descriptionString, obj.GetRepresentation(), obj.GetTypeRepresentation(), expectedType.GetRepresentation());
    }

    /// <summary>
    /// returns a well formed error message on type ambiguity
    /// </summary>
    /// <param name="parameterWins">in case the argument passed is specifically of a type <see cref="CultureInfo"/> - and both, culture argument as well as parameter overload are supported, this defines, </param>
    /// <returns>A string containing a precise and well formed message</returns>
    private static string CultureInfoAmbiguityMessage(bool parameterWins)
    {
        return LantavoTracer.Format("Ambiguity: The parameter type is '{1}'. The argument of this type is used is used as {0}.",
                                parameterWins ? "parameter" : nameof(CultureInfo), typeof(CultureInfo).ToString());
    }

    /// <summary>
    /// Gets the converter function as defined by an object, types and parameter mode.
    /// </summary>
    /// <remarks>Returns Null if no valid overload of an conversion function matches.</remarks>
    /// <typeparam name="TFrom">The type to convert from - the base type of the value.</typeparam>
    /// <typeparam name="TTo">The type to convert (back) to - the target type of the value.</typeparam>
    /// <typeparam name="TParam">The type of the parameter value</typeparam>
    /// <param name="candidate">The candidate - probably a converter function, might be 'null'!</param>
    /// <param name="parameterMode">Specifies whether the parameter value is required</param>
    /// <returns>Either the wrapped converter function as a <c>Func&lt;TSource, TParameter, CultureInfo, TTarget&gt;</c> or <c>null</c></returns>
    private static Func<TFrom, TParam, CultureInfo, TTo> GetConverterFunction<TFrom, TTo, TParam>(object candidate, LantavoGenericConverterParameterMode parameterMode)
    {
        // The checks run in order and a later match overwrites an earlier one. A two-argument
        // delegate is replaced by the CultureInfo overload, and in Optional mode both are replaced
        // by a one-argument delegate.
        Func<TFrom, TParam, CultureInfo, TTo> output = null;

        if (parameterMode != LantavoGenericConverterParameterMode.Forbidden)
        {
            if (candidate is Func<TFrom, TParam, TTo> converterFP)
            {
                output = (value, parameter, info) => converterFP(value, parameter);

                // When TParam is CultureInfo, the two-argument form receives the binding
                // parameter, not the culture. The warning reports this ambiguity.
                if (typeof(TParam) == typeof(CultureInfo))
                {
                    LantavoTracer.Trace(1, LantavoTraceLevels.Warning, CultureInfoAmbiguityMessage(true));
                }
            }
            if (candidate is Func<TFrom, TParam, CultureInfo, TTo> converterFPC)
            {
                output = (value, parameter, info) => converterFPC(value, parameter, info);
            }
        }

        if (parameterMode != LantavoGenericConverterParameterMode.Required)
        {
            if (candidate is Func<TFrom, TTo> converterF)
            {
                output = (value, parameter, info) => converterF(value);
            }
        }

        // A null candidate clears the converter without any trace. Only a non-null, unmatched
        // candidate is logged as an error.
        if (output == null && candidate != null)
        {
            LantavoTracer.Trace(1, LantavoTraceLevels.Error, "Could not make a converter from {0}. [converter type: {1}]",
                            candidate.GetType().ToString(), typeof(Func<TFrom, TParam, CultureInfo, TTo>).ToString());
        }

        return output;
    }
}

/// <summary>
/// This Converter allows binar conversion (as defined by two functions) by utilizing the <seealso cref="LantavoGenericConverter{TSource,TTarget,TParameter}"/>)
/// </summary>
/// <typeparam name="TSource">The type of the source.</typeparam>
/// <typeparam name="TTarget">The type of the target.</typeparam>
public class LantavoGenericConverter<TSource, TTarget> : LantavoGenericConverter<TSource, TTarget, object>, IValueConverter
{
    /// <summary>
    /// Forbidden mode accepts only Func&lt;TSource, TTarget&gt;, so the binding parameter is
    /// ignored.
    /// </summary>
    public LantavoGenericConverter() : base(LantavoGenericConverterParameterMode.Forbidden)
    {
    }
}

/// <summary>
/// This Converter allows binar conversion (as defined by two functions) by utilizing the <seealso cref="LantavoGenericConverter{TSource,TTarget,TParameter}"/>)
/// </summary>
public class LantavoGenericConverter : LantavoGenericConverter<object, object, object>, IValueConverter
{
    /// <summary>
    /// Optional mode accepts every delegate shape, and the one-argument form wins if an object
    /// matches several.
    /// </summary>
    public LantavoGenericConverter() : base(LantavoGenericConverterParameterMode.Optional)
    {
    }
}
