using System.Windows;
using Infragistics.Windows.Editors;

namespace De.Lantavo.Client.Common.Views
{
	/// <summary>
	/// Shows all enum values, which are localized with the localization mechanism.
	/// </summary>
	public class LantavoEnumComboEditor : LantavoComboEditor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoEnumComboEditor"/> class.
		/// </summary>
		public LantavoEnumComboEditor()
			: base("PrinolorJobCreatorTextComboEditorStyle", "EnumComboEditorComboBoxStyle", "EnumComboEditorDisplayTemplate")
		{
		}
	}
}
