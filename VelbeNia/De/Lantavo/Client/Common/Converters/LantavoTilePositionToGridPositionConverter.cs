/*
 * Maps a 1-based tile position to a grid index with a stride of two, so 1 gives 0, 2 gives 2 and 3
 * gives 4, while 0 or negative positions clamp to 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;
namespace De.Lantavo.Client.Common.Converters
{
  public class LantavoTilePositionToGridPositionConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var newValue = ((int)value - 1) * 2;
      if (newValue >= 0)
      {
        return newValue;
      }
      return 0;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
