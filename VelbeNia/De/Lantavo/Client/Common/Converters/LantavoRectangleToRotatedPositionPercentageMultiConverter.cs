/*
 * Gives the horizontal start of a rectangle after rotating the page in quarter turns, as a
 * localized percentage string. The inputs are x, y, width and height on a scale where the full
 * extent is 1, plus a LantavoRotation. Any missing or mistyped input yields UnsetValue, and a null
 * array throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
namespace De.Lantavo.Client.Common.Converters
{
  public class LantavoRectangleToRotatedPositionPercentageMultiConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (values == null)
      {
        throw new ArgumentNullException("values");
      }

      if (values.Length >= 5)
      {
        if (values[0] is Double)
        {
          var xPosition = (Double)values[0];
          if (values[1] is Double)
          {
            var yPosition = (Double)values[1];
            if (values[2] is Double)
            {
              var width = (Double)values[2];
              if (values[3] is Double)
              {
                var height = (Double)values[3];
                if (values[4] is LantavoRotation)
                {
                  var rotation = (LantavoRotation)values[4];

                  Double result;
                  // Example with x 0.1, y 0.2, width 0.3 and height 0.4: r0 gives 0.1, r90 gives 1
                  // - 0.2 - 0.4 = 0.4, r180 gives 1 - 0.1 - 0.3 = 0.6 and r270 gives 0.2; unknown
                  // rotations act like r0.
                  switch (rotation)
                  {
                    case LantavoRotation.r0:
                      result = xPosition;
                      break;
                    case LantavoRotation.r90:
                      result = 1d - yPosition - height;
                      break;
                    case LantavoRotation.r180:
                      result = 1d - xPosition - width;
                      break;
                    case LantavoRotation.r270:
                      result = yPosition;
                      break;
                    default:
                      result = xPosition;
                      break;
                  }

                  // ! ConvertBack for this class cannot be implemented and should not be implemented.
                  return LantavoConversion.CurrentSystem.Percentage.MakeValueStringFromStandard(result, false, LantavoLocalization.CurrentCulture.Culture);
                }
              }
            }
          }
        }
      }
      return DependencyProperty.UnsetValue;
    }

    /// <summary>
    /// Returns null rather than throwing; no conversion back is attempted.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      return null;
    }
  }
}
