/*
 * Base ribbon window that ties a window's close lifecycle to its LantavoWindowViewModel data
 * context. On first load it applies the current theme and subscribes to the view model's
 * CloseRequested, which closes the window. On Closing it raises BeforeClosing and lets the view
 * model cancel. On Closed it clears the data context and unsubscribes. Static helpers close one
 * window, all windows, or all but the main window, and report success by checking
 * Application.Current.Windows.
 */
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using Infragistics.Windows.Ribbon;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace De.Lantavo.Client.Common.Views
{
    public class LantavoWindow : XamRibbonWindow, ILantavoDirtyIssuesHandler
    {
        #region Public Events

        public event EventHandler BeforeClosing;

        #endregion

        #region Protected Methods

        protected void OnBeforeClosing() => LantavoNewToolsPortable.Raise(this.BeforeClosing, this, EventArgs.Empty);

        #endregion

        #region Private Fields

        /// <summary>
        /// Set once the view model lookup in This_Loaded has run, so a repeated Loaded event
        /// neither subscribes twice nor logs the warning again; cleared in This_Closed.
        /// </summary>
        private Boolean _isCloseRequestedSubscribed;

        /// <summary>
        /// True only while This_Closing runs, and exposed through HandlesClosing so other code can
        /// tell that a close is already in progress.
        /// </summary>
        private Boolean _handlesClosing;

        /// <summary>
        /// Captured from DataContext on first load. It stays null if the data context isn't a
        /// LantavoWindowViewModel, and then the view model closing logic and dirty-issue
        /// registration are skipped.
        /// </summary>
        private LantavoWindowViewModel _viewModel;

        #endregion

        #region Constructor

        public LantavoWindow()
        {
            this.Width = 1024;
            this.Height = 728;
            this.SizeToContent = SizeToContent.Manual;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            _isCloseRequestedSubscribed = false;
            _handlesClosing = false;

            this.Loaded += this.This_Loaded;
            this.Closing += this.This_Closing;
            this.Closed += this.This_Closed;
        }

        #endregion

        #region Private Event Handlers

        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            if (e == null) return;

            //The Window applies itself the current theme
            LantavoThemeSelector.ApplyCurrentThemeDictionary(this);

            // The flag is set even when no view model is found, so the lookup happens once per
            // window lifetime and a later DataContext change is not picked up.
            if (!_isCloseRequestedSubscribed)
            {
                _viewModel = this.DataContext as LantavoWindowViewModel;
                if (_viewModel is not null)
                {
                    _viewModel.CloseRequested += this.ViewModel_CloseRequested;
                }
                else
                {
                    LantavoTracer.TraceWarning("{0} derives from {1}; hence ViewModel should derive from {2}, but {3} doesn't.", this.GetType().Name, nameof(LantavoWindow), nameof(LantavoWindowViewModel), LantavoNewToolsPortable.GetTypeRepresentation(this.DataContext));
                }

                _isCloseRequestedSubscribed = true;
            }
        }

        private void This_Closing(object sender, CancelEventArgs e)
        {
            if (e == null) return;

            try
            {
                _handlesClosing = true;

                // BeforeClosing fires before the view model may cancel, so subscribers see it even
                // when the close is then cancelled.
                this.OnBeforeClosing();

                if (_viewModel is not null)
                {
                    _viewModel.HandleClosing(e);
                    // Only the main window, and only when the view model hasn't cancelled, tries
                    // to close every other window first; if any stays open, the main window's
                    // close is cancelled as well.
                    if (!e.Cancel && object.ReferenceEquals(this, Application.Current.MainWindow))
                    {
                        e.Cancel = !CloseAllExceptMain();
                    }
                }
            }
            finally
            {
                // Reset in finally so an exception from a handler doesn't leave HandlesClosing
                // reporting true.
                _handlesClosing = false;
            }
        }

        private void This_Closed(object sender, EventArgs e)
        {
            if (e == null) return;

            try
            {
                // Clearing the data context releases bindings to the view model; the known
                // InvalidOperationException is traced and ignored so the unsubscribe below still
                // runs.
                this.DataContext = null;
            }
            catch (InvalidOperationException)
            {
                LantavoTracer.TraceWarning("An InvalidOperationException is thrown on terminating the application when a floating pane was " +
                                       "closed before. This error occurs also when the application was reloaded with the closed pane.");
            }

            if (_isCloseRequestedSubscribed)
            {
                if (_viewModel is not null)
                {
                    _viewModel.CloseRequested -= this.ViewModel_CloseRequested;
                    _viewModel = null;
                }

                _isCloseRequestedSubscribed = false;
            }
        }

        private void ViewModel_CloseRequested(object sender, EventArgs e)
        {
            if (e == null) return;
            // Goes through the static helper so an InvalidOperationException from Close is
            // swallowed.
            LantavoWindow.Close(this);
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns null for windows that are not a LantavoWindow. Throws if window is null.
        /// </summary>
        public static Boolean? HandlesClosing(System.Windows.Window window) =>
            (window ?? throw new ArgumentNullException("window")) is LantavoWindow lantavoWindow ? lantavoWindow._handlesClosing : null;

        /// <summary>
        /// A window counts as closed once the application no longer lists it among its windows.
        /// </summary>
        public static Boolean IsClosed(System.Windows.Window window) =>
            (window ?? throw new ArgumentNullException("window")) is Window wnd && !Application.Current.Windows.OfType<Window>().Contains(wnd);

        public static Boolean Close(System.Windows.Window window)
        {
            // A null window is treated as already closed.
            if (window is null) return true;

            try
            {
                window.Close();
            }
            catch (InvalidOperationException) {}

            // The result comes from the application's window list rather than from Close, so a
            // close cancelled in Closing returns false.
            return LantavoWindow.IsClosed(window);
        }

        /// <summary>
        /// The non-short-circuiting &amp; makes CloseMain run even when some other window refused
        /// to close; the result is true only if both succeed.
        /// </summary>
        public static Boolean CloseAll() =>
            LantavoWindow.CloseAllExceptMain() & LantavoWindow.CloseMain();

        public static Boolean CloseAllExceptMain()
        {
            // Snapshot into an array first, because closing windows changes
            // Application.Current.Windows during the loop.
            Window[] windowsToClose = Application.Current.Windows.OfType<Window>().Where(w => !object.ReferenceEquals(w, Application.Current.MainWindow)).ToArray();

            Boolean result = true;
            foreach (Window window in windowsToClose)
            {
                // Keeps trying the remaining windows after a failure; the result is false if any
                // one stays open.
                result &= LantavoWindow.Close(window);
            }

            return result;
        }

        /// <summary>
        /// Throws here instead of returning true, since Close would treat a null main window as
        /// closed.
        /// </summary>
        public static Boolean CloseMain() => LantavoWindow.Close(Application.Current.MainWindow ?? throw new InvalidOperationException("The application main window is null."));

        #endregion Public Methods And Operators
        #region ILantavoDirtyIssuesHandler Members

        /// <summary>
        /// Does nothing when the window has no LantavoWindowViewModel.
        /// </summary>
        public void RegisterDirtyIssuesProvider(ILantavoDirtyIssuesProvider dirtyIssuesProvider) => _viewModel?.RegisterDirtyIssuesProvider(dirtyIssuesProvider);

        #endregion
    }
}
