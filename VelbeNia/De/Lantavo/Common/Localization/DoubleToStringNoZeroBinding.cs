/*
 * Binds a double length to a length string from LantavoConversionTools and parses strings back,
 * yielding null for zero or for values that are not doubles.
 */
using System;
using System.Windows.Data;
namespace De.Lantavo.Common.Localization
{
  public sealed class DoubleToStringNoZeroBinding : LantavoPathBaseBinding
  {
    public DoubleToStringNoZeroBinding() : base(null, CurrentSystemBindingOneWay, CurrentCultureBindingOneWay)
    {
      Converter = _converter;
    }

    /// <summary>
    /// Static, so one converter instance serves every binding of this type.
    /// </summary>
    private static readonly IMultiValueConverter _converter = new LantavoGenericSimpleMultiConverter<Object, String>(Convert, ConvertBack);

    private static String Convert(Object value)
    {
      if (value != null && value is Double)
      {
        var length = (Double)value;
        // Zero counts as no value, so 0 yields null while 12.5 is formatted.
        if (length != 0)
        {
          return LantavoConversionTools.MakeLengthString(length);
        }
      }
      return null;
    }

    private static Object ConvertBack(Object value)
    {
      var source = value as String;
      if (source != null)
      {
        return LantavoConversionTools.ParseLengthString(source);
      }
      return null;
    }
  }
}
