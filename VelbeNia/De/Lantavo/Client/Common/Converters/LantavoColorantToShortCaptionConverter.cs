/*
 * Turns a LantavoColorantColor into a short caption for display: one letter for Black, Cyan,
 * Magenta, Yellow, Red, Green and Blue, and two letters for the two lighter black variants. Only
 * the forward direction is implemented.
 */
using System;
using System.Globalization;

using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Converters;

public class LantavoColorantToShortCaptionConverter : System.Windows.Data.IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A null value, a value of another type, or an enum value not listed below all fall
        // through to the empty string.
        if (value is not null && value is LantavoColorantColor colorant)
        {
            switch (colorant)
            {
                case LantavoColorantColor.Black:
                {
                    return @"K";
                }

                case LantavoColorantColor.Cyan:
                {
                    return @"C";
                }

                case LantavoColorantColor.Magenta:
                {
                    return @"M";
                }

                case LantavoColorantColor.Yellow:
                {
                    return @"Y";
                }

                // The lighter blacks keep the K of Black and add a lowercase prefix, so their
                // captions stay distinct from plain K.
                case LantavoColorantColor.LightBlack:
                {
                    return @"mK";
                }

                case LantavoColorantColor.ExtraLightBlack:
                {
                    return @"pK";
                }

                case LantavoColorantColor.Red:
                {
                    return "R";
                }

                case LantavoColorantColor.Green:
                {
                    return "G";
                }

                case LantavoColorantColor.Blue:
                {
                    return "B";
                }
            }
        }

        return string.Empty;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
