/*
 * Code-behind for an editor control that exposes twelve double dependency properties and keeps
 * four output positions in step with four input values. The value-changed handler reads the Value
 * properties, derives the Position properties from them, and writes the results back as dependency
 * properties so anything bound to them is updated. Four toggle buttons form a group where only one
 * stays checked: clicking one clears the other three and moves keyboard focus to its matching
 * edit-mode element. The slider click handler clears all four toggles.
 */
namespace De.Lantavo.Client.XamlTools.Views
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  /// <summary>
  /// Interaktionslogik für LantavoVisualSharpSmoothEditor.xaml
  /// </summary>
  public partial class LantavoVisualSharpSmoothEditor
  {
    #region member constants

    /// <summary>
    /// Registered through VelbeNia with a lambda naming the CLR wrapper, so the wrapper name and
    /// the registered property name stay in step; every property here defaults to 0.
    /// </summary>
    public static readonly DependencyProperty MaximumVerticalProperty = VelbeNia.RegisterDependencyProperty<LantavoVisualSharpSmoothEditor, double>(x => x.MaximumVertical, default(double));
    public static readonly DependencyProperty MaximumHorizontalProperty = VelbeNia.RegisterDependencyProperty<LantavoVisualSharpSmoothEditor, double>(x => x.MaximumHorizontal, default(double));
    public static readonly DependencyProperty MinimumVerticalProperty = VelbeNia.RegisterDependencyProperty<LantavoVisualSharpSmoothEditor, double>(x => x.MinimumVertical, default(double));
    public static readonly DependencyProperty MinimumHorizontalProperty = VelbeNia.RegisterDependencyProperty<LantavoVisualSharpSmoothEditor, double>(x => x.MinimumHorizontal, default(double));
    public static readonly DependencyProperty ValueRightProperty = VelbeNia.RegisterDependencyProperty<LantavoVisualSharpSmoothEditor, double>(x => x.ValueRight, default(double));
    public static readonly DependencyProperty ValueLeftProperty = VelbeNia.RegisterDependencyProperty<LantavoVisualSharpSmoothEditor, double>(x => x.ValueLeft, default(double));
    public static readonly DependencyProperty ValueTopProperty = VelbeNia.RegisterDependencyProperty<LantavoVisualSharpSmoothEditor, double>(x => x.ValueTop, default(double));
    public static readonly DependencyProperty ValueBottomProperty = VelbeNia.RegisterDependencyProperty<LantavoVisualSharpSmoothEditor, double>(x => x.ValueBottom, default(double));
    public static readonly DependencyProperty PositionTopProperty = VelbeNia.RegisterDependencyProperty<LantavoVisualSharpSmoothEditor, double>(x => x.PositionTop, default(double));
    public static readonly DependencyProperty PositionBottomProperty = VelbeNia.RegisterDependencyProperty<LantavoVisualSharpSmoothEditor, double>(x => x.PositionBottom, default(double));
    public static readonly DependencyProperty PositionLeftProperty = VelbeNia.RegisterDependencyProperty<LantavoVisualSharpSmoothEditor, double>(x => x.PositionLeft, default(double));
    public static readonly DependencyProperty PositionRightProperty = VelbeNia.RegisterDependencyProperty<LantavoVisualSharpSmoothEditor, double>(x => x.PositionRight, default(double));

    #endregion member constants

    #region member fields

    /// <summary>
    /// Holding fields for the values computed in the value-changed handler; they are written there
    /// and then copied straight into the matching Position properties.
    /// </summary>
    private double _positionBottom;
    private double _positionTop;
    private double _positionLeft;
    private double _positionRight;

    #endregion member fields

    #region constructor

    /// <summary>
    /// The constructor builds the XAML tree, which creates the named toggle buttons and edit-mode
    /// elements that every handler below uses.
    /// </summary>
    public LantavoVisualSharpSmoothEditor()
    {
      InitializeComponent();
    }

    #endregion constructor

    #region properties

    public double MaximumVertical
    {
      get { return (double)GetValue(MaximumVerticalProperty); }
      set { SetValue(MaximumVerticalProperty, value); }
    }

    public double MaximumHorizontal
    {
      get { return (double)GetValue(MaximumHorizontalProperty); }
      set { SetValue(MaximumHorizontalProperty, value); }
    }

    public double MinimumVertical
    {
      get { return (double)GetValue(MinimumVerticalProperty); }
      set { SetValue(MinimumVerticalProperty, value); }
    }

    public double MinimumHorizontal
    {
      get { return (double)GetValue(MinimumHorizontalProperty); }
      set { SetValue(MinimumHorizontalProperty, value); }
    }

    public double ValueRight
    {
      get { return (double)GetValue(ValueRightProperty); }
      set { SetValue(ValueRightProperty, value); }
    }

    public double ValueLeft
    {
      get { return (double)GetValue(ValueLeftProperty); }
      set { SetValue(ValueLeftProperty, value); }
    }

    public double ValueTop
    {
      get { return (double)GetValue(ValueTopProperty); }
      set { SetValue(ValueTopProperty, value); }
    }

    public double ValueBottom
    {
      get { return (double)GetValue(ValueBottomProperty); }
      set { SetValue(ValueBottomProperty, value); }
    }
    
    /// <summary>
    /// The Position properties are overwritten whenever the value-changed handler runs, so a value
    /// set from outside lasts only until the next change.
    /// </summary>
    public double PositionTop
    {
      get { return (double)GetValue(PositionTopProperty); }
      set { SetValue(PositionTopProperty, value); }
    }

   public double PositionBottom
    {
      get { return (double)GetValue(PositionBottomProperty); }
      set { SetValue(PositionBottomProperty, value); }
    }

    public double PositionLeft
    {
      get { return (double)GetValue(PositionLeftProperty); }
      set { SetValue(PositionLeftProperty, value); }
    }

    public double PositionRight
    {
      get { return (double)GetValue(PositionRightProperty); }
      set { SetValue(PositionRightProperty, value); }
    }   

    #endregion properties

    #region events

    /// <summary>
    /// Sender and event args are ignored, and all four positions are recomputed from the current
    /// Value properties on every change.
    /// </summary>
    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // Vertical values are mapped as (400 - v) / 500 * 100. For example, ValueBottom 150 gives
      // 250 / 500 * 100 = 50; 400 gives 0; 0 gives 80. Any value above 400 gives a negative
      // position.
      _positionBottom = (400 - ValueBottom) / 500 * 100;
      _positionTop = (400 - ValueTop) / 500 * 100;
      // Horizontal values go through unchanged; only the vertical ones are transformed.
      _positionLeft = ValueLeft;
      _positionRight = ValueRight;

      // The Position values are assigned through their dependency properties, so bindings and
      // property-change notifications see the new numbers.
      PositionLeft = _positionLeft;
      PositionTop = _positionTop;
      PositionBottom = _positionBottom;
      PositionRight = _positionRight;
    }  
    
    /// <summary>
    /// Sharp Limit Click event
    /// </summary>
    private void numLabAdaptiveSharpLimitToggleButton_Click(object sender, RoutedEventArgs e)
    {
      // The other three toggles are unchecked so that only the sharp-limit toggle can stay
      // checked. This button's own IsChecked is left as the click set it, so a second click can
      // uncheck it.
      numLabAdaptiveSmoothLimitToggleButton.IsChecked = false;
      numLabAdaptiveSmoothLevelToggleButton.IsChecked = false;
      numLabAdaptiveSharpLevelToggleButton.IsChecked = false;
      // Keyboard focus moves to the matching edit-mode element so typing goes there straight away.
      Keyboard.Focus(numLabAdaptiveSharpLimitEditMode);
    }

    /// <summary>
    /// Smooth Limit Click event
    /// </summary>
    private void numLabAdaptiveSmoothLimitToggleButton_Click(object sender, RoutedEventArgs e)
    {
      // The smooth-limit toggle unchecks the other three, following the same pattern as the
      // sharp-limit handler.
      numLabAdaptiveSmoothLevelToggleButton.IsChecked = false;
      numLabAdaptiveSharpLevelToggleButton.IsChecked = false;
      numLabAdaptiveSharpLimitToggleButton.IsChecked = false;
      // Keyboard focus moves to the smooth-limit edit-mode element.
      Keyboard.Focus(numLabAdaptiveSmoothLimitEditMode);
    }

    /// <summary>
    /// Smooth Level Click event
    /// </summary>
    private void numLabAdaptiveSmoothLevelToggleButton_Click(object sender, RoutedEventArgs e)
    {
      // The smooth-level toggle clears the other three, so at most one toggle in the group is
      // checked after a click.
      numLabAdaptiveSmoothLimitToggleButton.IsChecked = false;
      numLabAdaptiveSharpLevelToggleButton.IsChecked = false;
      numLabAdaptiveSharpLimitToggleButton.IsChecked = false;
      // Keyboard focus moves to the smooth-level edit-mode element.
      Keyboard.Focus(numLabAdaptiveSmoothLevelEditMode);
    }

    /// <summary>
    /// Sharp Level Click event
    /// </summary>
    private void numLabAdaptiveSharpLevelToggleButton_Click(object sender, RoutedEventArgs e)
    {
      // The sharp-level toggle clears the other three, following the same pattern as the other
      // toggle handlers.
      numLabAdaptiveSmoothLimitToggleButton.IsChecked = false;
      numLabAdaptiveSmoothLevelToggleButton.IsChecked = false;
      numLabAdaptiveSharpLimitToggleButton.IsChecked = false;
      // Keyboard focus moves to the sharp-level edit-mode element.
      Keyboard.Focus(numLabAdaptiveSharpLevelEditMode);
    }

    /// <summary>
    /// Slider Click event
    /// </summary>
    private void slider_Click(object sender, RoutedEventArgs e)
    {
      // A slider click clears all four toggles and, unlike the toggle handlers, leaves keyboard
      // focus where it is.
      numLabAdaptiveSmoothLimitToggleButton.IsChecked = false;
      numLabAdaptiveSmoothLevelToggleButton.IsChecked = false;
      numLabAdaptiveSharpLevelToggleButton.IsChecked = false;
      numLabAdaptiveSharpLimitToggleButton.IsChecked = false;
    }

    #endregion events

  }
}
