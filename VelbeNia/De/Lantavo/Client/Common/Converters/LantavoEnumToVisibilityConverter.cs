using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace De.Lantavo.Client.Common.Converters;

/// <summary>
/// Converts a booleanized enum value to visbility
/// </summary>
/// <remarks>Enum might be flag enumerations, this will specify, if the flag of the parameter enumeration is set.
/// However, the actual enum state has to be EXACTLY the same type as the parameter is! </remarks>
public class LantavoEnumToVisibilityConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, System.Type targetType, object? parameter, CultureInfo culture)
    {
        // Both arguments must be present enums. A missing ConverterParameter throws here instead
        // of failing silently.
        if (parameter is null)
        {
            throw new ArgumentNullException($"{nameof(parameter)}");
        }

        if (value == null)
        {
            throw new ArgumentNullException($"{nameof(value)}");
        }

        if (parameter is not Enum paramaterEnum)
        {
            throw new ArgumentException("Not an enum", nameof(parameter));
        }

        if (value is not Enum valueEnum)
        {
            throw new ArgumentException("Not an enum", nameof(value));
        }

        // flags ? ... otherwise equal values !
        if (valueEnum.GetType().GetCustomAttributes(typeof(FlagsAttribute), true).Any())
        {
            return valueEnum.HasFlag(paramaterEnum) ? Visibility.Visible : Visibility.Collapsed;
        }

        // Equals on different enum types returns false even when the underlying numbers match.
        return valueEnum.Equals(paramaterEnum) ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <inheritdoc />
    public object ConvertBack(object? value, System.Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
