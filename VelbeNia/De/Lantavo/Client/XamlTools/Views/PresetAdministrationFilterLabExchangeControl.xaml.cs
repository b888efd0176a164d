/*
 * Code-behind for a grid whose rows each carry an image; a left click on that image deletes that
 * image's row. The handler finds the row, makes it the only selection, then runs the grid's delete
 * command.
 */
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaction logic for PresetAdministrationFilterLabExchangeControl.xaml
    /// </summary>
    public partial class LantavoPresetAdministrationFilterLabExchangeControl : UserControl
    {
        public LantavoPresetAdministrationFilterLabExchangeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the three steps in a fixed order: clear, select, delete. Swapping them would delete
        /// other rows or nothing.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DataRecordPresenter activeDataRecordPresenter = Utilities.GetAncestorFromType(sender as DependencyObject, typeof(DataRecordPresenter), false) as DataRecordPresenter;
            // Dropping any earlier selection makes the delete below touch only the clicked row.
            igdgLabExchanges.SelectedItems.Records.Clear();
            activeDataRecordPresenter.Record.IsSelected = true;
            // The grid's built-in delete command acts on the selection, which now holds just this
            // record.
            igdgLabExchanges.ExecuteCommand(DataPresenterCommands.DeleteSelectedDataRecords);
        }
    }
}
