/*
 * Passes lengths through LantavoConversion.ToLength and back through FromLength; only the
 * unit-system binding is given, because no text is formatted.
 */
using System;
using System.Windows.Data;
namespace De.Lantavo.Common.Localization
{
  public sealed class LengthBinding : LantavoPathBaseBinding
  {
    public LengthBinding() : base(null, CurrentSystemBindingOneWay)
    {
      Converter = _converter;
    }

    private static readonly IMultiValueConverter _converter = new LantavoGenericSimpleMultiConverter<Double, Double>(LantavoConversion.ToLength, LantavoConversion.FromLength);
  }
}
