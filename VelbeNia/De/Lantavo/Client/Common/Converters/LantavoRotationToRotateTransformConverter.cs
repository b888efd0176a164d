/*
 * Builds a RotateTransform from an Int32 angle in values[0] and a Boolean flag in values[1],
 * applying the angle only when the flag is true.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
namespace De.Lantavo.Client.Common.Converters
{
  internal class LantavoRotationToRotateTransformConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (values == null)
      {
        throw new ArgumentNullException("values");
      }

      // Zero degrees is the default, so a false flag or a mistyped entry gives an unrotated
      // transform; for example, 90 with false gives 0.
      var result = 0;
      if (values[0] is Int32)
      {
        var value = (Int32)values[0];
        if (values[1] is Boolean)
        {
          var isFlipped = (Boolean)values[1];
          if (isFlipped)
          {
            result = value;
          }
        }        
      }

      return new RotateTransform(result);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
