using System;

namespace De.Lantavo.Common.Localization {
	public class LantavoUnitData {
		#region Public properties

		/// <summary>
		/// Gets the unit symbol.
		/// </summary>
		public string Symbol { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the unit symbol is preceeded by a span.
		/// </summary>
		public bool IsSpaced { get; private set; }

		/// <summary>
		/// Gets the factor of the unit.
		/// </summary>
		/// <remarks>
		/// The factor is to be used to multiply a value in the unit in order to get a normalized value which is easy to work with.
		/// It is to be used to divide a normalized value in order to obtain a value in the unit.
		/// </remarks>
		public double Factor { get; private set; }

		/// <summary>
		/// Gets the number of decimals displayed for the unit.
		/// </summary>
		public int Decimals { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance has decimals.
		/// </summary>
		public bool HasDecimals { get; private set; }

		/// <summary>
		/// Gets the step size if a decimal value is to be considered.
		/// </summary>
		public double DecimalStep { get; private set; }

		#endregion


		#region Construction and cleanup

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoUnitData"/> class.
		/// </summary>
		/// <param name="symbol">The symbol.</param>
		/// <param name="isSpaced">Indicates whether the symbol is spaced.</param>
		/// <param name="factor">The factor.</param>
		/// <param name="decimals">The number of decimals.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// factor
		/// or
		/// decimals
		/// </exception>
		public LantavoUnitData(string symbol, bool isSpaced, double factor, int decimals) {
			// Zero, negative and positive infinity are rejected, because FromStandard divides by
			// the factor.
			if (factor <= 0 || double.IsPositiveInfinity(factor)) {
				throw new ArgumentOutOfRangeException("factor", factor, "The factor must be positive.");
			}
			// Math.Round accepts only 0 to 15 digits, so this keeps FromStandardRounded from
			// throwing.
			if (decimals < 0 || decimals > 15) {
				throw new ArgumentOutOfRangeException("decimals", decimals, "The number of decimal places must not be less than 0 or greater than 15.");
			}
			// Range checks run before this, so a bad factor or decimals is reported even when the
			// symbol is also null.
			Symbol = symbol ?? throw new ArgumentNullException("symbol");
			IsSpaced = isSpaced;
			Factor = factor;
			Decimals = decimals;
			HasDecimals = Decimals > 0;
			// Example: 2 decimals give a step of 0.01; 0 decimals give 1.
			DecimalStep = Math.Pow(10, -Decimals);
		}

		/// <summary>
		/// Copies a unit and overrides only the non-null arguments. The result goes through the
		/// constructor again, so the same validation applies.
		/// </summary>
		public static LantavoUnitData CreateFrom(LantavoUnitData unitData, string symbol, bool? isSpaced, double? factor, int? decimals) {
			if (unitData == null) {
				throw new ArgumentNullException("unitData");
			}
			return new LantavoUnitData(symbol ?? unitData.Symbol, isSpaced ?? unitData.IsSpaced, factor ?? unitData.Factor, decimals ?? unitData.Decimals);
		}

		#endregion


		#region Unit conversion and formatting

		/// <summary>
		/// Converts a value in the unit of this instance into the normalized length.
		/// </summary>
		/// <param name="value">The value in the unit of this instance.</param>
		/// <returns>The value map to the normalized length.</returns>
		public double ToStandard(double value) {
			return value * Factor;
		}

		/// <summary>
		/// Converts a value in the normalized length into the unit of this instance.
		/// </summary>
		/// <param name="standard">The value in the standard length.</param>
		/// <returns>The value map to the unit of this instance.</returns>
		public double FromStandard(double standard) {
			return standard / Factor;
		}

		/// <summary>
		/// Converts a value in the normalized length into the unit of this instance and applies rounding.
		/// </summary>
		/// <param name="standard">The value in the standard length.</param>
		/// <returns>The value map to the unit of this instance, rounded to the precision of this instance.</returns>
		public double FromStandardRounded(double standard) {
			// Midpoints round away from zero, e.g. 2.5 with 0 decimals gives 3, not the banker's
			// 2.
			return Math.Round(FromStandard(standard), Decimals, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Gets a string representation of the specified value in the parent unit to be displayed in a text box 
		/// for inline editing.
		/// </summary>
		/// <param name="value">The value in the parent unit.</param>
		/// <param name="omitSymbol">if set to <c>true</c> then the symbol is omitted when creating the string.</param>
		/// <param name="formatProvider">A format provider.</param>
		public string MakeValueString(double value, bool omitSymbol, IFormatProvider formatProvider) {
			if (formatProvider == null) {
				throw new ArgumentNullException("formatProvider");
			}
			// "N" adds group separators, e.g. 1234.5 with 2 decimals gives "1,234.50" in en-US.
			var text = value.ToString("N" + Decimals, formatProvider);
			if (omitSymbol) {
				return text;
			}
			return AppendSymbol(text);
		}

		/// <summary>
		/// Parses the specified string in the parent unit to a value.
		/// </summary>
		/// <param name="text">The string in the parent unit.</param>
		/// <param name="formatProvider">A format provider.</param>
		/// <returns>The value in the parent unit.</returns>
		public double ParseValueString(string text, IFormatProvider formatProvider) {
			if (formatProvider == null) {
				throw new ArgumentNullException("formatProvider");
			}
			// Trailing blanks are removed before the symbol, so "12 mm " still parses. Null or
			// empty text throws FormatException. Group separators written by "N" parse back under
			// the default number styles.
			return double.Parse(TrimSymbol((text ?? string.Empty).TrimEnd()), formatProvider);
		}

		/// <summary>
		/// Gets a string representation of the specified standardized value to be displayed in a text box 
		/// for inline editing.
		/// </summary>
		/// <param name="standard">The standardized value.</param>
		/// <param name="omitSymbol">if set to <c>true</c> then the symbol is omitted when creating the string.</param>
		/// <param name="formatProvider">A format provider.</param>
		public string MakeValueStringFromStandard(double standard, bool omitSymbol, IFormatProvider formatProvider) {
			// Store the value that corresponds to the parent unit.
			var value = FromStandard(standard);
			return MakeValueString(value, omitSymbol, formatProvider);
		}

		/// <summary>
		/// Parses the specified string to a standardized value.
		/// </summary>
		/// <param name="text">The string to parse.</param>
		/// <param name="formatProvider">A format provider.</param>
		public double ParseValueStringToStandard(string text, IFormatProvider formatProvider) {
			var value = ParseValueString(text, formatProvider);
			return ToStandard(value);
		}

		/// <summary>
		/// Appends the symbol to the provided text according to the spacing setting.
		/// </summary>
		/// <param name="text">The text to receive the symbol.</param>
		public string AppendSymbol(string text) {
			// Null stays null instead of becoming the bare symbol.
			return text == null ? null : text + (IsSpaced ? " " : string.Empty) + Symbol;
		}

		/// <summary>
		/// Trims the symbol from the provided text according to the spacing setting.
		/// </summary>
		/// <param name="text">The text with the symbol suspension.</param>
		public string TrimSymbol(string text) {
			return TrimSymbol(text, Symbol, IsSpaced);
		}

		/// <summary>
		/// Trims the specified symbol from the provided text according to the spacing setting.
		/// </summary>
		/// <param name="text">The text with the symbol suspension.</param>
		/// <param name="symbol">The symbol to trim.</param>
		/// <param name="isSpaced"><c>true</c> if a span is to removed in front of the symbol; otherwise, <c>false</c>.</param>
		public static string TrimSymbol(string text, string symbol, bool isSpaced) {
			if (text == null || symbol == null) {
				return text;
			}
			var result = text;
			if (result.EndsWith(symbol, StringComparison.Ordinal)) {
				// An empty symbol matches every text, so nothing is removed for it.
				if (symbol.Length > 0) {
					result = result.Remove(result.Length - symbol.Length);
				}
				// At most one space in front of the symbol is removed.
				if (isSpaced && result.EndsWith(" ", StringComparison.Ordinal)) {
					result = result.Remove(result.Length - 1);
				}
			}
			return result;
		}

		/// <summary>
		/// Null text counts as not ending with the symbol.
		/// </summary>
		public bool EndsWithSymbol(string text) {
			return text?.EndsWith(Symbol, StringComparison.Ordinal) ?? false;
		}

		#endregion


		/// <summary>
		/// Converts this instance to a string.
		/// </summary>
		public override string ToString() {
			// Example: "mm" with factor 1 and 0 decimals gives "{unit: mm.0 (x 1)}".
			return LantavoCommonToolsForLocalization.InvariantFormat("{{unit: {0}.{2} (x {1})}}", Symbol, Factor, Decimals);
		}
	}
}
