/*
 * Converts a TimeSpan to and from text in the current culture's general short format "g", so one
 * and a half hours shows as "1:30:00".
 */
using System;
using System.Globalization;
using System.Windows.Data;
namespace De.Lantavo.Client.Common.Converters
{
  public class LantavoTimeSpanToStringConverter : LantavoGenericConverter<TimeSpan, string>, IValueConverter
  {
    public LantavoTimeSpanToStringConverter()
    {
      SetConverters();
    }

    private void SetConverters()
    {
      ForeConverter = new Func<TimeSpan, string>(v => v.ToString("g", CultureInfo.CurrentCulture));
      BackConverter = new Func<string, TimeSpan>(v =>
      {
        int dummy;
        if (int.TryParse(v, out dummy))
        {
          // The string has no format information so we force it to be read as hours.
          return TimeSpan.ParseExact(v, "%h", CultureInfo.CurrentCulture);
        }
        // Text with separators, such as "1:30:00", must match "g" or ParseExact throws a
        // FormatException.
        return TimeSpan.ParseExact(v, "g", CultureInfo.CurrentCulture);
      });
    }
  }
}
