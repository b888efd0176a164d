namespace De.Lantavo.Client.Common.Views
{
	/// <summary>
	/// Shows the localized user friendly name of a <see cref="De.Lantavo.Common.Model.LantavoCheckableRollSizeInfoHelper"/> instance.
	/// </summary>
	public class LantavoDisplayNameNonLocatedComboEditor : LantavoComboEditor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoDisplayNameNonLocatedComboEditor"/> class.
		/// </summary>
		public LantavoDisplayNameNonLocatedComboEditor()
			: base("PrinolorJobCreatorTextComboEditorStyle", "FeederMediaSizeDisplayNameWithIndicatorNonLocComboEditorComboBoxStyle", "FeederMediaSizeDisplayNameNonLocComboEditorDisplayTemplate")
		{
		}
	}
}
