/*
 * Numeric editor for one measurement unit, which a selector picks from the units info. When the
 * culture or units change, it rebuilds the input mask and the spin step from that unit.
 */
using System;
using System.Globalization;
using System.Text;

using De.Lantavo.Common;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.Common.Views {
	public abstract class LantavoUnitBaseEditor : LantavoEnhancedNumericEditor {
		private readonly Func<LantavoUnitsInfo, LantavoUnitData> _unitSelector;

		private readonly Boolean _withSign;

		private readonly StringBuilder _stringBuilder;

		protected LantavoUnitBaseEditor(Func<LantavoUnitsInfo, LantavoUnitData> unitSelector, Boolean withSign)
			: base(false, true) {

			this._unitSelector = unitSelector ?? throw new ArgumentNullException(nameof(unitSelector));

			this._withSign = withSign;

			this._stringBuilder = new StringBuilder();

			this.ValueType = typeof(Double);
		}

		/// <summary>
		/// A null units info or null unit data leaves the previous mask untouched. For example, a
		/// signed unit with two decimals, spacing and the symbol "%" gives "-nnn,nnn,nnn.nn \%".
		/// </summary>
		protected sealed override void ReactOnChange(CultureInfo cultureInfo, LantavoUnitsInfo unitsInfo) {
			LantavoUnitData unitData = unitsInfo == null ? null : this._unitSelector(unitsInfo);
			if (unitData == null) {
				return;
			}

			String mask;

			// The builder is a shared field, so it is locked and cleared while the mask is
			// assembled.
			lock (this._stringBuilder) {
				this._stringBuilder.Clear();

				if (this._withSign) {
					this._stringBuilder.Append('-');
				}

				this._stringBuilder.Append("nnn,nnn,nnn");
				if (unitData.HasDecimals) {
					this._stringBuilder.Append('.');
					this._stringBuilder.Append('n', unitData.Decimals);
				}

				if (unitData.IsSpaced) {
					this._stringBuilder.Append(' ');
				}

				String symbol = unitData.Symbol;
				for (Int32 i = 0; i < symbol.Length; i++) {
					Char symbolChar = symbol[i];
					// Each symbol character is escaped with a backslash so that the mask shows it
					// literally.
					this._stringBuilder.Append('\\');
					this._stringBuilder.Append(symbolChar);
				}

				mask = this._stringBuilder.ToString();
			}

			this.Mask = mask;

			this.SetSpinIncrement(unitData.DecimalStep);
		}
	}
}
