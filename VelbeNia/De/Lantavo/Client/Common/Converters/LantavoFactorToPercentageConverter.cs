/*
 * Formats a factor as a percentage string through LantavoConversion.CurrentSystem and parses such
 * a string back to a factor. Both directions use LantavoLocalization's current culture rather than
 * the culture passed in by the binding.
 */
using System;
using System.Globalization;

using De.Lantavo.Common;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.Common.Converters;

public class LantavoFactorToPercentageConverter : System.Windows.Data.IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        object? output               = null;
        var     doubleValue          = 0.0;

        // A value that cannot be converted is traced and leaves doubleValue at 0, which then
        // yields null.
        try
        {
            doubleValue = System.Convert.ToDouble(value, LantavoLocalization.CurrentCulture.Culture);
        }
        catch (FormatException exception)
        {
            LantavoTracer.TraceExceptionMessageAndType(exception);
        }
        catch (InvalidCastException exception)
        {
            LantavoTracer.TraceExceptionMessageAndType(exception);
        }

        var systemParameter = LantavoConversion.CurrentSystem.Percentage;
        
        // An int parameter of 0, 1 or 2 selects Percentage0, Percentage1 or Percentage2; any other
        // parameter keeps Percentage.
        if (parameter is int intParam)
        {
            switch (intParam)
            {
                case 0:
                {
                    systemParameter = LantavoConversion.CurrentSystem.Percentage0;
                    break;
                }

                case 1:
                {
                    systemParameter = LantavoConversion.CurrentSystem.Percentage1;
                    break;
                }

                case 2:
                {
                    systemParameter = LantavoConversion.CurrentSystem.Percentage2;
                    break;
                }

                default:
                {
                   break;
                }
            }
        }
            
        // Zero and negative factors, including failed conversions, return null instead of a
        // formatted string.
        if (doubleValue > 0.0)
        {
            output = systemParameter.MakeValueStringFromStandard(doubleValue, false, LantavoLocalization.CurrentCulture.Culture);
        }

        return output;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        object? output     = null;

        // Empty or whitespace text, or a value that is not a string, returns null; format or
        // overflow failures during parsing are traced and also return null.
        if (value is string stringValue && !string.IsNullOrWhiteSpace(stringValue))
        {
            try
            {
                // Parsing always uses Percentage, whatever parameter was used to format the value.
                output = LantavoConversion.CurrentSystem.Percentage.ParseValueStringToStandard(stringValue, LantavoLocalization.CurrentCulture.Culture);
            }
            catch (FormatException exception)
            {
                LantavoTracer.TraceExceptionMessageAndType(exception);
            }
            catch (OverflowException exception)
            {
                LantavoTracer.TraceExceptionMessageAndType(exception);
            }
        }

        return output;
    }
}
