/*
 * Picks one of four bitmap images for a LantavoSimpleCheckResult value. The images are settable
 * properties, so each converter instance carries its own set, and anything other than the four
 * known results yields UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using De.Lantavo.Common.Model;
namespace De.Lantavo.Client.Common.Converters
{
  public class LantavoSimpleCheckResultToBitmapImageConverter : IValueConverter
  {
    /// <summary>
    /// Returned for Ok; if this image is left unset, Convert returns null for that result.
    /// </summary>
    public BitmapImage SimpleCheckResultOkBitmapImage
    {
      get;
      set;
    }

    public BitmapImage SimpleCheckResultInfoBitmapImage
    {
      get;
      set;
    }

    public BitmapImage SimpleCheckResultWarningBitmapImage
    {
      get;
      set;
    }

    public BitmapImage SimpleCheckResultErrorBitmapImage
    {
      get;
      set;
    }

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value != null)
      {
        if (value is LantavoSimpleCheckResult)
        {
          var checkResult = (LantavoSimpleCheckResult)value;

          // Null, other types and undefined enum values all end in UnsetValue, so the binding uses
          // its fallback instead of a null image.
          switch (checkResult)
          {
            case LantavoSimpleCheckResult.Ok:
              return SimpleCheckResultOkBitmapImage;
            case LantavoSimpleCheckResult.Info:
              return SimpleCheckResultInfoBitmapImage;
            case LantavoSimpleCheckResult.Warning:
              return SimpleCheckResultWarningBitmapImage;
            case LantavoSimpleCheckResult.Error:
              return SimpleCheckResultErrorBitmapImage;
            default:
              return DependencyProperty.UnsetValue;
          }
        }
      }
      return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    #endregion
  }
}
