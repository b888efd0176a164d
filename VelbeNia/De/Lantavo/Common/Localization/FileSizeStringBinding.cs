using System.Windows.Data;
namespace De.Lantavo.Common.Localization
{
  /// <summary>
  /// Converts ints including binary tags to strings respecting <code>LantavoConversion.CurrentSystem</code>.
  /// </summary>
  public sealed class FileSizeStringBinding : LantavoPathBaseBinding
  {
    /// <summary>
    /// Formats byte counts as file-size text and updates only when the culture changes. One way
    /// only.
    /// </summary>
    public FileSizeStringBinding() : base(null, CurrentCultureBindingOneWay)
    {
      Converter = _converter;
    }

    private static readonly IMultiValueConverter _converter = new LantavoGenericSimpleMultiConverter<long, string>(LantavoConversionTools.MakeFileSizeString, null);
  }
}
