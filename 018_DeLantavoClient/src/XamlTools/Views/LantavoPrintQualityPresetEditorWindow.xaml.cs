#region USINGS

using De.Lantavo.Common.Model;

using System.Windows;
using System.Windows.Controls;

#endregion USINGS

namespace De.Lantavo.Client.XamlTools.Views
{
	/// <summary>
	/// Pairs the print-quality preset with its editor core; the private constructor blocks creation
	/// from outside code.
	/// </summary>
	public sealed class LantavoPrintQualityPresetEditorWindow : LantavoEntryEditorWindow<LantavoPrintQualityPreset, LantavoPrintQualityPresetEditorCore>
	{
		#region Construction & Destruction

		private LantavoPrintQualityPresetEditorWindow() { }

		#endregion Construction & Destruction
	}
}
