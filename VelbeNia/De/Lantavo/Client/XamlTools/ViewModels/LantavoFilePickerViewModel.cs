/*
 * Drives a picker that lets the user browse mailbox contents and choose files or a folder, and
 * also empty or export the selected mailbox. The constructor subscribes to the controller's
 * available mailboxes, the authentication provider, the mailbox helper, SelectedItems and this
 * object's own PropertyChanged, so most work happens in those handlers rather than in the setters.
 * When switching is allowed, Mailboxes holds the available mailboxes that pass MailboxPossible;
 * otherwise it holds only the selected mailbox. Status changes on the selected mailbox re-evaluate
 * the button flags and, once the busy bit clears, reload the current directory. Several flag
 * updates are handed to LantavoDispatcherHelper.RunNormalPriorityAsync instead of being set
 * inline.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Client.Common.Views;
using Microsoft.Win32;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Every OnPropertyChanged raised here is also heard by This_PropertyChanged, so assigning
    /// Mode, SelectedMailbox, AllowToSwitchMailbox or CurrentDirectory starts a cascade of updates.
    /// </summary>
    public class LantavoFilePickerViewModel : ObservableRecipientWithCleanup
    {
        #region private fields

        /// <summary>
        /// Supplies the mailbox list, the mailbox modules and the helper, and carries out transfer,
        /// emptying and navigation; each navigation call passes Guid.Empty, the same id used to
        /// obtain MailboxHelper.
        /// </summary>
        private readonly ILantavoMailboxController _mailboxController;

        /// <summary>
        /// Its Authentication value filters mailboxes in MailboxPossible, and a change to it
        /// rebuilds Mailboxes.
        /// </summary>
        private readonly ILantavoAuthenticationProvider _authenticationProvider;

        /// <summary>
        /// Each RelayCommand field is created on the first read of its property and reused after
        /// that.
        /// </summary>
        private RelayCommand _refreshCommand;

        private RelayCommand _transferMailboxCommand;

        /// <summary>
        /// Mirrors TransferMailboxButtonEnabled; it is only written by
        /// CalculateTransferMailboxCommandEnabled.
        /// </summary>
        private bool _transferMailboxCommandEnabled;

        private RelayCommand _emptyMailboxCommand;

        private bool _emptyMailboxCommandEnabled;

        private RelayCommand _cancelCommand;

        private RelayCommand _goUpCommand;

        private RelayCommand _selectionCommand;

        /// <summary>
        /// These name constants are compared in This_PropertyChanged, so they must match the names
        /// passed to OnPropertyChanged.
        /// </summary>
        public const string SelectedMailboxPropertyName = "SelectedMailbox";

        /// <summary>
        /// The constructor writes this field directly, so no status subscription is made at that
        /// point.
        /// </summary>
        private LantavoMailboxInfo _selectedMailbox;

        public const string SelectedMailboxIsBusyPropertyName = "SelectedMailboxIsBusy";

        private bool _selectedMailboxIsBusy;

        public const string ModePropertyName = "Mode";

        private LantavoFilePickerMode _mode;

        public const string OpenButtonEnabledPropertyName = "OpenButtonEnabled";

        private bool _openButtonEnabled;

        public const string FolderPathPropertyName = "FolderPath";

        /// <summary>
        /// Only written in folder pick mode, so it stays empty in file pick mode.
        /// </summary>
        private string _folderPath = string.Empty;

        public const string CurrentDirectoryPropertyName = "CurrentDirectory";

        /// <summary>
        /// UpdateOpenButton reads MailboxHelper.CurrentDirectory, not this field; setting this
        /// property only makes This_PropertyChanged re-run that check.
        /// </summary>
        private LantavoMailboxObject? _currentDirectory;

        public const string AllowToSwitchMailboxPropertyName = "AllowToSwitchMailbox";

        /// <summary>
        /// False by default, so Mailboxes is pinned to the selected mailbox until this is set to
        /// true.
        /// </summary>
        private bool _allowToSwitchMailbox;

        public const string EmptyMailboxButtonEnabledPropertyName = "EmptyMailboxButtonEnabled";

        private bool _emptyMailboxButtonEnabled;

        public const string TransferMailboxButtonEnabledPropertyName = "TransferMailboxButtonEnabled";

        private bool _transferMailboxButtonEnabled;

        #endregion private fields

        #region public properties, commands

        /// <summary>
        /// Gets the RefreshCommand.
        /// </summary>
        public RelayCommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new RelayCommand(delegate
        {
            // Exceptions are traced and not rethrown, here and in every other command, so a
            // failing action leaves the picker's state unchanged.
            try
            {
                DoRefreshSelectedMailboxContent();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }));

        /// <summary>
        /// Gets the TransferMailboxCommand.
        /// </summary>
        public RelayCommand TransferMailboxCommand => _transferMailboxCommand ?? (_transferMailboxCommand = new RelayCommand(delegate
        {
            try
            {
                if (SelectedMailbox != null)
                {
                    // A null result means the dialog was cancelled or the chosen path could not be
                    // wrapped, and nothing is transferred.
                    ILantavoFileInfo? saveFilePath = SaveFileDialog();
                    if (saveFilePath != null)
                    {
                        // The OR keeps any other status flags. If the mailbox raises
                        // PropertyChanged for Status, SelectedMailbox_PropertyChanged disables the
                        // empty and transfer buttons before the controller is called.
                        SelectedMailbox.Status |= LantavoMailboxStatus.IsBusy;
                        _mailboxController.TransferMailbox(SelectedMailbox.Id, saveFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }));

        /// <summary>
        /// Gets the TransferMailboxCommandEnabled.
        /// </summary>
        public bool TransferMailboxCommandEnabled
        {
            get
            {
                return _transferMailboxCommandEnabled;
            }
            private set
            {
                if (_transferMailboxCommandEnabled != value)
                {
                    _transferMailboxCommandEnabled = value;
                    OnPropertyChanged("TransferMailboxCommandEnabled");
                }
            }
        }

        /// <summary>
        /// Called only from UpdateTransferMailboxButton's queued delegate, right after the button
        /// flag has been set.
        /// </summary>
        private void CalculateTransferMailboxCommandEnabled()
        {
            TransferMailboxCommandEnabled = TransferMailboxButtonEnabled;
        }

        /// <summary>
        /// Gets the EmptyMailboxCommand.
        /// </summary>
        public RelayCommand EmptyMailboxCommand => _emptyMailboxCommand ?? (_emptyMailboxCommand = new RelayCommand(delegate
        {
            try
            {
                if (SelectedMailbox != null)
                {
                    // Marks the mailbox busy before the controller runs, like the transfer
                    // command, so the buttons react to the status change.
                    SelectedMailbox.Status |= LantavoMailboxStatus.IsBusy;
                    _mailboxController.EmptyMailbox(SelectedMailbox.Id);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }));

        /// <summary>
        /// Gets the EmptyMailboxCommandEnabled.
        /// </summary>
        public bool EmptyMailboxCommandEnabled
        {
            get
            {
                return _emptyMailboxCommandEnabled;
            }
            private set
            {
                if (_emptyMailboxCommandEnabled != value)
                {
                    _emptyMailboxCommandEnabled = value;
                    OnPropertyChanged("EmptyMailboxCommandEnabled");
                }
            }
        }

        private void CalculateEmptyMailboxCommandEnabled()
        {
            EmptyMailboxCommandEnabled = EmptyMailboxButtonEnabled;
        }

        /// <summary>
        /// Gets the CancelCommand.
        /// </summary>
        public RelayCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(delegate
        {
            try
            {
                // The bool returned by ClearSelectedItems is not used here.
                ClearSelectedItems();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }));

        /// <summary>
        /// Gets the GoUpCommand.
        /// </summary>
        public RelayCommand GoUpCommand => _goUpCommand ?? (_goUpCommand = new RelayCommand(delegate
        {
            try
            {
                if (MailboxHelper.CurrentDirectory != null)
                {
                    // Does nothing while the helper has no current directory.
                    _mailboxController.SetCurrentDirectoryToParent(Guid.Empty, MailboxHelper.CurrentDirectory);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }));

        /// <summary>
        /// Gets the SelectionCommand.
        /// </summary>
        public RelayCommand SelectionCommand => _selectionCommand ?? (_selectionCommand = new RelayCommand(delegate
        {
            try
            {
                // Works as a toggle. If anything was selected, clearing it is the whole action,
                // and files are added only when the selection was already empty. For example, with
                // three files and two folders and nothing selected, three items are added; running
                // it again clears them.
                if (!ClearSelectedItems())
                {
                    foreach (LantavoMailboxObject item in MailboxHelper.Children)
                    {
                        // Folders are skipped because adding a folder to SelectedItems navigates
                        // into it through SelectedItems_CollectionChanged.
                        if (item != null && item.IsFile)
                        {
                            // Each Add raises its own CollectionChanged, so UpdateOpenButton runs
                            // once per file.
                            SelectedItems.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }));

        /// <summary>
        /// Gets the MailboxHelper.
        /// </summary>
        public LantavoMailboxHelper MailboxHelper { get; }

        /// <summary>
        /// Gets and sets the SelectedMailbox property.
        /// </summary>
        public LantavoMailboxInfo? SelectedMailbox
        {
            get
            {
                return _selectedMailbox;
            }
            set
            {
                // Assigning the same instance raises nothing and leaves the subscriptions
                // unchanged.
                if (_selectedMailbox == value)
                {
                    return;
                }

                // unregister to old
                if (_selectedMailbox != null)
                {
                    // Unsubscribing first stops status changes of a mailbox that is no longer
                    // selected from triggering refreshes.
                    _selectedMailbox.PropertyChanged -= SelectedMailbox_PropertyChanged;
                }

                _selectedMailbox = value;

                // register to new
                if (_selectedMailbox != null)
                {
                    _selectedMailbox.PropertyChanged += SelectedMailbox_PropertyChanged;
                }

                // The navigation, the button updates and the trimming of Mailboxes happen in
                // This_PropertyChanged in response to this event.
                OnPropertyChanged(SelectedMailboxPropertyName);
            }
        }

        /// <summary>
        /// Gets and sets the SelectedMailboxIsBusy property.
        /// </summary>
        public bool SelectedMailboxIsBusy
        {
            get
            {
                return _selectedMailboxIsBusy;
            }

            // Written only by the delegate queued in UpdateSelectedMailboxIsBusy.
            private set
            {
                if (_selectedMailboxIsBusy == value)
                {
                    return;
                }

                _selectedMailboxIsBusy = value;
                OnPropertyChanged(SelectedMailboxIsBusyPropertyName);
            }
        }

        /// <summary>
        /// Rebuilt by RefreshMailboxes and trimmed to one entry by This_PropertyChanged when
        /// switching is not allowed.
        /// </summary>
        public ObservableCollection<LantavoMailboxInfo> Mailboxes { get; } = new ObservableCollection<LantavoMailboxInfo>();

        /// <summary>
        /// Adding a folder navigates into it, and every change re-evaluates OpenButtonEnabled.
        /// </summary>
        public ObservableCollection<LantavoMailboxObject> SelectedItems { get; } = new ObservableCollection<LantavoMailboxObject>();

        /// <summary>
        /// Gets and sets the Mode property.
        /// </summary>
        public LantavoFilePickerMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                if (_mode == value)
                {
                    return;
                }

                _mode = value;
                OnPropertyChanged(ModePropertyName);
            }
        }

        /// <summary>
        /// Gets and sets the OpenButtonEnabled property.
        /// </summary>
        public bool OpenButtonEnabled
        {
            get
            {
                return _openButtonEnabled;
            }
            // The setter is public, but UpdateOpenButton overwrites the value on the next
            // selection, mode or directory change.
            set
            {
                if (_openButtonEnabled == value)
                {
                    return;
                }

                _openButtonEnabled = value;
                OnPropertyChanged(OpenButtonEnabledPropertyName);
            }
        }

        /// <summary>
        /// Gets and sets the FolderPath property.
        /// </summary>
        public string FolderPath
        {
            get
            {
                return _folderPath;
            }
            set
            {
                if (_folderPath == value)
                {
                    return;
                }

                _folderPath = value;
                OnPropertyChanged(FolderPathPropertyName);
            }
        }

        /// <summary>
        /// Gets and sets the CurrentDirectory property.
        /// </summary>
        public LantavoMailboxObject? CurrentDirectory
        {
            get
            {
                return _currentDirectory;
            }
            set
            {
                if (_currentDirectory == value)
                {
                    return;
                }

                _currentDirectory = value;
                OnPropertyChanged(CurrentDirectoryPropertyName);
            }
        }

        /// <summary>
        /// Gets and sets the AllowToSwitchMailbox property.
        /// </summary>
        public bool AllowToSwitchMailbox
        {
            get
            {
                return _allowToSwitchMailbox;
            }
            set
            {
                if (_allowToSwitchMailbox == value)
                {
                    return;
                }

                // Raising this change makes This_PropertyChanged rebuild Mailboxes for the new
                // setting.
                _allowToSwitchMailbox = value;
                OnPropertyChanged(AllowToSwitchMailboxPropertyName);
            }
        }

        /// <summary>
        /// Gets and sets the EmptyMailboxButtonEnabled property.
        /// </summary>
        public bool EmptyMailboxButtonEnabled
        {
            get
            {
                return _emptyMailboxButtonEnabled;
            }
            set
            {
                if (_emptyMailboxButtonEnabled == value)
                {
                    return;
                }

                // Set through UpdateEmptyMailboxButton, which then copies the value into
                // EmptyMailboxCommandEnabled.
                _emptyMailboxButtonEnabled = value;
                OnPropertyChanged(EmptyMailboxButtonEnabledPropertyName);
            }
        }

        /// <summary>
        /// Gets and sets the TransferMailboxButtonEnabled property.
        /// </summary>
        public bool TransferMailboxButtonEnabled
        {
            get
            {
                return _transferMailboxButtonEnabled;
            }
            set
            {
                if (_transferMailboxButtonEnabled == value)
                {
                    return;
                }

                _transferMailboxButtonEnabled = value;
                OnPropertyChanged(TransferMailboxButtonEnabledPropertyName);
            }
        }

        #endregion public properties, commands

        #region constructors

        public LantavoFilePickerViewModel(ILantavoMailboxController mailboxController, ILantavoAuthenticationProvider authenticationProvider)
        {
            // A null dependency throws ArgumentNullException before any subscription is made.
            _mailboxController = mailboxController ?? throw new ArgumentNullException(nameof(mailboxController));
            _authenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));

            _mailboxController.AvailableMailboxes.CollectionChanged += AvailableMailboxes_CollectionChanged;
            _authenticationProvider.PropertyChanged += AuthenticationProvider_PropertyChanged;

            // Subscribing to its own event lets the setters stay simple while This_PropertyChanged
            // reacts to changes.
            PropertyChanged += This_PropertyChanged;

            // The helper is fetched once with Guid.Empty and kept for the whole lifetime of the
            // object.
            MailboxHelper = _mailboxController.GetMailboxHelper(Guid.Empty);
            MailboxHelper.PropertyChanged += MailboxHelper_PropertyChanged;

            // Mailboxes is newly created and empty here, so this leaves _selectedMailbox null.
            // Mailboxes is first filled when the available mailboxes change, authentication
            // changes or AllowToSwitchMailbox is set.
            _selectedMailbox = Mailboxes.FirstOrDefault();

            SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
        }

        #endregion constructors

        #region public methods

        /// <summary>
        /// Public entry point for clearing the selection; it discards the bool that tells whether
        /// anything was removed.
        /// </summary>
        public void ResetSelection()
        {
            ClearSelectedItems();
        }

        #endregion public methods

        #region private methods

        private void MailboxHelper_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Relies on the helper reporting its directory under the same name as this class's
                // CurrentDirectoryPropertyName constant.
                if (e.PropertyName == CurrentDirectoryPropertyName)
                {
                    UpdateOpenButton();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void AuthenticationProvider_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The handler body is handed to RunNormalPriorityAsync instead of running inline, and
            // only a change to Authentication rebuilds Mailboxes.
            LantavoDispatcherHelper.RunNormalPriorityAsync(delegate
            {
                try
                {
                    if (e.PropertyName == nameof(ILantavoAuthenticationProvider.Authentication))
                    {
                        RefreshMailboxes();
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }).WaitNot(nameof(AuthenticationProvider_PropertyChanged));
        }

        private void SelectedMailbox_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Reacts only to Status. Setting the busy bit and clearing it both pass through
                // here, but the refresh at the end runs only when the bit is clear.
                if (e.PropertyName == nameof(LantavoMailboxInfo.Status))
                {
                    if (MailboxHelper != null)
                    {
                        // Calls SetLocation with the helper's own current directory, so the view
                        // stays on the same folder.
                        MailboxHelper.SetLocation(MailboxHelper.CurrentDirectory);
                    }
                    else
                    {
                        _mailboxController.SetCurrentDirectoryToRoot(Guid.Empty, SelectedMailbox);
                    }

                    UpdateEmptyMailboxButton();
                    UpdateTransferMailboxButton();
                    UpdateOpenButton();
                    UpdateSelectedMailboxIsBusy();
                    // Only the busy bit is tested, so other status flags do not matter. For
                    // example, when a transfer ends and IsBusy is cleared, the buttons are
                    // recalculated and the current directory is reloaded.
                    if (SelectedMailbox != null && (SelectedMailbox.Status & LantavoMailboxStatus.IsBusy) != LantavoMailboxStatus.IsBusy)
                    {
                        DoRefreshSelectedMailboxContent();
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void AvailableMailboxes_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                RefreshMailboxes();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void SelectedItems_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Only the first new item is checked. A folder added to the selection becomes the
                // helper's location, while removals and resets only re-evaluate the open button.
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && e.NewItems != null && e.NewItems[0] is LantavoMailboxObject item && !item.IsFile)
                {
                    MailboxHelper.SetLocation(item);
                }

                UpdateOpenButton();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void This_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                string? propertyName = e.PropertyName;
                if (propertyName == ModePropertyName)
                {
                    UpdateOpenButton();
                    return;
                }

                if (propertyName == SelectedMailboxPropertyName)
                {
                    if (SelectedMailbox != null)
                    {
                        // Passing the mailbox info moves the helper to the newly selected mailbox.
                        MailboxHelper.SetLocation(SelectedMailbox);

                        UpdateOpenButton();
                        UpdateEmptyMailboxButton();
                        UpdateTransferMailboxButton();

                        if (!AllowToSwitchMailbox)
                        {
                            // The local copy keeps the original reference, so that if
                            // SelectedMailbox changes while Mailboxes is being edited, the
                            // original is re-added and reassigned below.
                            LantavoMailboxInfo selectedMailbox = SelectedMailbox;
                            // ToList takes a snapshot first, because removing items from Mailboxes
                            // while enumerating a Where over it would throw.
                            foreach (LantavoMailboxInfo item in Mailboxes.Where((x) => x != SelectedMailbox).ToList())
                            {
                                Mailboxes.Remove(item);
                            }

                            if (!Mailboxes.Contains(SelectedMailbox))
                            {
                                Mailboxes.Add(selectedMailbox);
                            }

                            // If SelectedMailbox still holds this instance, the setter returns
                            // early, so this does not recurse.
                            SelectedMailbox = selectedMailbox;
                        }
                    }
                    else if (AllowToSwitchMailbox)
                    {
                        // When Mailboxes is empty the value stays null and the setter returns
                        // early. Otherwise the new event re-enters this handler with a non-null
                        // mailbox.
                        SelectedMailbox = Mailboxes.FirstOrDefault();
                    }

                    // Runs for both the null and the non-null case, so the busy flag is cleared
                    // when the selection is removed.
                    UpdateSelectedMailboxIsBusy();

                    return;
                }

                if (propertyName == AllowToSwitchMailboxPropertyName)
                {
                    RefreshMailboxes();
                    return;
                }

                if (propertyName == CurrentDirectoryPropertyName)
                {
                    UpdateOpenButton();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void UpdateSelectedMailboxIsBusy()
        {
            // Unlike the button updates, this reads SelectedMailbox inside the queued delegate, so
            // it uses the selection at the time the delegate runs.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() => SelectedMailboxIsBusy = SelectedMailbox != null && (SelectedMailbox.Status & LantavoMailboxStatus.IsBusy) == LantavoMailboxStatus.IsBusy);
        }

        /// <summary>
        /// Asks for a .zip target through the Microsoft.Win32 dialog, which prompts before
        /// overwriting. It returns null on cancel, or when LantavoFileInfo throws one of the three
        /// traced exceptions. Any other exception reaches the calling command's catch.
        /// </summary>
        private static ILantavoFileInfo? SaveFileDialog()
        {
            ILantavoFileInfo? result = null;

            SaveFileDialog saveFileDlg = new SaveFileDialog
            {
                AddExtension = true,
                ValidateNames = true,
                OverwritePrompt = true,
                CheckPathExists = true,
                DefaultExt = "zip"
            };
            try
            {
                // Set filter for file extension
                saveFileDlg.Filter = "Zip Files (*.ZIP)|*.zip";
            }
            catch (ArgumentException)
            {
                // if the .NET localized text is wrong (e.g. mui installed.))
            }

            // Restores the process's current directory after the dialog closes, so browsing in the
            // dialog leaves later relative paths unchanged.
            saveFileDlg.RestoreDirectory = true;

            bool? dialogResult = saveFileDlg.ShowDialog();
            try
            {
                if (dialogResult == true)
                {
                    result = new LantavoFileInfo(saveFileDlg.FileName);
                }
            }
            catch (ArgumentNullException ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex, "Can't create file {0}.", saveFileDlg.FileName);
            }
            catch (LantavoAccessException ex2)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex2, "Can't create file {0}.", saveFileDlg.FileName);
            }
            catch (LantavoPathException ex3)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex3, "Can't create file {0}.", saveFileDlg.FileName);
            }

            return result;
        }

        /// <summary>
        /// A mailbox must always be allowed by the current authentication. It must also be readable
        /// only when an available module has the same MailboxTypeId; a mailbox with no matching
        /// module passes on authentication alone.
        /// </summary>
        private bool MailboxPossible(LantavoMailboxInfo item)
        {
            bool result = item.AllowedByAuthentication(_authenticationProvider.Authentication);

            if (_mailboxController.AvailableMailboxModules.FirstOrDefault((x) => x.MailboxTypeId == item.MailboxTypeId) != null)
            {
                return result && item.CanBeRead;
            }

            return result;
        }

        /// <summary>
        /// Removes items one at a time over a snapshot, so each removal raises its own Remove
        /// event. Returns true only when something was removed, which is what SelectionCommand's
        /// toggle depends on.
        /// </summary>
        private bool ClearSelectedItems()
        {
            if (SelectedItems.Any())
            {
                foreach (LantavoMailboxObject item in SelectedItems.ToList())
                {
                    SelectedItems.Remove(item);
                }

                return true;
            }

            return false;
        }

        private void RefreshMailboxes()
        {
            if (AllowToSwitchMailbox)
            {
                // Replaces the list with the available mailboxes that pass MailboxPossible.
                Mailboxes.ClearAndAdd(_mailboxController.AvailableMailboxes.Where(MailboxPossible));
                // If the selection was filtered out, the first remaining mailbox is chosen, or
                // null when none pass.
                if (!Mailboxes.Contains(SelectedMailbox))
                {
                    SelectedMailbox = Mailboxes.FirstOrDefault();
                }
            }
            else
            {
                // Without switching, the list holds exactly the current selection.
                Mailboxes.Clear();
                Mailboxes.Add(SelectedMailbox!);
            }
        }

        private void UpdateOpenButton()
        {
            // In file pick mode, Open is enabled only when at least one item is selected and every
            // selected item is a file. One file plus one folder leaves it disabled.
            if (Mode == LantavoFilePickerMode.FilePickMode)
            {
                if (SelectedItems.Any() && SelectedItems.All((x) => x.IsFile))
                {
                    OpenButtonEnabled = true;
                }
                else
                {
                    OpenButtonEnabled = false;
                }

                return;
            }

            if (Mode == LantavoFilePickerMode.FolderPickMode)
            {
                // In folder pick mode, the root, a read-only directory or no directory disables
                // Open, and FolderPath shows the display name, or empty when there is none. Other
                // modes leave both values as they were.
                if (MailboxHelper.CurrentDirectory == null || MailboxHelper.CurrentDirectory.IsRoot || MailboxHelper.CurrentDirectory.IsReadOnly)
                {
                    OpenButtonEnabled = false;
                    FolderPath = MailboxHelper?.CurrentDirectory?.DisplayName ?? string.Empty;
                    return;
                }

                OpenButtonEnabled = true;
                // A writable non-root folder enables Open, and FolderPath gets its full path.
                FolderPath = MailboxHelper.CurrentDirectory.FullPath;
            }
        }

        private void UpdateEmptyMailboxButton()
        {
            bool valueToSet = false;
            if (SelectedMailbox != null)
            {
                // Can only be enabled when the mailbox allows cleaning and its busy bit is clear;
                // with no mailbox selected the value is false.
                valueToSet = SelectedMailbox.CanBeCleaned && (SelectedMailbox.Status & LantavoMailboxStatus.IsBusy) != LantavoMailboxStatus.IsBusy;
            }

            // The value is computed before queuing. The delegate sets the button flag and then
            // copies it into the command flag, so the two always end up equal.
            LantavoDispatcherHelper.RunNormalPriorityAsync(delegate
            {
                EmptyMailboxButtonEnabled = valueToSet;
                CalculateEmptyMailboxCommandEnabled();
            });
        }

        private void UpdateTransferMailboxButton()
        {
            bool valueToSet = false;
            if (SelectedMailbox != null)
            {
                // Same rule as emptying, but using CanBeTransfered.
                valueToSet = SelectedMailbox.CanBeTransfered && (SelectedMailbox.Status & LantavoMailboxStatus.IsBusy) != LantavoMailboxStatus.IsBusy;
            }

            LantavoDispatcherHelper.RunNormalPriorityAsync(delegate
            {
                TransferMailboxButtonEnabled = valueToSet;
                CalculateTransferMailboxCommandEnabled();
            });
        }

        /// <summary>
        /// Does nothing without a selected mailbox or a current directory. If the current directory
        /// belongs to the selected mailbox, that directory is set again; otherwise the helper goes
        /// to the root of the selected mailbox. For example, if the view is inside mailbox A while
        /// B is selected, the ids differ and B's root is shown.
        /// </summary>
        private void DoRefreshSelectedMailboxContent()
        {
            if (SelectedMailbox != null && MailboxHelper?.CurrentDirectory != null)
            {
                if (MailboxHelper.CurrentDirectory.MailboxId == SelectedMailbox.Id)
                {
                    _mailboxController.SetCurrentDirectory(Guid.Empty, MailboxHelper.CurrentDirectory);
                }
                else
                {
                    _mailboxController.SetCurrentDirectoryToRoot(Guid.Empty, SelectedMailbox);
                }
            }
        }

        #endregion private methods
    }
}
