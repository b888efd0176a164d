/*
 * Formats a page count as a whole number with group separators in the localization culture; there
 * is no back direction.
 */
using System.Windows.Data;
namespace De.Lantavo.Common.Localization
{
  public sealed class TotalNumberOfPagesStringBinding : LantavoPathBaseBinding
  {
    public TotalNumberOfPagesStringBinding() : base(null, CurrentCultureBindingOneWay)
    {
      Converter = _converter;
    }

    private static string ToTotalNumberOfPagesString(int jobPagesCount)
    {
      // "N0" gives no decimals and culture-specific grouping, so 12345 shows as "12,345" in
      // English.
      var formatString = "N0";

      var countString = jobPagesCount.ToString(formatString, LantavoLocalization.CurrentCulture.Culture);
      var result = "" + countString + "";

      return result;
    }

    private static readonly IMultiValueConverter _converter = new LantavoGenericSimpleMultiConverter<int, string>(ToTotalNumberOfPagesString, null);
  }
}
