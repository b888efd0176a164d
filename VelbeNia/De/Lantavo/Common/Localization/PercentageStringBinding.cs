/*
 * Formats a factor as a localized percentage string and parses such strings back, reading both the
 * current unit system and the current localization culture at each call.
 */
using System.Windows.Data;
namespace De.Lantavo.Common.Localization
{
  public sealed class PercentageStringBinding : LantavoPathBaseBinding
  {
    public PercentageStringBinding() : base(null, CurrentSystemBindingOneWay, CurrentCultureBindingOneWay)
    {
      Converter = _converter;
    }

    private static string ToPercentageString(double factor)
    {
      return LantavoConversion.CurrentSystem.Percentage.MakeValueStringFromStandard(factor, false, LantavoLocalization.CurrentCulture.Culture);
    }

    private static double FromPercentageString(string percentageString)
    {
      // Parsing uses the same culture as formatting, so a string produced here reads back under
      // that culture.
      return LantavoConversion.CurrentSystem.Percentage.ParseValueStringToStandard(percentageString, LantavoLocalization.CurrentCulture.Culture);
    }

    private static readonly IMultiValueConverter _converter = new LantavoGenericSimpleMultiConverter<double, string>(ToPercentageString, FromPercentageString);
  }
}
