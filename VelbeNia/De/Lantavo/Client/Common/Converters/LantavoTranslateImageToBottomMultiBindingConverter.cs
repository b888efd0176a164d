/*
 * Computes an image's vertical offset from the container height in values[0] and the image height
 * in values[1]; any other input returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
namespace De.Lantavo.Client.Common.Converters
{
  public class LantavoTranslateImageToBottomMultiBindingConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (values != null && values.Length > 1)
      {
        if ((values[0] is Double) && (values[1] is Double))
        {
          var targetHeight = (double)values[1];
          var containerHeight = (double)values[0];
          // Example: container 100 and image 60 give min(40, 20) = 20, which centres the image;
          // container 60 and image 100 give min(-40, -20) = -40, which lines up the bottom edges.
          return Math.Min(containerHeight - targetHeight, (containerHeight - targetHeight) / 2);
        }
      }
      return null;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
