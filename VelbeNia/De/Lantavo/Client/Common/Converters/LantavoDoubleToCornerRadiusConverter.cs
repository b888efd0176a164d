/*
 * Converts a double into a CornerRadius with that value on all four corners, and converts back by
 * averaging the corners.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace De.Lantavo.Client.Common.Converters;

public class LantavoDoubleToCornerRadiusConverter : IValueConverter
{
    public object Convert(object? value, Type targetType,object? parameter, CultureInfo culture)
    {
        // Anything that is not a boxed double, such as an int or null, gives square corners.
        var output = new CornerRadius {BottomLeft = 0.0, BottomRight = 0.0, TopLeft = 0.0, TopRight = 0.0};

        if (value is double d)
        {
            output = new CornerRadius {BottomLeft = d, BottomRight = d, TopLeft = d, TopRight = d};
        }

        return output;
    }

    public object ConvertBack(object? value,Type targetType,object? parameter,CultureInfo culture)
    {
        var outDouble = 0.0;

        if (value is CornerRadius corner)
        {
            // Example: corners 2, 2, 4, 4 average to 3; a value that is not a CornerRadius gives
            // 0.
            outDouble = (corner.BottomLeft + corner.BottomRight
                                          + corner.TopLeft + corner.TopRight) / 4;
        }

        return outDouble;
    }
}
