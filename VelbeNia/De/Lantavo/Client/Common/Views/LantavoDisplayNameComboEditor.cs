namespace De.Lantavo.Client.Common.Views
{
	/// <summary>
	/// Shows user friendly enum names.
	/// </summary>
	public class LantavoDisplayNameComboEditor : LantavoComboEditor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoDisplayNameComboEditor"/> class.
		/// </summary>
		public LantavoDisplayNameComboEditor()
			: base("PrinolorJobCreatorTextComboEditorStyle", "DisplayNameComboEditorComboBoxStyle", "DisplayNameComboEditorDisplayTemplate")
		{
		}
	}
}
