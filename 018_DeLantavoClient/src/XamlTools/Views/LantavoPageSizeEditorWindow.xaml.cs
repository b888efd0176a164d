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
		/// Private, so no outside code can create this window with new.
		/// </summary>
		private LantavoPageSizeEditorWindow() { }

		#endregion Construction & Destruction
	}
}
