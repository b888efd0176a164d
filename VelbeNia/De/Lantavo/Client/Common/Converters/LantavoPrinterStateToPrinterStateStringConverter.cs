/*
 * Turns bound printer, finishing-device and toner values, plus an optional scanner state, into one
 * localized printer-state string for a WPF multi-binding. The constructor decides whether a
 * scanner entry is expected, which fixes how many leading values must be set. Convert checks for
 * unset inputs, casts every entry by position and passes them with the app-wide localization
 * culture to GetPrinterStateString. Cast or index failures are traced and give an empty string.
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
  public class LantavoPrinterStateToPrinterStateStringConverter : IMultiValueConverter
  {
    /// <summary>
    /// Fixed at construction; decides whether values[11] is read as scanner state and whether the
    /// fallback entry sits at index 12 or 11.
    /// </summary>
    private readonly bool _isScannerInfoExpected;

    public LantavoPrinterStateToPrinterStateStringConverter(bool isScannerInfoExpected)
    {
      _isScannerInfoExpected = isScannerInfoExpected;
    }

    #region IMultiValueConverter Members

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (values == null)
      {
        return DependencyProperty.UnsetValue;
      }

      // Example: with scanner info the required entries are indices 0 to 11, twelve in all;
      // without it they are 0 to 10.
      var minValuesLength = _isScannerInfoExpected ? 12 : 11;

      // While any required entry is unset, the entry just after them is passed through as a
      // fallback; if the array ends there, UnsetValue is returned.
      if (values.Take(minValuesLength).Contains(DependencyProperty.UnsetValue))
      {
        try
        {
          return values[minValuesLength];
        }
        catch (IndexOutOfRangeException)
        {
          return DependencyProperty.UnsetValue;
        }
      }

      LantavoPrinterErrors printerErrors;
      LantavoPrinterWarnings printerWarnings;
      LantavoPrinterActivities printerActivities;
      LantavoFinishingDeviceErrors finishingDeviceErrors;
      LantavoFinishingDeviceActivity finishingDeviceActivity;
      LantavoFinishingDeviceErrors finishingDeviceWarnings;
      long tonerCyan;
      long tonerMagenta;
      long tonerYellow;
      long tonerBlack;
      long tonerWaste;
      LantavoScannerStateInfo scannerStateInfo;
      bool isScanAndCopyActive;
      try
      {
        printerErrors = (LantavoPrinterErrors)values[0];
        printerWarnings = (LantavoPrinterWarnings)values[1];
        printerActivities = (LantavoPrinterActivities)values[2];
        finishingDeviceErrors = (LantavoFinishingDeviceErrors)values[3];
        finishingDeviceActivity = (LantavoFinishingDeviceActivity)values[4];
        finishingDeviceWarnings = (LantavoFinishingDeviceErrors)values[5];
        tonerCyan = (long)values[6];
        tonerMagenta = (long)values[7];
        tonerYellow = (long)values[8];
        tonerBlack = (long)values[9];
        tonerWaste = (long)values[10];
        scannerStateInfo = _isScannerInfoExpected ? (LantavoScannerStateInfo)values[11] : null;
        // The converter parameter must be a boxed bool; a null parameter, a mistyped entry or a
        // short array lands in the handlers below.
        isScanAndCopyActive = (bool)parameter;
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

      var result = LantavoClientCommonExtensions.GetPrinterStateString(LantavoLocalization.CurrentCulture.Culture, printerErrors, printerWarnings, printerActivities, finishingDeviceErrors, finishingDeviceActivity, finishingDeviceWarnings, tonerCyan, tonerMagenta, tonerYellow, tonerBlack, tonerWaste, scannerStateInfo, isScanAndCopyActive);
      return result;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    #endregion

    #region Local Helpers

    /// <summary>
    /// Logs the values and parameter as a can't-happen condition plus the exception, then returns
    /// an empty string so the bound text stays blank.
    /// </summary>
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
