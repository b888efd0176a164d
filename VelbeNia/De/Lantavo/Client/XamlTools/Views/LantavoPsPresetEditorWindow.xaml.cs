#region USINGS

using De.Lantavo.Common.Model;

using System.Windows;
using System.Windows.Controls;

#endregion USINGS

namespace De.Lantavo.Client.XamlTools.Views
{
	/// <summary>
	/// Pairs the PostScript preset with its editor core; the preset administration receiver of the
	/// program creates it.
	/// </summary>
	public sealed class LantavoPsPresetEditorWindow : LantavoEntryEditorWindow<LantavoPsPreset, LantavoPsPresetEditorCore>
	{
		#region Construction & Destruction

		public LantavoPsPresetEditorWindow() { }

		#endregion Construction & Destruction
	}
}
