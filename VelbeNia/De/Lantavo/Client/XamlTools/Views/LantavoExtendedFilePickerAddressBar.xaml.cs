namespace De.Lantavo.Client.XamlTools.Views
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  using De.Lantavo.Common;

  /// <summary>
  /// Interaction logic for LantavoExtendedFilePickerAddressBar.xaml
  /// </summary>
  public partial class LantavoExtendedFilePickerAddressBar : UserControl
  {
    #region member fields

    private MouseButtonEventHandler _mouseButtonEventHandler;
    private SizeChangedEventHandler _windowSizeChangedHandler;
    private Window _parentWindow;

    #endregion member

    #region constructor

    public LantavoExtendedFilePickerAddressBar()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Cancelling goes through the hidden button's command so the command's CanExecute rules stay
    /// the single gate.
    /// </summary>
    private void TryExecuteCancelUserInputCommand()
    {
      if (btnCancelUserInputCommand.Command.CanExecute(btnCancelUserInputCommand.CommandParameter))
      {
        btnCancelUserInputCommand.Command.Execute(btnCancelUserInputCommand.CommandParameter);
      }
    }

    #endregion constructor

    #region events

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Guards against Loaded firing again without Unloaded, which would register the window
      // handlers twice.
      if (_mouseButtonEventHandler == null && _windowSizeChangedHandler == null)
      {
        _mouseButtonEventHandler = OnPreviewMouseDownEvent;
        _windowSizeChangedHandler = OnSizeChangedEvent;        
        _parentWindow = Window.GetWindow(this);

        if (_parentWindow != null)
        {
          // Handlers sit on the window so clicks and resizes anywhere cancel pending input, not
          // only within this control.
          _parentWindow.AddHandler(PreviewMouseDownEvent, _mouseButtonEventHandler);
          _parentWindow.AddHandler(SizeChangedEvent, _windowSizeChangedHandler);
        }
        else
        {
          LantavoTracer.TraceInfo("Can't find parent window. PreviewMouseDownEvent won't be handled.");
        }
      }
    }

    /// <summary>
    /// A window resize cancels typed input, since the suggestion popup would otherwise stay at a
    /// stale position.
    /// </summary>
    private void OnSizeChangedEvent(object sender, SizeChangedEventArgs e)
    {
      TryExecuteCancelUserInputCommand();
    }

    private void OnPreviewMouseDownEvent(object sender, MouseButtonEventArgs e)
    {
      // Exclude handling if the mouse is set down on the combobox, the go-to button, the refresh button or the suggestion list box 
      if (!cmbAddress.IsMouseOver && !btnGoTo.IsMouseOver && !btnRefreshContent.IsMouseOver && !popUpListBoxOfFilteredDirectories.IsMouseOver)
      {
        TryExecuteCancelUserInputCommand();
      }
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
      // Remove the event handler as this component is not used anymore as soon as the visibility is changed (FilePicker tab-widget is disabled and the PickerContentView gets visible again)
      // Otherwise it will be registered multiple times
      // Checks in the event handler are required in case there where invalid calls to OnPreviewMouseDownEvent during the InitializeComponent()
      if (_mouseButtonEventHandler != null && _parentWindow != null)
      {
        // The delegate fields are cleared below, so a later Loaded registers the handlers again.
        _parentWindow.RemoveHandler(PreviewMouseDownEvent, _mouseButtonEventHandler);
        _parentWindow.RemoveHandler(SizeChangedEvent, _windowSizeChangedHandler);
      }
      _mouseButtonEventHandler = null;
      _windowSizeChangedHandler = null;
    }

    private void popUpListBoxOfFilteredDirectories_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Choosing a suggestion rewrites the text, so the caret is moved to the end again.
      cmbAddress.PlaceCaretToTheLastPosition();

      if (popUpListBoxOfFilteredDirectories.SelectedItem != null)
      {
        // Scroll to the corresponding item so the user gets the context
        popUpListBoxOfFilteredDirectories.ScrollIntoView(popUpListBoxOfFilteredDirectories.SelectedItem);
      }      
    }

    #endregion events

  }
}
