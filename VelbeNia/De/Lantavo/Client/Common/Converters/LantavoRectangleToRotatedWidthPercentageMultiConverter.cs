/*
 * Gives the horizontal extent of a rectangle after a quarter-turn rotation, as a localized
 * percentage string, from width, height and a LantavoRotation; missing or mistyped inputs yield
 * UnsetValue, and a null array throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
namespace De.Lantavo.Client.Common.Converters
{
  public class LantavoRectangleToRotatedWidthPercentageMultiConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (values == null)
      {
        throw new ArgumentNullException("values");
      }

      if (values.Length >= 3)
      {
        if (values[0] is Double)
        {
          var width = (Double)values[0];
          if (values[1] is Double)
          {
            var height = (Double)values[1];
            if (values[2] is LantavoRotation)
            {
              var rotation = (LantavoRotation)values[2];

              Double result;
              // Quarter turns swap the axes, so r90 and r270 report the height, while r0, r180 and
              // unknown rotations report the width; for example, width 0.3 and height 0.4 at r90
              // give 0.4.
              switch (rotation)
              {
                case LantavoRotation.r0:
                case LantavoRotation.r180:
                  result = width;
                  break;
                case LantavoRotation.r90:
                case LantavoRotation.r270:
                  result = height;
                  break;
                default:
                  result = width;
                  break;
              }

              // ! ConvertBack for this class cannot be implemented and should not be implemented.
              return LantavoConversion.CurrentSystem.Percentage.MakeValueStringFromStandard(result, false, LantavoLocalization.CurrentCulture.Culture);
            }
          }
        }
      }
      return DependencyProperty.UnsetValue;
    }

    /// <summary>
    /// Returns null instead of converting back.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      return null;
    }
  }
}
