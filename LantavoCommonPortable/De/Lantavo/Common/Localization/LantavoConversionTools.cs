/*
 * Turns values held in a standard unit into culture-aware text and back. The text covers lengths,
 * large lengths, areas, width-by-height sizes, semicolon-separated length lists and kilobyte file
 * sizes. Overloads without a provider use LantavoConversion.CurrentSystem and
 * LantavoLocalization.CurrentCulture; the others take both explicitly and reject null. Each
 * TryParse* wrapper turns a FormatException or OverflowException into false with 0. The
 * length-list methods convert item by item between invariant-culture numbers and localized unit
 * strings, dropping items that fail to parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace De.Lantavo.Common.Localization
{
  public static class LantavoConversionTools
  {
    /// <summary>
    /// SizeStringSeparatorChar and LengthArrayStringSeparatorChar are constants, so these
    /// initializers may refer to them although they are declared further down. The results are "x",
    /// " x " and "; ".
    /// </summary>
    public static readonly string SizeStringSeparatorString = new string(SizeStringSeparatorChar, 1);
    public static readonly string SizeStringSeparatorStringWithBlanks = " " + SizeStringSeparatorString + " ";
    public static readonly string LengthArrayStringSeparatorString = LengthArrayStringSeparatorChar + " ";
    public const char SizeStringSeparatorChar = 'x';
    public const char LengthArrayStringSeparatorChar = ';';

    public static string MakeLengthString(IFormatProvider formatProvider, LantavoUnitsInfo unitsInfo, bool omitSymbol, double standard)
    {
      if (formatProvider == null)
        throw new ArgumentNullException("formatProvider");

      if (unitsInfo == null)
        throw new ArgumentNullException("unitsInfo");

      // omitSymbol is passed through to the unit data, which decides whether the unit symbol is
      // appended.
      return unitsInfo.Length.MakeValueStringFromStandard(standard, omitSymbol, formatProvider);
    }

    public static string MakeLengthString(double standard)
    {
      // Always includes the unit symbol.
      return MakeLengthString(LantavoLocalization.CurrentCulture.Culture, LantavoConversion.CurrentSystem, false, standard);
    }

    public static double ParseLengthString(string text)
    {
      return LantavoConversion.CurrentSystem.Length.ParseValueStringToStandard(text, LantavoLocalization.CurrentCulture.Culture);
    }

    /// <summary>
    /// Only FormatException and OverflowException are caught; any other exception from the parser
    /// propagates.
    /// </summary>
    public static bool TryParseLengthString(string text, out double standard)
    {
      try
      {
        standard = ParseLengthString(text);
        return true;
      }
      catch (FormatException) { }
      catch (OverflowException) { }
      standard = 0d;
      return false;
    }

    public static string MakeLargeLengthString(IFormatProvider formatProvider, LantavoUnitsInfo unitsInfo, bool omitSymbol, double standard)
    {
      if (formatProvider == null)
        throw new ArgumentNullException("formatProvider");

      if (unitsInfo == null)
        throw new ArgumentNullException("unitsInfo");

      return unitsInfo.LargeLength.MakeValueStringFromStandard(standard, omitSymbol, formatProvider);
    }

    public static string MakeLargeLengthString(double standard)
    {
      return MakeLargeLengthString(LantavoLocalization.CurrentCulture.Culture, LantavoConversion.CurrentSystem, false, standard);
    }

    public static double ParseLargeLengthString(string text)
    {
      return LantavoConversion.CurrentSystem.LargeLength.ParseValueStringToStandard(text, LantavoLocalization.CurrentCulture.Culture);
    }

    public static bool TryParseLargeLengthString(string text, out double standard)
    {
      try
      {
        standard = ParseLargeLengthString(text);
        return true;
      }
      catch (FormatException) { }
      catch (OverflowException) { }
      standard = 0d;
      return false;
    }

    public static string MakeAreaString(IFormatProvider formatProvider, LantavoUnitsInfo unitsInfo, bool omitSymbol, double standard)
    {
      if (formatProvider == null)
        throw new ArgumentNullException("formatProvider");

      if (unitsInfo == null)
        throw new ArgumentNullException("unitsInfo");

      return unitsInfo.Area.MakeValueStringFromStandard(standard, omitSymbol, formatProvider);
    }

    public static string MakeAreaString(double standard)
    {
      return MakeAreaString(LantavoLocalization.CurrentCulture.Culture, LantavoConversion.CurrentSystem, false, standard);
    }

    public static double ParseAreaString(string text)
    {
      return LantavoConversion.CurrentSystem.Area.ParseValueStringToStandard(text, LantavoLocalization.CurrentCulture.Culture);
    }

    public static bool TryParseAreaString(string text, out double standard)
    {
      try
      {
        standard = ParseAreaString(text);
        return true;
      }
      catch (FormatException) { }
      catch (OverflowException) { }
      standard = 0d;
      return false;
    }

    public static string MakeSizeString(double width, double height)
    {
      return MakeSizeString(width, height, true);
    }

    /// <summary>
    /// Default form is width, " x ", height, each with its unit symbol.
    /// </summary>
    public static string MakeSizeString(double width, double height, bool withBlanks)
    {
      string separator = withBlanks ? SizeStringSeparatorStringWithBlanks : SizeStringSeparatorString;
      return
        MakeLengthString(width) +
        separator +
        MakeLengthString(height);
    }

    public static Tuple<double, double> ParseSizeString(string text)
    {
      // Every 'x' counts as a separator, so "1x2x3" fails with three parts. Null text becomes "",
      // one part, and also fails. Blanks around the separator stay in the parts and go to the
      // length parser.
      string[] parts = (text ?? string.Empty).Split(SizeStringSeparatorChar);
      if (parts.Length != 2)
        throw new FormatException(LantavoCommonToolsForLocalization.InvariantFormat("Text has {0} parts instead of 2.", parts.Length));

      double width = ParseLengthString(parts[0]);
      double height = ParseLengthString(parts[1]);

      return new Tuple<double, double>(width, height);
    }

    /// <summary>
    /// Example: "10;25.4" is parsed with the invariant culture. Each value is formatted in
    /// unitsInfo without its symbol, and the results are joined with "; ". An empty or unparsable
    /// item, such as the empty part after a trailing ';', is skipped. Null or whitespace input
    /// gives "".
    /// </summary>
    public static string MakeLengthArrayString(IFormatProvider formatProvider, LantavoUnitsInfo unitsInfo, string mmArrayString)
    {
      if (formatProvider == null) throw new ArgumentNullException("formatProvider");
      if (unitsInfo == null) throw new ArgumentNullException("unitsInfo");

      var list = new List<string>();

      if (!string.IsNullOrWhiteSpace(mmArrayString))
      {
        var mmStrings = mmArrayString.Split(LengthArrayStringSeparatorChar);
        foreach (string mmString in mmStrings)
        {
          try
          {
            double mmValue = double.Parse(mmString, CultureInfo.InvariantCulture);
            string value = unitsInfo.Length.MakeValueStringFromStandard(mmValue, true, formatProvider);
            list.Add(value);
          }
          catch (FormatException) { }
          catch (OverflowException) { }
        }
      }

      return string.Join(LengthArrayStringSeparatorString, list);
    }

    /// <summary>
    /// The inverse of MakeLengthArrayString: each item is parsed as a localized length in
    /// unitsInfo, and its standard value is written with the invariant culture. Items that fail are
    /// skipped.
    /// </summary>
    public static string ParseLengthArrayString(IFormatProvider formatProvider, LantavoUnitsInfo unitsInfo, string lengthArrayString)
    {
      if (formatProvider == null) throw new ArgumentNullException("formatProvider");
      if (unitsInfo == null) throw new ArgumentNullException("unitsInfo");

      var list = new List<string>();

      if (!string.IsNullOrWhiteSpace(lengthArrayString))
      {
        var lengthStrings = lengthArrayString.Split(LengthArrayStringSeparatorChar);
        foreach (string lengthString in lengthStrings)
        {
          try
          {
            double mmValue = unitsInfo.Length.ParseValueStringToStandard(lengthString, formatProvider);
            string value = mmValue.ToString(CultureInfo.InvariantCulture);
            list.Add(value);
          }
          catch (FormatException) { }
          catch (OverflowException) { }
        }
      }

      return string.Join(LengthArrayStringSeparatorString, list);
    }

    // **************************************************

    public const string FileSizeSymbol = "KB";
    private const string _KilobyteUnit = FileSizeSymbol;

    /// <summary>
    /// Sizes are counted in units of 1024 bytes, although the symbol is "KB".
    /// </summary>
    public const int FileSizeFactor = _KibibyteFactor;
    private const int _KibibyteFactor = 1024;
    public const int FileSizeDecimals = 0;

    public static string MakeFileSizeString(IFormatProvider formatProvider, long fileSizeInBytes)
    {
      if (formatProvider == null) throw new ArgumentNullException("formatProvider");
      // N0 adds the culture's group separators and no decimals. Example: 1536 bytes gives 1.5,
      // rounded up to 2, shown as "2 KB" under en-US.
      return string.Format(formatProvider, "{0:N0} {1}", MakeFileSizeValue(fileSizeInBytes), FileSizeSymbol);
    }

    public static string MakeFileSizeString(long fileSizeInBytes)
    {
      return MakeFileSizeString(LantavoLocalization.CurrentCulture.Culture, fileSizeInBytes);
    }

    public static long ParseFileSizeString(string text)
    {
      string valueText = LantavoUnitData.TrimSymbol(
        (text ?? string.Empty).TrimEnd(),
        FileSizeSymbol, true);
      // Accepts a sign, surrounding whitespace and thousands separators, but no decimal point.
      // Example: "2 KB" gives 2, then 2048 bytes. The round trip isn't exact: 1536 bytes prints as
      // "2 KB" and parses back as 2048.
      long fileSizeInKB = long.Parse(valueText, NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowThousands, LantavoLocalization.CurrentCulture.Culture);
      return MakeFileSizeInBytes(fileSizeInKB);
    }

    public static long MakeFileSizeValue(long fileSizeInBytes)
    {
      double value = ((double)fileSizeInBytes) / ((double)_KibibyteFactor);

      // Rounds away from zero: 1 byte gives 1, -1 gives -1, 0 stays 0.
      return (long)(value >= 0.0d ? Math.Ceiling(value) : Math.Floor(value));
    }
    public static long MakeFileSizeInBytes(long fileSizeInUnit)
    {
      // long.MaxValue / 1024 is exactly 2^53 = 9007199254740992 as a double, and long.MinValue /
      // 1024 is -2^53. These two values act as saturation sentinels.
      if (fileSizeInUnit == MakeFileSizeValue(long.MaxValue))
      {
        LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Warning, "{0}: The file size value {1} in {2} reached the {3}.", "MakeFileSizeInBytes", fileSizeInUnit, FileSizeSymbol, "maximum");
        return (long.MaxValue);
      }
      if (fileSizeInUnit == MakeFileSizeValue(long.MinValue))
      {
        LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Warning, "{0}: The file size value {1} in {2} reached the {3}.", "MakeFileSizeInBytes", fileSizeInUnit, FileSizeSymbol, "minimum");
        return (long.MinValue);
      }
      // Values strictly between the sentinels have a magnitude below 2^53, so multiplying by 1024
      // stays within the long range.
      return (fileSizeInUnit * _KibibyteFactor);
    }
  }
}
