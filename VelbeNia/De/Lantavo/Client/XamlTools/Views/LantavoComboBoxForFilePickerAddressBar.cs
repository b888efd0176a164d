namespace De.Lantavo.Client.XamlTools.Views
{
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  using De.Lantavo.Common;

  /// <summary>
  /// Editable address combo box that routes its own KeyBindings before the inner text box consumes
  /// the keys, and can move the caret to the end of the typed text.
  /// </summary>
  public class LantavoComboBoxForFilePickerAddressBar : ComboBox
  {
    #region member fields

    private TextBox _comboBoxTextBox;

    #endregion member fields

    #region Member constants

    public static readonly DependencyProperty ShowProgressBarProperty = DependencyProperty.Register(
      "ShowProgressBar",
      typeof(bool),
      typeof(LantavoComboBoxForFilePickerAddressBar),
      new PropertyMetadata(false));

    #endregion Member constants

    #region properties

    public bool ShowProgressBar
    {
      get
      {
        return (bool)GetValue(ShowProgressBarProperty);
      }

      set
      {
        SetValue(ShowProgressBarProperty, value);
      }
    }

    #endregion properties

    #region base class override

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // The inner text box is only found by template part name; with a template lacking it, caret
      // placement silently does nothing.
      if (GetTemplateChild("PART_EditableTextBox") is TextBox comboBoxTextBox)
      {
        _comboBoxTextBox = comboBoxTextBox;
      }
      else
      {
        LantavoTracer.TraceInfo("Inner TextBox of the ComboBox not found. Caret placement can't be handled.");
      }
    }

    /// <summary>
    /// Overridden on preview because the editable text box would otherwise handle keys such as
    /// Enter or arrows before the bindings fire.
    /// </summary>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      // Check if there is a command associated to the pressed key
      var inputBinding = InputBindings.OfType<KeyBinding>().FirstOrDefault(kb => kb.Key == e.Key && kb.Modifiers == e.KeyboardDevice.Modifiers);

      // Only an exact key and modifier match counts; the first matching binding wins if several
      // share a gesture.
      if (inputBinding != null)
      {
        // Mark the event as handled to prevent further processing, especially of the key presses we've just dedicated commands for
        e.Handled = true;

        // Check if the command can be executed, respective to the command given in the KeyBinding XAML definition
        if (inputBinding.Command.CanExecute(inputBinding.CommandParameter))
        {
          // Execute the command
          inputBinding.Command.Execute(inputBinding.CommandParameter);
        }        
      }

      // The base call still runs, but since the event is marked handled, later handlers that
      // ignore handled events skip the key.
      base.OnPreviewKeyDown(e);
    }

    /// <summary>
    /// Used after a suggestion is picked so the caret sits after the inserted path instead of the
    /// text being selected.
    /// </summary>
    public void PlaceCaretToTheLastPosition()
    {
      if (_comboBoxTextBox != null)
      {
        _comboBoxTextBox.CaretIndex = _comboBoxTextBox.Text.Length;
        _comboBoxTextBox.SelectionLength = 0;
      }      
    }

    #endregion base class override
  }
}
