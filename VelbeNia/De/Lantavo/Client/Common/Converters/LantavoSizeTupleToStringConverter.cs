/*
 * Formats a size tuple as "X x Y" in the current thread culture, so 210 and 297 become "210 x
 * 297"; only the forward direction is set, and BackConverter stays null.
 */
using System.Globalization;
using System.Windows.Data;
using De.Lantavo.Common.Model;
namespace De.Lantavo.Client.Common.Converters
{
  public class LantavoSizeTupleToStringConverter : LantavoGenericConverter<LantavoSizeTupleBidi, string>, IValueConverter
  {
    public LantavoSizeTupleToStringConverter()
    {
      SetConverters();
    }

    private void SetConverters()
    {
      ForeConverter = new System.Func<LantavoSizeTupleBidi, string>(v => ((LantavoSizeTuple)v).X.ToString(CultureInfo.CurrentCulture) + " x " + ((LantavoSizeTuple)v).Y.ToString(CultureInfo.CurrentCulture));
      BackConverter = null;
    }
  }
}
