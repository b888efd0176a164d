using System;
using System.Windows;
using System.Windows.Controls;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.DataPresenter;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Common.Model.Locale;
using De.Lantavo.Client.Common.ViewModels;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows;
using De.Lantavo.Common.Machine;
using De.Lantavo.Client.XamlTools.ReportGenerators;

namespace De.Lantavo.Client.XamlTools.Views
{
  /// <summary>
  /// Interaction logic for LantavoMediaPresetEditorCore.xaml
  /// </summary>
  public partial class LantavoMediaPresetEditorCore : LantavoEntryEditorWithTypeAndNameCore<LantavoMediaPreset> {
    private LantavoProfilingWizard _wizard;

    public LantavoMediaPresetEditorCore()
      : base("Editor_MediaPreset_Title", "Media Preset", CreateDataGridFieldLayoutWithTypeAndName(new FieldInfoDictionary(), false)) {
      InitializeComponent();
    }

    /// <summary>
    /// The view model of the print mode parameters shown beside the print modes; its parent is the
    /// media setup view model of this core (the data context).
    /// </summary>
    public LantavoPrintModeAdministrationViewModel PrintModeViewModel {
      get { return grpPrintMode.DataContext as LantavoPrintModeAdministrationViewModel; }
      set { grpPrintMode.DataContext = value; }
    }

    /// <summary>
    /// Opens the profiling wizard without blocking, as a child of this editor's window; the media
    /// setup view model of this editor is the parent of the wizard's view model. The owner is
    /// disabled while the wizard is open, and Wizard_Closing enables it again.
    /// </summary>
    private void btnLoadProfLib_Click(object sender, RoutedEventArgs e) {
      try {
        _wizard = new LantavoProfilingWizard();
        _wizard.Closing += Wizard_Closing;
        _wizard.Owner = Window.GetWindow(this);
        var profilingWizardViewModel = _wizard.DataContext as LantavoProfilingWizardViewModel;
        
        if (profilingWizardViewModel != null) {
          // The owner is disabled only once the wizard's view model is known to exist, so a wizard
          // that is never shown cannot leave the editor disabled.
          _wizard.Owner.IsEnabled = false;
          profilingWizardViewModel.ParentViewModel = DataContext as LantavoMediaSetupAdministrationViewModel;
          profilingWizardViewModel.UpdateFromParentViewModel();
          _wizard.Show();
        }
      }
      catch (Exception ex) {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Runs when the wizard closes. Its values go back to the parent view model only when
    /// WindowResult is true; otherwise they are dropped. The wizard's view model is reset and
    /// cleaned up in either case.
    /// </summary>
    private void Wizard_Closing(object sender, EventArgs e) {
      try {
        if (_wizard != null) {
          _wizard.Closing -= Wizard_Closing;
          var profilingWizardViewModel = _wizard.DataContext as LantavoProfilingWizardViewModel;
          if (profilingWizardViewModel != null) {
            if (_wizard.WindowResult) {
              profilingWizardViewModel.UpdateToParentViewModel();
            }
            profilingWizardViewModel.Reset();
            profilingWizardViewModel.Cleanup();
          }

          _wizard.Owner = null;
          _wizard = null;
        }
      }
      catch (Exception ex) {
        LantavoTracer.TraceException(ex);
      } finally {
        // Sits in finally so the editor window is enabled again even when copying the values back
        // throws.
        Window.GetWindow(this).IsEnabled = true;
      }
    }
  }

  public sealed class LantavoMediaPresetEditorWindow : LantavoEntryEditorWindow<LantavoMediaPreset, LantavoMediaPresetEditorCore> {
    public LantavoMediaPresetEditorWindow() { }
  }
}
