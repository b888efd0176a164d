using System.Windows;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaction logic for LantavoFoldingPresetEditorCore.xaml: the folding switches and the roll
    /// width mappings of a <see cref="LantavoFoldingPresetAdministrationViewModel"/>.
    /// </summary>
    public partial class LantavoFoldingPresetEditorCore
        : LantavoEntryEditorWithTypeAndNameCore<LantavoFoldingPreset>
    {
        #region Constructors

        public LantavoFoldingPresetEditorCore()
            : base(
                resourceKeyForTitle: "_EditorString_EditFoldingPresets",
                entryTypeName: "Folding Preset",
                dataGridFieldLayout: CreateDataGridFieldLayoutWithTypeAndName(null))
        {
            InitializeComponent();
        }

        #endregion

        #region Event handling

        /// <summary>
        /// A mapping made here has no choice lists yet; the view model gives it the lists of the
        /// host printer and its default values when it is added.
        /// </summary>
        private void btnAddRollWidthMapping_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is LantavoFoldingPresetAdministrationViewModel viewModel)
            {
                var mapping = new LantavoRollWidthMappingHelper();
                viewModel.RollWidthMappings.Add(mapping);
                dgRollWidthMappings.SelectedItem = mapping;
            }
        }

        private void btnRemoveRollWidthMapping_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is LantavoFoldingPresetAdministrationViewModel viewModel && dgRollWidthMappings.SelectedItem is LantavoRollWidthMappingHelper mapping)
            {
                viewModel.RollWidthMappings.Remove(mapping);
            }
        }

        #endregion
    }

    #region Window

    /// <summary>
    /// Holds the folding preset editor core; the preset administration receiver of the program
    /// creates it.
    /// </summary>
    public sealed class LantavoFoldingPresetEditorWindow
        : LantavoEntryEditorWindow<LantavoFoldingPreset, LantavoFoldingPresetEditorCore>
    {
        public LantavoFoldingPresetEditorWindow()
        {
        }
    }

    #endregion
}
