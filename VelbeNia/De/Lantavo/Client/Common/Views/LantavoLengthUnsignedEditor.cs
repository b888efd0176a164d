using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.Common.Views
{
	/// <inheritdoc />
	/// <summary>
	/// Specialized editor for <see cref="LantavoLength"/> values, which are displayed using unit conversion and unit localization.
	/// This editor uses the unit information from <see cref="LantavoUnitsInfo.Length" />.
	/// When this editor is used for editing value of a type that has a sign see <see cref="LantavoLengthSignedEditor" />.
	/// </summary>
	public class LantavoLengthUnsignedEditor : LantavoUnitBaseEditor
	{
		/// <inheritdoc />
		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoLengthUnsignedEditor" /> class.
		/// </summary>
		public LantavoLengthUnsignedEditor()
			: base(unitsInfo => unitsInfo.Length, false)
		{}
	}
}
