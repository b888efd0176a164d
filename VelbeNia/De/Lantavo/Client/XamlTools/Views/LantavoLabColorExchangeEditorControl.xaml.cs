/*
 * WPF user control that shows records in the grid igdgLabExchanges and deletes one row when the
 * user clicks an image inside that row. The click handler walks up from the image to its row,
 * makes that row the only selection, then runs the grid's delete command.
 */
#pragma warning disable CS1591 // Don't tell about missing xml help

using De.Lantavo.Client.Common.Misc;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.Common.Views.BaseControls;
using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.Client.XamlToolsPortable.ViewModels.EditorViewModels;
using De.Lantavo.Communication.LantavoJobDefinitionPortable.Common;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaktionslogik für LantavoLabColorExchangeEditorControl.xaml
    /// </summary>
    public partial class LantavoLabColorExchangeEditorControl : UserControl
    {
        public LantavoLabColorExchangeEditorControl()
        {
            InitializeComponent();
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clearing first keeps the delete limited to the clicked row, because the delete
            // command removes every selected record and earlier selections would go too.
            igdgLabExchanges.SelectedItems.Records.Clear();
            (Infragistics.Windows.Utilities.GetAncestorFromType(sender as DependencyObject, typeof(DataRecordPresenter), false) as DataRecordPresenter).Record.IsSelected = true;
            igdgLabExchanges.ExecuteCommand(DataPresenterCommands.DeleteSelectedDataRecords);
        }
    }
}
#pragma warning restore CS1591
