/*
 * Code-behind for a grid of preset rows, each showing an image. A left click on an image removes
 * the row holding that image. The handler walks up from the image to its row presenter, makes that
 * record the only selected one, then runs the grid's delete-selected command.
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
    /// Interaction logic for PresetAdministrationFilterRgbGrayCorrectionControl.xaml
    /// </summary>
    public partial class LantavoPresetAdministrationFilterRgbGrayCorrectionControl : UserControl
    {
        public LantavoPresetAdministrationFilterRgbGrayCorrectionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sequence clear, select, delete must stay in this order, or extra rows or none get
        /// deleted.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Select the record.
            DataRecordPresenter activeDataRecordPresenter = Utilities.GetAncestorFromType(sender as DependencyObject, typeof(DataRecordPresenter), false) as DataRecordPresenter;
            // Without this, rows the user had already selected would be deleted along with the
            // clicked one.
            igdgRgbGrayCorrectionsPresetAdministration.SelectedItems.Records.Clear();
            // Marks the row the image sits in, found by walking up the visual tree from the
            // click's sender.
            activeDataRecordPresenter.Record.IsSelected = true;
            // The grid's built-in command deletes the selection, which is now only this record.
            igdgRgbGrayCorrectionsPresetAdministration.ExecuteCommand(DataPresenterCommands.DeleteSelectedDataRecords);
        }
    }
}
