using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
namespace De.Lantavo.Client.Common.Converters
{
  /// <summary>
  /// Converts a string to uppercase string, i.e. "hello world" to "HELLO WORLD".
  /// </summary>
  public class LantavoStringToUppercaseConverter : IValueConverter
  {
    /// <summary>
    /// Converts a string to uppercase string, i.e. "hello world" to "HELLO WORLD".
    /// Set parameter to "Lower" to convert to lowercase.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var source = value as String;
      if (source == null)
      {
        // Non-string values, including null, pass through unchanged.
        return value;
      }

      // The parameter is matched to a casing name; anything unparsable, including null, means
      // uppercase. Lowercase is also accepted, and the remaining name leaves the text unchanged.
      CharacterCasing casing;
      if (!Enum.TryParse((parameter as String) ?? String.Empty, out casing))
      {
        casing = CharacterCasing.Upper;
      }

      switch (casing)
      {
        case CharacterCasing.Lower:
          return source.ToLower(culture);
        case CharacterCasing.Upper:
          return source.ToUpper(culture);
        default:
          return source;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
