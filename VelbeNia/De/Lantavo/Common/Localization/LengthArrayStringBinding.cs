/*
 * Both delegates read the current culture and unit system when they are called, not when the
 * converter is created, so the shared static converter follows later changes to either.
 */
using System;
using System.Windows.Data;
namespace De.Lantavo.Common.Localization
{
  /// <summary>
  /// Converts mm double array to strings respecting the current unit system.
  /// </summary>
  public sealed class LengthArrayStringBinding : LantavoPathBaseBinding
  {
    public LengthArrayStringBinding() : base(null, CurrentSystemBindingOneWay, CurrentCultureBindingOneWay)
    {
      Converter = _converter;
    }

    /// <summary>
    /// Forward direction: hands the raw list string to LantavoConversionTools together with the
    /// culture and unit system current at this call.
    /// </summary>
    private static String MakeLengthArrayString(String mmListLengthString)
    {
      return LantavoConversionTools.MakeLengthArrayString(LantavoLocalization.CurrentCulture.Culture, LantavoConversion.CurrentSystem, mmListLengthString);
    }

    private static String ParseLengthArrayString(String currentUnitListLengthString)
    {
      return LantavoConversionTools.ParseLengthArrayString(LantavoLocalization.CurrentCulture.Culture, LantavoConversion.CurrentSystem, currentUnitListLengthString);
    }

    private static readonly IMultiValueConverter _converter = new LantavoGenericSimpleMultiConverter<string, string>(MakeLengthArrayString, ParseLengthArrayString);
  }
}
