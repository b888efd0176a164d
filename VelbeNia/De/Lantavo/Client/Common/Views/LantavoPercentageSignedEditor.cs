/*
 * Percentage editor whose mask allows a leading minus sign.
 */
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.Common.Views {
	public class LantavoPercentageSignedEditor : LantavoUnitBaseEditor {
		public LantavoPercentageSignedEditor()
			: base(unitsInfo => unitsInfo.Percentage, true) {
		}
	}
}
