using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaction logic for LantavoTechnicalLabelPresetEditorCore.xaml: the position and the label
    /// fields of a <see cref="LantavoTechnicalLabelPresetAdministrationViewModel"/>.
    /// </summary>
    public partial class LantavoTechnicalLabelPresetEditorCore
        : LantavoEntryEditorWithTypeAndNameCore<LantavoTechnicalLabelPreset>
    {
        #region Constructors

        public LantavoTechnicalLabelPresetEditorCore()
            : base(
                resourceKeyForTitle: "_EditorString_EditTechnicalLabelPresets",
                entryTypeName: "Technical Label Preset",
                dataGridFieldLayout: CreateDataGridFieldLayoutWithTypeAndName(null))
        {
            InitializeComponent();
        }

        #endregion
    }

    #region Window

    /// <summary>
    /// Holds the technical label preset editor core; the preset administration receiver of the
    /// program creates it.
    /// </summary>
    public sealed class LantavoTechnicalLabelPresetEditorWindow
        : LantavoEntryEditorWindow<LantavoTechnicalLabelPreset, LantavoTechnicalLabelPresetEditorCore>
    {
        public LantavoTechnicalLabelPresetEditorWindow()
        {
        }
    }

    #endregion
}
