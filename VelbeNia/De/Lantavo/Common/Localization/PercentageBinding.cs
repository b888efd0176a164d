/*
 * Binds a double factor to a percentage figure from the current unit system's Percentage and
 * converts it back. Each direction looks up LantavoConversion.CurrentSystem at call time, so the
 * shared static converter follows a system change.
 */
using System.Windows.Data;
namespace De.Lantavo.Common.Localization
{
  public sealed class PercentageBinding : LantavoPathBaseBinding
  {
    public PercentageBinding() : base(null, CurrentSystemBindingOneWay)
    {
      Converter = _converter;
    }

    private static double ToPercentage(double factor)
    {
      return LantavoConversion.CurrentSystem.Percentage.FromStandard(factor);
    }

    private static double FromPercentage(double percentage)
    {
      return LantavoConversion.CurrentSystem.Percentage.ToStandard(percentage);
    }

    private static readonly IMultiValueConverter _converter = new LantavoGenericSimpleMultiConverter<double, double>(ToPercentage, FromPercentage);
  }
}
