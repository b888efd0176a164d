/*
 * Code-behind for a control deriving from LantavoControl rather than UserControl; its content is
 * defined in XAML, and it has no members besides the constructor.
 */
using System.Windows.Controls;
using Infragistics.Controls.Editors;
using De.Lantavo.Common.LantavoXmlServices;
using De.Lantavo.Client.Common.Views;


namespace De.Lantavo.Client.XamlTools.Views
{
  /// <include file='Doc/VelbeNia.xml' path='docs/VelbeNia/member[@name="LantavoStampMergingMethodControl"]/*'/>
  public partial class LantavoStampMergingMethodControl : LantavoControl
  {
    #region construction
    /// <include file='Doc/VelbeNia.xml' path='docs/VelbeNia/member[@name="LantavoStampMergingMethodControl.LantavoStampMergingMethodControl"]/*'/>
    public LantavoStampMergingMethodControl()
    {
      // Loads the XAML markup, after the base constructor has already run.
      InitializeComponent();
    }

    #endregion
  }
}
