using System;
using System.Windows.Data;

namespace De.Lantavo.Client.Common.Converters;

/// <summary>
/// Converts a boolean value to any object as defined by <b>Of</b> type defined in <typeparamref name="TTarget"/> parameter
/// </summary>
/// <typeparam name="TTarget">The type of the resulting object (converter result)</typeparam>
public class LantavoGenericBooleanConverter<TTarget> : LantavoGenericConverter<bool, TTarget> , IValueConverter
{
    /// <summary>
    /// A boolean converter whose ForeConverter and BackConverter are rebuilt every time TrueValue
    /// or FalseValue is set.
    /// </summary>
    private TTarget _trueValue;

    private TTarget _falseValue;

    /// <summary>
    /// Gets or sets the true value.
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
    /// Gets or sets the false value.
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

    /// <summary>
    /// The lambdas read the fields rather than capture values, so later setter calls also take
    /// effect.
    /// </summary>
    private void SetConverters()
    {
        ForeConverter = new Func<bool, TTarget>(boolean =>
                        {
                            return boolean
                                       ?  _trueValue
                                       : _falseValue;
                        });
        // Only a value equal to TrueValue maps back to true. Anything else, including FalseValue,
        // gives false.
        BackConverter = new Func<TTarget, bool>(@object =>
                        {
                            // ReSharper disable once CompareNonConstrainedGenericWithNull
                            return (@object == null  &&        _trueValue == null) ||
                                   (@object != null  && @object.Equals(_trueValue));
                        });
    }
}

/// <summary>
/// Converts a boolean value to any object
/// </summary>
public class LantavoGenericBooleanConverter : LantavoGenericBooleanConverter<object>, IValueConverter
{
}
