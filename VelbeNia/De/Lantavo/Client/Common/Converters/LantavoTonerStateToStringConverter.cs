/*
 * Produces a localized toner-state string from a cartridge-error value in values[0] and a toner
 * level in values[1]. Missing or unset inputs give UnsetValue, and inputs of the wrong type are
 * traced and give an empty string. Valid inputs go to GetTonerStateString.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
namespace De.Lantavo.Client.Common.Converters
{
  public class LantavoTonerStateToStringConverter : IMultiValueConverter
  {
    public LantavoTonerStateToStringConverter()
    {
    }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // This check makes sure both indices exist before the casts; a null array or an unset entry
      // gives UnsetValue.
      if (values == null || values.Length < 2 || values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
      {
        return DependencyProperty.UnsetValue;
      }

      LantavoCartridgeErrors cartridgeErrors;
      double tonerLevel;
      try
      {
        cartridgeErrors = (LantavoCartridgeErrors)values[0];
        // The level must be a boxed double; a boxed int or long throws InvalidCastException and
        // ends as an empty string.
        tonerLevel = (double)values[1];
      }
      catch (NullReferenceException ex)
      {
        return StringEmptyAfterTracing(values, parameter, ex);
      }
      catch (InvalidCastException ex)
      {
        return StringEmptyAfterTracing(values, parameter, ex);
      }
      catch (IndexOutOfRangeException ex)
      {
        return StringEmptyAfterTracing(values, parameter, ex);
      }

      // The culture argument of Convert is unused; the app-wide localization culture and the
      // default toner-level key go to the helper.
      var result = LantavoClientCommonExtensions.GetTonerStateString(LantavoLocalization.CurrentCulture.Culture, cartridgeErrors, tonerLevel, "_EditorString_TonerLevelDefault", false);
      return result;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    #region Local Helpers

    private static string StringEmptyAfterTracing(object[] values, object parameter, Exception ex)
    {
      LantavoTracer.TraceThisCannotHappen("Wrong arguments for Convert method. Returning '{0}' instead. values/parameter={1}/{2}",
                                      "String.Empty",
                                      (values == null) ? "null" : "[" + String.Join(", ", values) + "]",
                                      LantavoNewToolsPortable.GetRepresentation(parameter)
                                     );
      LantavoTracer.TraceException(ex);
      var result = String.Empty;
      return result;
    }

    #endregion
  }
}
