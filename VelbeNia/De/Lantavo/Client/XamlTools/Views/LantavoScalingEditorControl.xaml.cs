using System;
using System.Windows;
using System.Windows.Controls;
using De.Lantavo.Common;
using De.Lantavo.Common.LantavoXmlServices;

namespace De.Lantavo.Client.XamlTools.Views
{
  /// <include file='Doc/VelbeNia.xml' path='docs/VelbeNia/member[@name="LantavoScalingEditorControl"]/*'/>
  public partial class LantavoScalingEditorControl : UserControl
  {
    /// <summary>
    /// Visible for every mode except the one passed as p, so p names the scaling mode whose element
    /// is collapsed.
    /// </summary>
    private static readonly Func<LantavoScaleBy, LantavoScaleBy, Visibility> _scaleByToVisibilityConverter = delegate(LantavoScaleBy x, LantavoScaleBy p) { return x != p ? Visibility.Visible : Visibility.Collapsed; };

    #region Construction

    /// <include file='Doc/VelbeNia.xml' path='docs/VelbeNia/member[@name="LantavoScalingEditorControl.LantavoScalingEditorControl"]/*'/>
    public LantavoScalingEditorControl()
    {
      // InitializeComponent builds the radio buttons and length editors for width, height,
      // percent, short edge, long edge and maximum size.
      InitializeComponent();
    }

    #endregion

    #region		Public Members

    #region Proeprties

    /// <include file='Doc/VelbeNia.xml' path='docs/VelbeNia/member[@name="LantavoScalingEditorControl.ScaleByToVisibilityConverter"]/*'/>
    public static Func<object, object, object> ScaleByToVisibilityConverter
    {
      get
      {
        // Untyped wrapper for callers that hold only objects. Both arguments are unboxed to
        // LantavoScaleBy, so null or another type throws at the cast.
        return delegate(object x, object p) { return _scaleByToVisibilityConverter((LantavoScaleBy) x, (LantavoScaleBy) p); };
      }
    }

    #endregion
  }

  #endregion
}
