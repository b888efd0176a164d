#region USINGS

using De.Lantavo.Common.Model;

using System.Windows;
using System.Windows.Controls;

#endregion USINGS

namespace De.Lantavo.Client.XamlTools.Views
{
	/// <summary>
	/// Pairs the print-quality preset with its editor core; the preset administration receiver of the
	/// program creates it.
	/// </summary>
	public sealed class LantavoPrintQualityPresetEditorWindow : LantavoEntryEditorWindow<LantavoPrintQualityPreset, LantavoPrintQualityPresetEditorCore>
	{
		#region Construction & Destruction

		public LantavoPrintQualityPresetEditorWindow() { }

		#endregion Construction & Destruction
	}
}
