/*
 * Base view model for windows that can be asked to close and can veto their own closing. The
 * RequestClose variants set temporary closing flags and raise CloseRequested. HandleClosing then
 * uses those flags to show the unsaved-issues dialog and run DoWorkWhenClosing, and afterwards
 * restores the flags. Unsaved issues come from providers registered on the instance. The same
 * check also answers messages broadcast on the weak messenger under a fixed token, and Cleanup
 * removes that subscription.
 */
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    public abstract class LantavoWindowViewModel : LantavoControlViewModelBase, ILantavoDirtyIssuesHandler
    {
        /// <summary>
        /// Upper bound for the whole dialog text. The ellipsis and the closing question are
        /// subtracted from it before any issue is added.
        /// </summary>
        private const int _IssueBuilderMaxLength = 1000;

        /// <summary>
        /// The token the log-on and the server connection send LantavoCheckDirtyIssuesMessageObject
        /// with.
        /// </summary>
        private const string CheckDirtyIssuesMessageToken = "CheckDirtyIssuesMessage";

        /// <summary>
        /// Providers are asked in registration order, which is also the order their issues appear
        /// in the dialog.
        /// </summary>
        private readonly Collection<ILantavoDirtyIssuesProvider> _dirtyIssuesProviders =
                                            new Collection<ILantavoDirtyIssuesProvider>();

        protected bool IsClosingCancelEnabled { get; private set; }
        /// <summary>
        /// Remembers the cancel flag that HandleClosing restores once a temporary close request has
        /// been handled.
        /// </summary>
        private bool _backupIsClosingCancelEnabled;
        protected bool IsClosingWorkEnabled { get; private set; }

        /// <summary>
        /// The messenger holds this instance weakly, so Cleanup must unregister with the same
        /// message type and token.
        /// </summary>
        protected LantavoWindowViewModel(bool isClosingCancelEnabled)
        {
            SetClosingProperties(isClosingCancelEnabled);
            // -------------------------------------------------
            // - Subscribe to messages which inform about     -
            // - unsaved window contents.                      -   
            // -------------------------------------------------
            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.
                Default.
                Register<LantavoCheckDirtyIssuesMessageObject, string>(
                this,
                CheckDirtyIssuesMessageToken,
                (r, m) => CheckDirtyIssuesMessageHandler(m));
        }

        public event EventHandler<EventArgs> CloseRequested;
        private void OnCloseRequested()
        {
            LantavoNewToolsPortable.Raise(CloseRequested, this, EventArgs.Empty);
        }

        private void CheckDirtyIssuesMessageHandler(LantavoCheckDirtyIssuesMessageObject checkDirtyIssuesMessageObject)
        {
            try
            {
                if (checkDirtyIssuesMessageObject != null)
                {
                    // The result is OR-ed in, so a true set by an earlier window is kept.
                    // CheckDirtyIssues may show its own dialog, and it only reports true if the
                    // user declined to close.
                    checkDirtyIssuesMessageObject.HasDirtyIssues = checkDirtyIssuesMessageObject.HasDirtyIssues ||
                        CheckDirtyIssues();
                }
            }
            catch (Exception exception)
            {
                // Consume any exceptions 
                // and keep a tracing log 
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Passing null keeps the current cancel flag. Closing work stays enabled, so
        /// DoWorkWhenClosing will run.
        /// </summary>
        protected void RequestClose(bool? isClosingCancelEnabled)
        {
            SetTemporaryClosingProperties(isClosingCancelEnabled ?? IsClosingCancelEnabled,
                                          isClosingWorkEnabled: true);
            OnCloseRequested();
        }

        protected void RequestClose()
        {
            RequestClose(isClosingCancelEnabled: null);
        }

        /// <summary>
        /// Same as RequestClose, except that HandleClosing skips DoWorkWhenClosing for this close.
        /// </summary>
        protected void RequestCloseWithoutWork(bool? isClosingCancelEnabled)
        {
            SetTemporaryClosingProperties(isClosingCancelEnabled ?? IsClosingCancelEnabled,
                                          isClosingWorkEnabled: false);
            OnCloseRequested();
        }

        protected void RequestCloseWithoutWork()
        {
            RequestCloseWithoutWork(isClosingCancelEnabled: null);
        }

        /// <summary>
        /// Overrides return false to cancel the close. The base always allows it.
        /// </summary>
        protected virtual bool DoWorkWhenClosing()
        {
            return true;
        }

        internal void HandleClosing(CancelEventArgs e)
        {
            // An already cancelled close is left alone, but the temporary flags are still reset
            // below.
            if (e.Cancel == false)
            {
                if (IsClosingCancelEnabled == true)
                {
                    e.Cancel = CheckDirtyIssues();
                }
                if (e.Cancel == false && IsClosingWorkEnabled == true)
                {
                    // Runs only if the dirty-issues check did not cancel. A false result cancels
                    // the close.
                    e.Cancel = !DoWorkWhenClosing();
                }
            }
            // Restores the saved cancel flag and re-enables closing work, so a later close not
            // started through RequestClose uses the defaults.
            ResetTemporaryClosingProperties();
        }

        private bool CheckDirtyIssues()
        {
            string concatenateDirtyIssues = ConcatenateDirtyIssues();

            if (concatenateDirtyIssues != null)
            {
                string detailedMessage =
                concatenateDirtyIssues;

                string title = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_Warning_Header");

                // Yes is the default button. Any other result, such as No or dismissing the box,
                // blocks closing.
                bool closingNotAllowed =
                    System.Windows.MessageBox.Show(detailedMessage, title, System.Windows.MessageBoxButton.YesNo,
                                                   System.Windows.MessageBoxImage.Warning, System.Windows.MessageBoxResult.Yes) !=
                    System.Windows.MessageBoxResult.Yes;

                if (closingNotAllowed == false)
                {
                    // After the user accepts, providers clear their issues. If issues remain
                    // afterwards, this is only traced and does not stop the close.
                    ResetDirtyIssues();
                    if (ConcatenateDirtyIssues() != null)
                    {
                        LantavoTracer.TraceWarning("Still unsaved settings found");
                    }
                }
                return closingNotAllowed;
            }
            return false;
        }

        private void ResetDirtyIssues()
        {
            foreach (ILantavoDirtyIssuesProvider issuesProvider in _dirtyIssuesProviders)
            {
                issuesProvider.ResetDirtyIssues();
            }
        }

        private string ConcatenateDirtyIssues()
        {
            string end = "..." + Environment.NewLine;
            string detailedMessage = Environment.NewLine +
                LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_ContinueQuestion_Message");
            string issuesHeader = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_SomeIssues_Header");

            System.Text.StringBuilder dirtyIssuesBuilder = new StringBuilder();
            // MaxCapacity is normally int.MaxValue, so the limit is 1000 minus the suffixes. With
            // "\r\n" newlines, end is 5 chars, and a 40-char question makes detailedMessage 42,
            // leaving 1000 - 5 - 42 = 953.
            int maxLength = Math.Min(dirtyIssuesBuilder.MaxCapacity, _IssueBuilderMaxLength) -
                            end.Length - detailedMessage.Length;
            // If the question text alone exceeds the budget, no provider is read, the builder
            // stays empty and null is returned, so no dialog is shown.
            bool lengthExceeded = maxLength < 0;
            foreach (ILantavoDirtyIssuesProvider dirtyIssuesProvider in _dirtyIssuesProviders)
            {
                if (lengthExceeded)
                {
                    break;
                }
                IEnumerable<string> dirtyIssues = dirtyIssuesProvider.GetDirtyIssues();
                if (dirtyIssues != null && dirtyIssues.Any())
                {
                    string dirtyIssuesHeader = dirtyIssuesProvider.GetDirtyIssuesHeader();
                    if (dirtyIssuesHeader == null)
                    {
                        dirtyIssuesHeader = issuesHeader;
                        LantavoTracer.TraceWarning("{0} does not provide DirtyIssuesHeader. (Using fallback instead.)",
                            dirtyIssuesProvider.GetType().Name);
                    }
                    // Each issue becomes a bullet line, and the provider's header line is put
                    // first.
                    var dirtyIssuesList = dirtyIssues.Select(issue => "• " + issue + Environment.NewLine).ToList();
                    dirtyIssuesList.Insert(0, dirtyIssuesHeader + ":" + Environment.NewLine);
                    foreach (string issue in dirtyIssuesList)
                    {
                        // The first line that would pass the limit is replaced by the ellipsis.
                        // The outer loop then sees lengthExceeded and stops, so the ellipsis is
                        // appended only once.
                        lengthExceeded = dirtyIssuesBuilder.Length + issue.Length > maxLength;
                        if (lengthExceeded)
                        {
                            dirtyIssuesBuilder.Append(end);
                            break;
                        }
                        dirtyIssuesBuilder.Append(issue);
                    }
                }
            }
            // Empty means no provider reported issues. The null return tells CheckDirtyIssues
            // there is nothing to confirm.
            if (dirtyIssuesBuilder.Length > 0)
            {
                dirtyIssuesBuilder.Append(detailedMessage);
                return dirtyIssuesBuilder.ToString();
            }
            return null;
        }

        private void SetClosingProperties(bool isClosingCancelEnabled)
        {
            // Also resets the backup, so a later restore returns to this value.
            _backupIsClosingCancelEnabled = isClosingCancelEnabled;
            IsClosingCancelEnabled = isClosingCancelEnabled;
            IsClosingWorkEnabled = true;
        }

        private void SetTemporaryClosingProperties(bool isClosingCancelEnabled, bool isClosingWorkEnabled)
        {
            // Saves the current cancel flag, not the constructor value, before overwriting it.
            _backupIsClosingCancelEnabled = IsClosingCancelEnabled;
            IsClosingCancelEnabled = isClosingCancelEnabled;
            IsClosingWorkEnabled = isClosingWorkEnabled;
        }

        private void ResetTemporaryClosingProperties()
        {
            SetClosingProperties(_backupIsClosingCancelEnabled);
        }

        public void RegisterDirtyIssuesProvider(ILantavoDirtyIssuesProvider dirtyIssuesProvider)
        {
            // Null and already registered providers are ignored. Contains uses the provider's
            // Equals, so the collection holds no duplicates.
            if (dirtyIssuesProvider != null && _dirtyIssuesProviders.Contains(dirtyIssuesProvider) == false)
            {
                _dirtyIssuesProviders.Add(dirtyIssuesProvider);
            }
        }

        /// <summary>
        /// Unregisters with the same token used in the constructor, so this instance no longer
        /// answers check messages.
        /// </summary>
        public override void Cleanup()
        {
            //Unsubscribe from message which queries for unsaved contents.
            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.
                Default.Unregister<LantavoCheckDirtyIssuesMessageObject, string>(this, CheckDirtyIssuesMessageToken);

            base.Cleanup();
        }
    }
}
