using System;

namespace De.Lantavo.Common.Localization {
	/// <summary>
	/// Information on which units are being used within a system and how to format them.
	/// </summary>
	public class LantavoUnitsInfo {
		// To be used to convert normalized values to the actual ones.
		private const double _factorMillimeterToMillimeter = 1;
		/// <summary>
		/// 10 mm per cm.
		/// </summary>
		private const double _factorCentimeterToMillimeter = _factorMillimeterToMillimeter * 10;
		/// <summary>
		/// 1000 mm per m.
		/// </summary>
		private const double _factorMeterToMillimeter = _factorCentimeterToMillimeter * 100;
		private const double _factorInchToMillimeter = 25.4;
		/// <summary>
		/// 12 in of 25.4 mm each give 304.8 mm.
		/// </summary>
		private const double _factorFootToMillimeter = 304.8;

		/// <summary>
		/// An instance that describes an inch-based unit system.
		/// </summary>
		public static readonly LantavoUnitsInfo InchBased = new LantavoUnitsInfo(
			"InchBased",
			"inch, square foot",
			isImperial: true,
			lengthSymbol: "″",
			lengthSpaced: false,
			lengthFactor: _factorInchToMillimeter,
			lengthDecimals: 2,
			largeLengthSymbol: "ft",
			largeLengthSpaced: true,
			largeLengthFactor: _factorFootToMillimeter,
			largeLengthDecimals: 0,
			areaSymbol: "sq ft",
			areaSpaced: true,
			areaFactor: _factorFootToMillimeter * _factorFootToMillimeter,
			areaDecimals: 2
		);

		/// <summary>
		/// An instance that describes a millimeter-based unit system.
		/// </summary>
		public static readonly LantavoUnitsInfo MillimeterBased = new LantavoUnitsInfo(
			"MillimeterBased",
			"mm, m²",
			isImperial: false,
			lengthSymbol: "mm",
			lengthSpaced: true,
			lengthFactor: _factorMillimeterToMillimeter,
			lengthDecimals: 0,
			largeLengthSymbol: "m",
			largeLengthSpaced: true,
			largeLengthFactor: _factorMeterToMillimeter,
			largeLengthDecimals: 1,
			areaSymbol: "m²",
			areaSpaced: true,
			areaFactor: _factorMeterToMillimeter * _factorMeterToMillimeter,
			areaDecimals: 2
		);

		/// <summary>
		/// An instance that describes a centimeter-based unit system.
		/// </summary>
		public static readonly LantavoUnitsInfo CentimeterBased = new LantavoUnitsInfo(
			"CentimeterBased",
			"cm, m²",
			isImperial: false,
			lengthSymbol: "cm",
			lengthSpaced: true,
			lengthFactor: _factorCentimeterToMillimeter,
			lengthDecimals: 1,
			largeLengthSymbol: "m",
			largeLengthSpaced: true,
			largeLengthFactor: _factorMeterToMillimeter,
			largeLengthDecimals: 1,
			areaSymbol: "m²",
			areaSpaced: true,
			areaFactor: _factorMeterToMillimeter * _factorMeterToMillimeter,
			areaDecimals: 2
		);

		#region Public properties

		/// <summary>
		/// Gets the (internal) name of the unit system.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets an abbreviated human-readable name of the unit system.
		/// </summary>
		public string DisplayName { get; private set; }

		/// <summary>
		/// Gets the data for short lengths, i.e. those below a value cut-off.
		/// </summary>
		public LantavoUnitData Length { get; private set; }

		/// <summary>
		/// Gets the data for long lengths, i.e. those above or equal a value cut-off.
		/// </summary>
		public LantavoUnitData LargeLength { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the unit system is imperial.
		/// </summary>
		public bool IsImperial { get; private set; }

		/// <summary>
		/// Gets the data for areas.
		/// </summary>
		public LantavoUnitData Area { get; private set; }

		/// <summary>
		/// Gets the data for percentages.
		/// </summary>
		public LantavoUnitData Percentage { get; private set; }

		/// <summary>
		/// Gets the data for percentages with no decimals.
		/// </summary>
		public LantavoUnitData Percentage0 { get; private set; }

		/// <summary>
		/// Gets the data for percentages with one decimal.
		/// </summary>
		public LantavoUnitData Percentage1 { get; private set; }

		/// <summary>
		/// Gets the data for percentages with two decimals.
		/// </summary>
		public LantavoUnitData Percentage2 { get; private set; }
		#endregion


		#region Construction and cleanup

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoUnitsInfo"/> class.
		/// </summary>
		public LantavoUnitsInfo(string name, string displayName, bool isImperial, string lengthSymbol, bool lengthSpaced, double lengthFactor, int lengthDecimals, string largeLengthSymbol, bool largeLengthSpaced, double largeLengthFactor, int largeLengthDecimals, string areaSymbol, bool areaSpaced, double areaFactor, int areaDecimals) {
			// The checks repeat those of LantavoUnitData so the exception names the constructor
			// parameter that failed.
			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentException("The name must not be null, empty, or consists only of white-space characters.", "name");
			}
			if (string.IsNullOrWhiteSpace(displayName)) {
				throw new ArgumentException("The display name must not be null, empty, or consists only of white-space characters.", "displayName");
			}
			if (lengthSymbol == null) {
				throw new ArgumentNullException("lengthSymbol");
			}
			if (largeLengthSymbol == null) {
				throw new ArgumentNullException("largeLengthSymbol");
			}
			if (areaSymbol == null) {
				throw new ArgumentNullException("areaSymbol");
			}
			if (lengthFactor <= 0 || double.IsPositiveInfinity(lengthFactor)) {
				throw new ArgumentOutOfRangeException("lengthFactor", lengthFactor, "The factor must be positive.");
			}
			if (largeLengthFactor <= 0 || double.IsPositiveInfinity(largeLengthFactor)) {
				throw new ArgumentOutOfRangeException("largeLengthFactor", largeLengthFactor, "The factor must be positive.");
			}
			if (areaFactor <= 0 || double.IsPositiveInfinity(areaFactor)) {
				throw new ArgumentOutOfRangeException("areaFactor", areaFactor, "The factor must be positive.");
			}
			if (lengthDecimals < 0 || lengthDecimals > 15) {
				throw new ArgumentOutOfRangeException("lengthDecimals", lengthDecimals, "The number of decimal places must not be less than 0 or greater than 15.");
			}
			if (largeLengthDecimals < 0 || largeLengthDecimals > 15) {
				throw new ArgumentOutOfRangeException("largeLengthDecimals", largeLengthDecimals, "The number of decimal places must not be less than 0 or greater than 15.");
			}
			if (areaDecimals < 0 || areaDecimals > 15) {
				throw new ArgumentOutOfRangeException("areaDecimals", areaDecimals, "The number of decimal places must not be less than 0 or greater than 15.");
			}
			Name = name;
			DisplayName = displayName;
			IsImperial = isImperial;
			Length = new LantavoUnitData(lengthSymbol, lengthSpaced, lengthFactor, lengthDecimals);
			// LargeLength is built from its own parameters; nothing here relates it to Length or
			// enforces a cut-off.
			LargeLength = new LantavoUnitData(largeLengthSymbol, largeLengthSpaced, largeLengthFactor, largeLengthDecimals);
			// Square factors: 304.8² = 92903.04 mm² per square foot, 1000² = 1,000,000 mm² per m².
			Area = new LantavoUnitData(areaSymbol, areaSpaced, areaFactor, areaDecimals);
			// Factor 0.01 maps displayed percent to a fraction, e.g. 50 % becomes 0.5. The
			// percentage units are the same for every unit system.
			Percentage = new LantavoUnitData("%", true, 0.01, 2);
			// The copies differ from Percentage only in decimals, so symbol, spacing and factor
			// stay in step.
			Percentage0 = LantavoUnitData.CreateFrom(Percentage, null, null, null, decimals: 0);
			Percentage1 = LantavoUnitData.CreateFrom(Percentage, null, null, null, decimals: 1);
			Percentage2 = LantavoUnitData.CreateFrom(Percentage, null, null, null, decimals: 2);
		}

		#endregion

		/// <summary>
		/// Converts this instance to a string.
		/// </summary>
		public override string ToString() {
			// LargeLength and the percentage units are not included in the output.
			return LantavoCommonToolsForLocalization.InvariantFormat("{{{0}: length/{1}={2}.{3} area/{4}={5}.{6} ({7})}}", Name, Length.Factor, Length.Symbol, Length.Decimals, Area.Factor, Area.Symbol, Area.Decimals, DisplayName);
		}
	}
}
