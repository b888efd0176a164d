using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Infragistics.Controls.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows;


namespace De.Lantavo.Client.XamlTools.Views
{
  /// <include file='Doc/VelbeNia.xml' path='docs/VelbeNia/member[@name="LantavoRgbGrayCorrectionEditorControl"]/*'/>
  public partial class LantavoRgbGrayCorrectionEditorControl : UserControl
  {
    #region Constructors

    /// <include file='Doc/VelbeNia.xml' path='docs/VelbeNia/member[@name="LantavoRgbGrayCorrectionEditorControl.LantavoRgbGrayCorrectionEditorControl"]/*'/>
    public LantavoRgbGrayCorrectionEditorControl()
    {
      // InitializeComponent creates the grid and wires the Viewbox click that the delete-cell
      // style uses, so it must run before any row can be deleted.
      InitializeComponent();
    }

    #endregion

    #region event handling

    /// <include file='Doc/VelbeNia.xml' path='docs/VelbeNia/member[@name="LantavoRgbGrayCorrectionEditorControl.Image_MouseLeftButtonDown"]/*'/>
    private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      igdgRgbGrayCorrections.SelectedItems.Records.Clear();
      ((DataRecordPresenter)Utilities.GetAncestorFromType(sender as DependencyObject, typeof(DataRecordPresenter), false)).Record.IsSelected = true;
      // Only the clicked row is selected, so the delete command, which removes every selected
      // record, removes just that row.
      igdgRgbGrayCorrections.ExecuteCommand(DataPresenterCommands.DeleteSelectedDataRecords);
    }

    #endregion
  }
}
