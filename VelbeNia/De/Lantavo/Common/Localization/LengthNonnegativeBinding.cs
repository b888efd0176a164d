/*
 * Works like a plain length binding, except that negative inputs become NaN on the way out; the
 * back direction uses FromLength unchanged.
 */
using System;
using System.Windows.Data;
namespace De.Lantavo.Common.Localization
{
  public sealed class LengthNonnegativeBinding : LantavoPathBaseBinding
  {
    public LengthNonnegativeBinding() : base(null, CurrentSystemBindingOneWay)
    {
      Converter = _converter;
    }

    private static double ToNonNegativeLength(double standard)
    {
      // Example: -1 gives NaN, while 0 converts normally.
      return (standard >= 0) ? LantavoConversion.ToLength(standard) : Double.NaN;
    }

    private static readonly IMultiValueConverter _converter = new LantavoGenericSimpleMultiConverter<Double, Double>(ToNonNegativeLength, LantavoConversion.FromLength);
  }
}
