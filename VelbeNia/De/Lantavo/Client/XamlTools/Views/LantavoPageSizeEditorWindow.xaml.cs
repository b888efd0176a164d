using De.Lantavo.Common.Model;
using System.Windows;

namespace De.Lantavo.Client.XamlTools.Views
{
	/// <summary>
	/// The closed generic pairs the page-size entry type with its editor core, so the base window
	/// hosts that core for that entry type.
	/// </summary>
	public sealed class LantavoPageSizeEditorWindow : LantavoEntryEditorWindow<LantavoPageSizeHelper, LantavoPageSizeEditorCore>
	{
		#region Construction & Destruction

		/// <summary>
		/// Created by the preset administration receiver of the program.
		/// </summary>
		public LantavoPageSizeEditorWindow() { }

		#endregion Construction & Destruction
	}
}
