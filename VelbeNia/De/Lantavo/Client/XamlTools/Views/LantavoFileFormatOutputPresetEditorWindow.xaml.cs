using De.Lantavo.Client.Common.Views;
using De.Lantavo.Common.Model;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Themes;

namespace De.Lantavo.Client.XamlTools.Views {
    /// <summary>
    /// This class implements all functions for lantavo file format output preset editor window.
    /// </summary>
    public sealed class LantavoFileFormatOutputPresetEditorWindow : LantavoEntryEditorWindow<LantavoFileFormatOutputPreset, LantavoFileFormatOutputPresetEditorCore> {
        /// <summary>
        /// Created by the preset administration receiver of the program.
        /// </summary>
        public LantavoFileFormatOutputPresetEditorWindow() {
        }
    }
}
