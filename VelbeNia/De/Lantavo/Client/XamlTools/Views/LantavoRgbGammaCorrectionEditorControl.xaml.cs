/*
 * Code-behind for a WPF user control whose content is declared in its XAML; it adds no state or
 * handlers, and construction only loads that markup.
 */
using De.Lantavo.Client.Common.Views;
using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
  /// <summary>
  /// Interaction logic for LantavoRgbGammaCorrectionEditorControl.xaml
  /// </summary>
  /// <include file='Doc/LantavoTypes.xml' path='docs/VelbeNia/member[@name="LantavoRgbGammaCorrectionEditorControl"]/*'/>
  public partial class LantavoRgbGammaCorrectionEditorControl : UserControl
  {
    #region Construtors

    /// <include file='Doc/LantavoTypes.xml' path='docs/VelbeNia/member[@name="LantavoRgbGammaCorrectionEditorControl.LantavoRgbGammaCorrectionEditorControl"]/*'/>
    public LantavoRgbGammaCorrectionEditorControl()
    {
      // Builds the XAML element tree; named elements exist only after this call.
      InitializeComponent();
    }

    #endregion
  }
}
