/*
 * Defines the editor for HPGL presets. The core passes two title strings and a grid field layout
 * to its base. The layout adds two on/off columns, Merge and SnapToSolid, each bound through the
 * Setting path of an HPGL setting. The window class pairs the core with the preset type. A mouse
 * click on an image inside a pen row deletes that row.
 */
using System.Windows;
using System.Windows.Input;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Localization;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Controls.Editors;
using System.Linq.Expressions;

namespace De.Lantavo.Client.XamlTools.Views {
  public partial class LantavoHpglPresetEditorCore : LantavoEntryEditorWithTypeAndNameCore<LantavoHpglPreset> {
    public LantavoHpglPresetEditorCore()
      : base("Editor_HpglPreset_Title", "HPGL Preset",
      CreateDataGridFieldLayoutWithTypeAndName(
        new FieldInfoDictionary {
          { "Merge",              FieldInfo<LantavoHpglSetting, bool>((byte)0, null, PathBindingConstructor<OnOffBinding>(), x => x.Setting, x => x.Setting.Merge) },
          { "SnapToSolid",        FieldInfo<LantavoHpglSetting, bool>((byte)0, null, PathBindingConstructor<OnOffBinding>(), x => x.Setting, x => x.Setting.SnapToSolid) }
        }, false)) {
      this.InitializeComponent();
    }

    private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      // The selection is cleared first so the delete command removes only the clicked row;
      // otherwise records selected earlier would be deleted along with it.
      igdgHpglPens.SelectedItems.Records.Clear();
      (Utilities.GetAncestorFromType(sender as DependencyObject, typeof(DataRecordPresenter), false) as DataRecordPresenter).Record.IsSelected = true;
      // The delete command acts on the current selection, which the two steps above have reduced
      // to the row that holds the clicked image.
      igdgHpglPens.ExecuteCommand(DataPresenterCommands.DeleteSelectedDataRecords);
    }
  }

  public sealed class LantavoHpglPresetEditorWindow : LantavoEntryEditorWindow<LantavoHpglPreset, LantavoHpglPresetEditorCore> {
    public LantavoHpglPresetEditorWindow() { }
  }
}
