using System;
using System.Windows.Data;

namespace De.Lantavo.Client.Common.Converters;

/// <summary>
/// Converts any value into any other type depending on the value being equal to a given one
/// </summary>
/// <typeparam name="TSource">The base type of the value that is to be converted into the defined target type</typeparam>
/// <typeparam name="TTarget">The target type of the converter</typeparam>
/// <remarks>Requires a <c>TParameter</c>, which has to be <c>TSource</c></remarks>
public class LantavoGenericEqualityConverter<TSource, TTarget> : LantavoGenericConverter<TSource, TTarget, TSource>, IValueConverter
{
    /// <summary>
    /// Returns TrueValue when the bound value equals the ConverterParameter. The parameter is
    /// required and must cast to TSource.
    /// </summary>
    private TTarget _trueValue;

    private TTarget _falseValue;

    /// <summary>
    /// Gets or sets the true value - the value, which will be returned, if value is equal to the parameter
    /// </summary>
    /// <value>
    /// The true value.
    /// </value>
    public TTarget TrueValue
    {
        get => _trueValue;
        set
        {
            _trueValue = value;
            SetConverters();
        }
    }

    /// <summary>
    /// Gets or sets the false value - which will be returned, if value is not equal to the parameter
    /// </summary>
    /// <value>
    /// The false value.
    /// </value>
    public TTarget FalseValue
    {
        get => _falseValue;
        set
        {
            _falseValue = value;
            SetConverters();
        }
    }

    public LantavoGenericEqualityConverter() : base(LantavoGenericConverterParameterMode.Required)
    {
    }

    /// <summary>
    /// Conversion is one way only. Clearing BackConverter makes ConvertBack return
    /// Binding.DoNothing.
    /// </summary>
    private void SetConverters()
    {
        // Two nulls count as equal. Otherwise val.Equals decides, so a parameter string "1" never
        // equals an int 1.
        ForeConverter = new Func<TSource, TSource, TTarget>((val, param) =>
                        {
                            // ReSharper disable once CompareNonConstrainedGenericWithNull
                            return (val != null && val.Equals(param)) || (val == null && param == null)
                                       ? _trueValue
                                       : _falseValue;
                        });
        BackConverter = null;
    }
}

/// <summary>
/// This Converter converts any value into any other type depending on the value being equal to a given one by using <see cref="LantavoGenericEqualityConverter{TSource,TTarget}"/>
/// </summary>
public class LantavoGenericEqualityConverter : LantavoGenericEqualityConverter<object, object>, IValueConverter
{
}
