/*
 * Binds a factor to a percentage figure through the current system's Percentage and maps negative
 * factors to NaN; the back direction converts without a sign check.
 */
using System;
using System.Windows.Data;
namespace De.Lantavo.Common.Localization
{
  public sealed class PercentageNonnegativeBinding : LantavoPathBaseBinding
  {
    public PercentageNonnegativeBinding() : base(null, CurrentSystemBindingOneWay)
    {
      Converter = _converter;
    }

    private static double ToNonNegativePercentage(double factor)
    {
      // Example: -0.1 yields NaN, while 0 is converted as usual.
      return (factor >= 0) ? LantavoConversion.CurrentSystem.Percentage.FromStandard(factor) : Double.NaN;
    }

    private static double FromPercentage(double percentage)
    {
      return LantavoConversion.CurrentSystem.Percentage.ToStandard(percentage);
    }

    private static readonly IMultiValueConverter _converter = new LantavoGenericSimpleMultiConverter<double, double>(ToNonNegativePercentage, FromPercentage);
  }
}
