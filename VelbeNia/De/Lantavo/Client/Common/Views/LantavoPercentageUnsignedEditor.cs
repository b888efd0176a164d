/*
 * Percentage editor whose mask has no leading minus sign.
 */
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.Common.Views {
	public class LantavoPercentageUnsignedEditor : LantavoUnitBaseEditor {
		public LantavoPercentageUnsignedEditor()
			: base(unitsInfo => unitsInfo.Percentage, false) {
		}
	}
}
