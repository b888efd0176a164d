/*
 * Partial WPF user control whose content is defined in its XAML; the class keeps no state and does
 * nothing beyond loading that markup.
 */
using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
  /// <summary>
  /// Interaction logic for LantavoRgbSpecialFilterEditorControl.xaml
  /// </summary>
  /// <include file='Doc/LantavoTypes.xml' path='docs/VelbeNia/member[@name="LantavoRgbSpecialFilterEditorControl"]/*'/>
  public partial class LantavoRgbSpecialFilterEditorControl : UserControl
  {
    #region Constructors

    /// <include file='Doc/LantavoTypes.xml' path='docs/VelbeNia/member[@name="LantavoRgbSpecialFilterEditorControl.LantavoRgbSpecialFilterEditorControl"]/*'/>
    public LantavoRgbSpecialFilterEditorControl()
    {
      // Any constructor code that touches named XAML elements must come after this call.
      InitializeComponent();
    }

    #endregion
  }
}
