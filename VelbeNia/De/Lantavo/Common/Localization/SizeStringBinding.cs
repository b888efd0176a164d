/*
 * Binds two doubles, the Width and Height members of the bound path, to one size string and parses
 * such strings back into both through LantavoConversionTools.
 */
using System;
using System.Windows.Data;
namespace De.Lantavo.Common.Localization
{
  /// <summary>
  /// Converts sizes to strings respecting <code>LantavoConversion.CurrentSystem</code>.
  /// </summary>
  public sealed class SizeStringBinding : LantavoPathBaseBinding
  {
    public SizeStringBinding() : base(_pathCallback, CurrentSystemBindingOneWay, CurrentCultureBindingOneWay)
    {
      Converter = _converter;
    }

    /// <summary>
    /// Adds Width and Height to path
    /// </summary>
    private static readonly Func<string, Tuple<BindingMode, string>[]> _pathCallback = path =>
      new[]
        {
          MakePathInfo(path, "Width"),
          MakePathInfo(path, "Height")
        };

    /// <summary>
    /// The two input types and one output type match the two path entries above, in Width then
    /// Height order.
    /// </summary>
    private static readonly IMultiValueConverter _converter = new LantavoGenericSimpleMultiConverter<double, double, string>(LantavoConversionTools.MakeSizeString, LantavoConversionTools.ParseSizeString);
  }
}
