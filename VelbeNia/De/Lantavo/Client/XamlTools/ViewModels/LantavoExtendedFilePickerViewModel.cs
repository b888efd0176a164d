/*
 * Backs a WPF file-picker window in which the user browses mailboxes, directory links from the
 * Links folder, known folders and drives, and network computers, and picks files, possibly several
 * times each. Initialize builds four root nodes once. Mailbox-controller, authentication and
 * localization events and WMI drive watchers then keep those nodes current. Tree clicks, typed
 * paths, popup picks and history commands all end in SelectedItem, whose property-changed handling
 * loads folder content, subdirectories and history on the dispatcher. Two background directory
 * workers serve typed paths: one fills the suggestion popup, the other navigates to a directory or
 * picks a file. The selection is a locked list with one entry per selection count, read back
 * through ReceiveFileIdentifiers after the window closes.
 */
namespace De.Lantavo.Client.XamlTools.ViewModels
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Management;
  using System.Runtime.InteropServices;
  using System.Security;
  using System.Threading.Tasks;
  using System.Windows;

  using Microsoft.Win32;

  using De.Lantavo.Client.Common;
  using De.Lantavo.Client.Common.Controllers;
  using De.Lantavo.Client.XamlTools.ViewModelHelpers;
  using De.Lantavo.Common;
  using De.Lantavo.Common.FileSystem;
  using De.Lantavo.Common.Localization;
  using De.Lantavo.Common.Model;

  using CommunityToolkit.Mvvm.ComponentModel;
  using CommunityToolkit.Mvvm.Input;
  using CommunityToolkit.Mvvm.Messaging;

  using Ninject;
  using System.Text.RegularExpressions;

  /// <summary>
  /// Implements ILantavoIsActiveProvider through IsProviderActive and passes itself to the drive,
  /// directory, link and network wrappers it creates. Dispose releases the WMI watchers, the
  /// messenger registrations, the localization subscription and the four root nodes.
  /// </summary>
  public class LantavoExtendedFilePickerViewModel : ObservableRecipientWithCleanup, IDisposable, ILantavoIsActiveProvider
  {
    #region Fields

    /// <summary>
    /// The four root nodes are created in Initialize and are null until then. UpdateMailboxes tests
    /// the mailbox node for null because Initialize calls RefreshMailboxes before that node is
    /// built.
    /// </summary>
    private LantavoRootNodeForFavorites _rootNodeForFavorites;
    private LantavoRootNodeForFileSystemRoot _rootNodeForFileSystemRoot;
    private LantavoRootNodeForNetworkComputers _rootNodeForNetwork;
    private LantavoRootNodeForMailboxes _rootNodeForMailboxes;
    private readonly ILantavoMailboxController _mailboxController;
    /// <summary>
    /// FileSelectionMode is read live from this controller's client setting, whose PropertyChanged
    /// the constructor subscribes to and forwards.
    /// </summary>
    private readonly ILantavoClientSettingController<ILantavoFilePickerClientSetting> _clientSettingController;
    private readonly ILantavoSettingController _settingController;

    /// <summary>
    /// Three WMI event queries and their watchers, created in InitializeFileSystemRoot. They
    /// rebuild the drive list when disk partitions appear or disappear or matching logical disks
    /// change. Dispose stops and releases the watchers.
    /// </summary>
    private WqlEventQuery _queryCreation;
    private WqlEventQuery _queryDeletion;
    private ManagementEventWatcher _managementEventWatcherCreation;
    private ManagementEventWatcher _managementEventWatcherDeletion;
    private WqlEventQuery _queryDriveModification;
    private ManagementEventWatcher _managementEventWatcherModification;

    /// <summary>
    /// Holds each selected file once per unit of its SelectionCounter. A file picked three times
    /// therefore appears three times here and is returned three times by ReceiveFileIdentifiers, in
    /// the order the entries were appended.
    /// </summary>
    private readonly List<ILantavoFileWrapper> _selectedFileWrapperObjects = new List<ILantavoFileWrapper>();
    /// <summary>
    /// Guards _selectedFileWrapperObjects, which ReceiveFileIdentifiers may read from a thread
    /// other than the dispatcher while the UI changes the selection.
    /// </summary>
    private readonly object _fileSelectionLock = new object();
    /// <summary>
    /// Guards Directories. The dispatcher writes it, and so does StartSearchForPath, which runs
    /// inside the address-bar property handler.
    /// </summary>
    private readonly object _directoriesLock = new object();

    /// <summary>
    /// Patterns built in Initialize from the excluded-extension setting and the link mask. They are
    /// handed to every wrapper and root node created here and stay null until Initialize reaches
    /// them.
    /// </summary>
    private IEnumerable<Regex> _regexesForExcludedFileExtensions;
    private IEnumerable<Regex> _regexesForLinks;

    /// <summary>
    /// Worker behind the suggestion popup. StartSearchForPath starts it while the user types, and
    /// its FindPathFinished handler refills Directories with the found directory's children.
    /// </summary>
    private LantavoDirectoryWrapperWorker _directoryWrapperWorker;
    /// <summary>
    /// Worker behind an explicit path entry through SetPathCommand. Its result selects a directory,
    /// or picks a file and closes the window. Each new start unsubscribes and cancels the previous
    /// worker of the same kind, so only the latest one reports back.
    /// </summary>
    private LantavoDirectoryWrapperWorker _directoryWrapperWorkerToSetPath;
    /// <summary>
    /// Mailbox info of the selected mailbox wrapper, whose Status changes trigger a reload of the
    /// selection. It is null whenever the selection is not a mailbox wrapper.
    /// </summary>
    private LantavoMailboxInfo _currentMailboxInfo;

    /// <summary>
    /// Set around programmatic changes to the address bar and popup selection. While set, the
    /// property handler neither starts a new search nor navigates to the popup item.
    /// </summary>
    private bool _dontChangeFilteredDirectories;
    /// <summary>
    /// Address-bar text saved when popup stepping starts. It is put back when stepping runs past
    /// either end of the list.
    /// </summary>
    private string _currentPathInAddressBeforeTab = string.Empty;
    /// <summary>
    /// Tracks the application activation messages. CalculateShowPopup hides the popup while this is
    /// false.
    /// </summary>
    private bool _applicationIsActive = true;

    /// <summary>
    /// Full name of the last selected item. The address bar counts as changed only while its text
    /// differs from this value, compared ignoring case.
    /// </summary>
    private string _currentPathInAddressBarBackup = string.Empty;
    /// <summary>
    /// Cleared while the history commands assign SelectedItem, so the move is not recorded as a new
    /// history entry.
    /// </summary>
    private bool _addItemToNavigationHistory = true;
    /// <summary>
    /// Position in NavigationHistory. Index 0 is the newest entry and higher indexes are older
    /// ones.
    /// </summary>
    private int _currentNavigationHistoryIndex;

    /// <summary>
    /// Decides whether WindowClosedCommand discards the selection. It is true for cancel-style
    /// closes and false after AddSelectedFilesCommand or after a file is picked by typed path.
    /// </summary>
    private bool _clearSelectedFiles = true;

    /// <summary>
    /// Window stored by ReloadFileSourcesCommand so that a file found by typed path can close it.
    /// WindowClosedCommand and Dispose set it back to null.
    /// </summary>
    private Window _currentWindow;
    private readonly ILantavoAuthenticationProvider _authenticationProvider;
    #endregion Fields

    #region Observable properties

    /// <summary>
    /// Gets a collection containing the currently selected directory hierarchy.
    /// This is the actual source for the treeview to display the directories hierarchy.
    /// </summary>
    public ObservableCollection<ILantavoDirectoryWrapper> NavigationHistory { get; } = new ObservableCollection<ILantavoDirectoryWrapper>();

    /// <summary>
    /// Backing field of CurrentPathInAddressBar; its changes drive the search and the popup through
    /// This_PropertyChanged.
    /// </summary>
    private string _currentPathInAddressBar = string.Empty;

    /// <summary>
    /// Gets a collection containing the configured root directories.
    /// This is the actual source for the treeview to display the root directories.
    /// </summary>
    public ObservableCollection<ILantavoDirectoryWrapper> RootNodes { get; } = new ObservableCollection<ILantavoDirectoryWrapper>();

    /// <summary>
    /// Gets a collection containing the configured favorites.
    /// This is the actual source for the treeview favorite node to display the favorites.
    /// </summary>
    public ObservableCollection<object> Favorites { get; } = new ObservableCollection<object>();

    /// <summary>
    /// Gets a collection containing the configured root directories.
    /// This is the actual source for the treeview file system node to display the standard directories.
    /// </summary>
    public ObservableCollection<object> FileSystemRoot { get; } = new ObservableCollection<object>();

    /// <summary>
    /// Gets a collection containing all directories of the current selected item, filtered by the current path.
    /// This is the source for the pop-up list of directories, automatically presented when entering a directory in the path to search for.
    /// </summary>
    public ObservableCollection<ILantavoDirectoryWrapper> FilteredDirectories { get; } = new ObservableCollection<ILantavoDirectoryWrapper>();

    /// <summary>
    /// Gets a collection containing all directories of the current path.
    /// This is the source for the pop-up list of directories, automatically presented when entering a directory in the path to search for.
    /// </summary>
    public ObservableCollection<ILantavoDirectoryWrapper> Directories { get; } = new ObservableCollection<ILantavoDirectoryWrapper>();

    #region NavigateToNextLocation

    /// <summary>
    /// Gets the <see cref="RelayCommand"/> for the NavigateToPreviousLocationCommand.
    /// </summary>
    public RelayCommand NavigateToNextLocationCommand
    {
      // Moves toward the newest entry by decrementing the index, clamped at 0. Example: history
      // [C, B, A] at index 1 selects C and sets the index to 0. The flag is cleared around the
      // SelectedItem assignment because the SelectedItem handler checks it synchronously before it
      // queues the history insert.
      get
      {
        return this._NavigateToNextLocationCommand ?? (this._NavigateToNextLocationCommand = new RelayCommand(
        () =>
        {
          try
          {
            this._addItemToNavigationHistory = false;
            var nextPreviousLocationIndex = Math.Max(this._currentNavigationHistoryIndex - 1, 0);
            var nextPreviousLocation = this.NavigationHistory.ElementAt(nextPreviousLocationIndex);
            this.SelectedItem = nextPreviousLocation;
            this._currentNavigationHistoryIndex = nextPreviousLocationIndex;
            this._addItemToNavigationHistory = true;

            // Both enabled flags depend only on the index and the history count, so every move
            // recalculates both of them.
            this.CalculateNavigateToNextLocationCommandEnabled();
            this.CalculateNavigateToPreviousLocationCommandEnabled();
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand _NavigateToNextLocationCommand;

    /// <summary>
    /// Gets or sets a value indicating whether or not the NavigateToNextLocationCommand is enabled.
    /// </summary>
    public bool NavigateToNextLocationCommandEnabled
    {
      get
      {
        return this._NavigateToNextLocationCommandEnabled;
      }

      private set
      {
        if (this._NavigateToNextLocationCommandEnabled != value)
        {
          this._NavigateToNextLocationCommandEnabled = value;
          OnPropertyChanged(nameof(NavigateToNextLocationCommandEnabled));
        }
      }
    }

    private bool _NavigateToNextLocationCommandEnabled;

    /// <summary>
    /// Recalculates the value of <see cref="NavigateToNextLocationCommandEnabled"/>
    /// </summary>
    private void CalculateNavigateToNextLocationCommandEnabled()
    {
      // True while newer entries exist. Index 1 gives 0 >= 0, so the command is enabled; index 0
      // gives -1, so it is disabled.
      this.NavigateToNextLocationCommandEnabled = (this._currentNavigationHistoryIndex - 1) >= 0;
    }
    #endregion

    #region NavigateToPreviousLocation

    /// <summary>
    /// Gets the <see cref="RelayCommand"/> for the NavigateToPreviousLocationCommand.
    /// </summary>
    public RelayCommand NavigateToPreviousLocationCommand
    {
      get
      {
        // Moves toward older entries by incrementing the index, clamped at Count - 1, so [C, B, A]
        // at index 0 selects B at index 1. On an empty history the clamp gives -1, ElementAt
        // throws, and the catch traces the exception.
        return this._NavigateToPreviousLocationCommand ?? (this._NavigateToPreviousLocationCommand = new RelayCommand(
        () =>
        {
          try
          {
            this._addItemToNavigationHistory = false;
            var nextPreviousLocationIndex = Math.Min(this._currentNavigationHistoryIndex + 1, this.NavigationHistory.Count - 1);
            var nextPreviousLocation = this.NavigationHistory.ElementAt(nextPreviousLocationIndex);
            this.SelectedItem = nextPreviousLocation;
            this._currentNavigationHistoryIndex = nextPreviousLocationIndex;
            this._addItemToNavigationHistory = true;

            this.CalculateNavigateToNextLocationCommandEnabled();
            this.CalculateNavigateToPreviousLocationCommandEnabled();
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand _NavigateToPreviousLocationCommand;

    /// <summary>
    /// Gets or sets a value indicating whether or not the NavigateToPreviousLocationCommand is enabled.
    /// </summary>
    public bool NavigateToPreviousLocationCommandEnabled
    {
      get
      {
        return this._NavigateToPreviousLocationCommandEnabled;
      }

      private set
      {
        if (this._NavigateToPreviousLocationCommandEnabled != value)
        {
          this._NavigateToPreviousLocationCommandEnabled = value;
          OnPropertyChanged(nameof(NavigateToPreviousLocationCommandEnabled));
        }
      }
    }

    private bool _NavigateToPreviousLocationCommandEnabled;

    /// <summary>
    /// Recalculates the value of <see cref="NavigateToPreviousLocationCommandEnabled"/>
    /// </summary>
    private void CalculateNavigateToPreviousLocationCommandEnabled()
    {
      // Enabled while an older entry exists. With 3 entries, index 1 gives 2 < 3, so it is
      // enabled; index 2 gives 3 < 3, so it is disabled.
      this.NavigateToPreviousLocationCommandEnabled = (this._currentNavigationHistoryIndex + 1) < this.NavigationHistory.Count;
    }
    #endregion

    #region MoveToTheNextDirectory

    /// <summary>
    /// Gets the <see cref="RelayCommand{T}"/> for the MoveToTheNextDirectoryCommand.
    /// Moves selection one step backward or foreward of the item list in the directory popup list.
    /// </summary>
    public RelayCommand<bool> MoveToTheNextDirectoryCommand
    {
      get
      {
        // The bool parameter chooses the direction: true steps to the previous popup entry and
        // false to the next one. The address bar shows the full name of the highlighted entry.
        return this._moveToTheNextDirectoryCommand ?? (this._moveToTheNextDirectoryCommand = new RelayCommand<bool>(
        (moveBackward) =>
        {
          try
          {
            if (this.FilteredDirectories != null)
            {
              ILantavoDirectoryWrapper nextPopupItem = null;

              // Try to find next item
              if (this.SelectedPopupItem != null)
              {
                int currentIndex;
                // This branch steps from the currently highlighted popup item. Stepping past
                // either end leaves nextPopupItem null, which restores the typed text and clears
                // the highlight. Either way the method returns here and skips the first/last
                // fallback below.
                if ((currentIndex = this.FilteredDirectories.IndexOf(this.SelectedPopupItem)) != -1)
                {
                  if (moveBackward && this.FilteredDirectories.IsInRange(currentIndex - 1))
                  {
                    nextPopupItem = this.FilteredDirectories.ElementAt(currentIndex - 1);
                  }
                  else if (!moveBackward && this.FilteredDirectories.IsInRange(currentIndex + 1))
                  {
                    nextPopupItem = this.FilteredDirectories.ElementAt(currentIndex + 1);
                  }

                  // Try to use next item
                  if (nextPopupItem != null)
                  {
                    // The flag keeps the address-bar change from starting a search that would
                    // replace the list being stepped through. It also keeps the popup selection
                    // from navigating the tree.
                    this._dontChangeFilteredDirectories = true;
                    this.CurrentPathInAddressBar = nextPopupItem.FullName;
                    this.SelectedPopupItem = nextPopupItem;
                    this._dontChangeFilteredDirectories = false;
                  }
                  else
                  {
                    this._dontChangeFilteredDirectories = true;
                    this.CurrentPathInAddressBar = this._currentPathInAddressBeforeTab;
                    this.SelectedPopupItem = null;
                    this._dontChangeFilteredDirectories = false;
                  }

                  return;
                }
              }

              // Try to get the first/last item
              if (moveBackward)
              {
                // With nothing highlighted yet, backward stepping starts at the last entry and
                // forward stepping at the first. An empty list leaves everything unchanged.
                nextPopupItem = this.FilteredDirectories.LastOrDefault();
              }
              else
              {
                nextPopupItem = this.FilteredDirectories.FirstOrDefault();
              }

              // Try to use next item
              if (nextPopupItem != null)
              {
                this._dontChangeFilteredDirectories = true;
                // The typed text is saved only here, when stepping begins, so that later steps can
                // return to what the user actually typed.
                this._currentPathInAddressBeforeTab = this.CurrentPathInAddressBar;
                this.CurrentPathInAddressBar = nextPopupItem.FullName;
                this.SelectedPopupItem = nextPopupItem;
                this._dontChangeFilteredDirectories = false;
              }
            }
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand<bool> _moveToTheNextDirectoryCommand;
    #endregion

    #region SelectAllFilesFromCurrentDirectoryCommand

    /// <summary>
    /// Gets the <see cref="RelayCommand"/> for the SelectAllFilesFromCurrentDirectoryCommand-command.
    /// </summary>
    public RelayCommand SelectAllFilesFromCurrentDirectoryCommand
    {
      get
      {
        return this._selectAllFilesFromCurrentDirectoryCommand ?? (this._selectAllFilesFromCurrentDirectoryCommand = new RelayCommand(
        () =>
        {
          try
          {
            // Copies FolderContent with ToList before iterating. In Multiple mode each file gains
            // one count, capped at 9. In Single mode only files whose IsSelected is false are
            // counted; the Single branch of IncrementSelectionCounter always wraps, so a step from
            // 1 would give (1 + 1) % 2 = 0.
            this.FolderContent.ToList().ForEach(x =>
            {
              if (FileSelectionMode == LantavoFileSelectionMode.Multiple || !x.IsSelected)
              {
                IncrementSelectionCounter(1, x, false);
              }
            });
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand _selectAllFilesFromCurrentDirectoryCommand;
    #endregion

    #region SelectAllFilesFromCurrentDirectoryInTheRecordOrderCommand

    /// <summary>
    /// Gets the <see cref="RelayCommand<T>"/> for the SelectAllFilesFromCurrentDirectoryInTheRecordOrderCommand-command.
    /// </summary>
    public RelayCommand<List<object>> SelectAllFilesFromCurrentDirectoryInTheRecordOrderCommand
    {
      get
      {
        return this._selectAllFilesFromCurrentDirectoryInTheRecordOrderCommand ?? (this._selectAllFilesFromCurrentDirectoryInTheRecordOrderCommand = new RelayCommand<List<object>>(
        (x) =>
        {
          try
          {
            // Same rule as SelectAllFilesFromCurrentDirectoryCommand, but it walks the caller's
            // list and skips entries that are not ILantavoFileWrapper. Each count appends one
            // selection entry, so the supplied order becomes the order ReceiveFileIdentifiers
            // returns.
            foreach (var item in x)
            {
              var wrapper = item as ILantavoFileWrapper;
              if (wrapper != null && (FileSelectionMode == LantavoFileSelectionMode.Multiple || !wrapper.IsSelected))
              {
                IncrementSelectionCounter(1, wrapper, false);
              }
            }
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand<List<object>> _selectAllFilesFromCurrentDirectoryInTheRecordOrderCommand;
    #endregion

    #region RefreshSelectedItemCommand

    /// <summary>
    /// Gets the <see cref="RelayCommand"/> for the RefreshSelectedItemCommand.
    /// </summary>
    public RelayCommand RefreshSelectedItemCommand
    {
      get
      {
        return this._refreshSelectedItemCommand ?? (this._refreshSelectedItemCommand = new RelayCommand(
        () =>
        {
          try
          {
            // Does nothing when no item is selected. CalculateRefreshSelectedItemCommandEnabled
            // exposes the same null test for binding.
            this.SelectedItem?.Update();
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand _refreshSelectedItemCommand;

    /// <summary>
    /// Gets or sets a value indicating whether or not the RefreshSelectedItemCommand is enabled.
    /// </summary>
    public bool RefreshSelectedItemCommandEnabled
    {
      get
      {
        return this._refreshSelectedItemCommandEnabled;
      }

      private set
      {
        if (this._refreshSelectedItemCommandEnabled != value)
        {
          this._refreshSelectedItemCommandEnabled = value;
          OnPropertyChanged(nameof(RefreshSelectedItemCommandEnabled));
        }
      }
    }

    private bool _refreshSelectedItemCommandEnabled;

    /// <summary>
    /// Recalculates the value of <see cref="RefreshSelectedItemCommandEnabled"/>
    /// </summary>
    private void CalculateRefreshSelectedItemCommandEnabled()
    {
      // Recalculated on the dispatcher each time SelectedItem changes.
      this.RefreshSelectedItemCommandEnabled = this.SelectedItem != null;
    }
    #endregion

    #region SetPathCommand

    /// <summary>
    /// Gets the <see cref="RelayCommand"/> for the SetPathCommand.
    /// </summary>
    public RelayCommand SetPathCommand
    {
      get
      {
        return this._setPathCommand ?? (this._setPathCommand = new RelayCommand(
        () =>
        {
          try
          {
            // TrySetNewPath returns at once. The lookup runs on a thread pool task and reports
            // back through the FindPath events of the navigation worker.
            this.TrySetNewPath();
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand _setPathCommand;
    #endregion

    #region CancelUserInputCommand

    /// <summary>
    /// Gets the <see cref="RelayCommand"/> for the CancelUserInputCommand.
    /// </summary>
    public RelayCommand CancelUserInputCommand
    {
      get
      {
        return this._cancelUserInputCommand ?? (this._cancelUserInputCommand = new RelayCommand(
        () =>
        {
          try
          {
            // Clearing the flag first makes the address-bar handler compare the restored text with
            // _currentPathInAddressBarBackup. Restoring the selected item's full name therefore
            // starts no search.
            this.CurrentPathHasChanged = false;
            if (this.SelectedItem != null)
            {
              var item = this.SelectedItem;
              this.CurrentPathInAddressBar = item != null ? item.FullName : string.Empty;
            }
            else
            {
              this.CurrentPathInAddressBar = string.Empty;
            }

            // When CurrentPathHasChanged has stayed false, the queued visibility check hides the
            // popup.
            this.CalculateShowPopup();
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand _cancelUserInputCommand;
    #endregion

    #region TransferMailboxCommand

    /// <summary>
    /// Gets the <see cref="RelayCommand"/> for the TransferMailboxCommand.
    /// </summary>
    public RelayCommand TransferMailboxCommand
    {
      get
      {
        return this._transferMailboxCommand ?? (this._transferMailboxCommand = new RelayCommand(
        () =>
        {
          try
          {
            // Acts only on a mailbox wrapper; any other selection does nothing.
            var mailboxWrapper = this.SelectedItem as LantavoMailboxWrapper;
            if (mailboxWrapper != null)
            {
              // Proposes a file name of the form Mailbox_<name>_<local time stamp>. A cancelled or
              // failed dialog returns null, and then no transfer is started.
              var destinationFile = SaveFileDialog("Mailbox_" + mailboxWrapper.Name + "_" + DateTime.Now.ToStringInvariant(useLocalTime: true));
              if (destinationFile != null)
              {
                this._mailboxController.TransferMailbox(mailboxWrapper.MailboxInfoObject.Id, destinationFile);
              }
            }
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand _transferMailboxCommand;

    /// <summary>
    /// Gets or sets a value indicating whether or not the TransferMailboxCommand is enabled.
    /// </summary>
    public bool TransferMailboxCommandEnabled
    {
      get
      {
        return this._transferMailboxCommandEnabled;
      }

      private set
      {
        if (this._transferMailboxCommandEnabled != value)
        {
          this._transferMailboxCommandEnabled = value;
          OnPropertyChanged(nameof(TransferMailboxCommandEnabled));
        }
      }
    }

    private bool _transferMailboxCommandEnabled;

    /// <summary>
    /// Recalculates the value of <see cref="TransferMailboxCommandEnabled"/>
    /// </summary>
    private void CalculateTransferMailboxCommandEnabled()
    {
      var wrapper = this.SelectedItem as LantavoMailboxWrapper;
      // Needs a mailbox wrapper whose info exists and reports CanBeTransfered. Like the other
      // enabled flags, it is recalculated on the dispatcher whenever SelectedItem changes.
      this.TransferMailboxCommandEnabled = wrapper != null && wrapper.MailboxInfoObject != null && wrapper.MailboxInfoObject.CanBeTransfered;
    }
    #endregion

    #region EmptyMailboxCommand

    /// <summary>
    /// Gets the <see cref="RelayCommand"/> for the EmptyMailboxCommand.
    /// </summary>
    public RelayCommand EmptyMailboxCommand
    {
      get
      {
        return this._emptyMailboxCommand ?? (this._emptyMailboxCommand = new RelayCommand(
        () =>
        {
          try
          {
            var mailboxWrapper = this.SelectedItem as LantavoMailboxWrapper;
            if (mailboxWrapper != null)
            {
              // Asks for confirmation with Yes and No buttons; any answer other than Yes leaves
              // the mailbox untouched.
              var messageResult = MessageBox.Show(
                LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_MessageBox_EmptyMailbox_Warning"),
                LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForSpecialButton(LantavoLocalizationSpecialButton.Yes),
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

              if (messageResult == MessageBoxResult.Yes)
              {
                // The Refreshing flag is set before the controller call. When the status of the
                // current mailbox later changes with that flag unset, MailboxInfo_PropertyChanged
                // reloads the selected item.
                mailboxWrapper.MailboxInfoObject.Status |= LantavoMailboxStatus.Refreshing;
                this._mailboxController.EmptyMailbox(mailboxWrapper.MailboxInfoObject.Id);
              }
            }
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand _emptyMailboxCommand;

    /// <summary>
    /// Gets or sets a value indicating whether or not the EmptyMailboxCommand is enabled.
    /// </summary>
    public bool EmptyMailboxCommandEnabled
    {
      get
      {
        return this._emptyMailboxCommandEnabled;
      }

      private set
      {
        if (this._emptyMailboxCommandEnabled != value)
        {
          this._emptyMailboxCommandEnabled = value;
          OnPropertyChanged(nameof(EmptyMailboxCommandEnabled));
        }
      }
    }

    private bool _emptyMailboxCommandEnabled;

    /// <summary>
    /// Recalculates the value of <see cref="EmptyMailboxCommandEnabled"/>
    /// </summary>
    private void CalculateEmptyMailboxCommandEnabled()
    {
      var wrapper = this.SelectedItem as LantavoMailboxWrapper;
      // Needs a mailbox wrapper whose info exists and reports CanBeCleaned.
      this.EmptyMailboxCommandEnabled = wrapper != null && wrapper.MailboxInfoObject != null && wrapper.MailboxInfoObject.CanBeCleaned;
    }
    #endregion

    
    #region ClearSelectedFileObjectsAndCloseWindowCommand

    /// <summary>
    /// Gets the <see cref="RelayCommand<T>"/> for the ClearSelectedFileObjectsAndCloseWindowCommand-command.
    /// </summary>
    public RelayCommand<Window> ClearSelectedFileObjectsAndCloseWindowCommand
    {
      get
      {
        return this._clearSelectedFileObjectsAndCloseWindowCommand ?? (this._clearSelectedFileObjectsAndCloseWindowCommand = new RelayCommand<Window>(
        (x) =>
        {
          try
          {
            // True makes WindowClosedCommand discard the selection and reset the counters once the
            // window has closed.
            this._clearSelectedFiles = true;
            x.Close();
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand<Window> _clearSelectedFileObjectsAndCloseWindowCommand;
    #endregion

    #region AddSelectedFilesCommand

    /// <summary>
    /// Gets the <see cref="RelayCommand"/> for the AddSelectedFilesCommand-command.
    /// </summary>
    public RelayCommand<Window> AddSelectedFilesCommand
    {
      get
      {
        return this._addSelectedFilesCommand ?? (this._addSelectedFilesCommand = new RelayCommand<Window>(
        (x) =>
        {
          try
          {
            // False keeps the selection through WindowClosedCommand, so the caller can read it
            // afterwards with ReceiveFileIdentifiers.
            this._clearSelectedFiles = false;
            x.Close();
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand<Window> _addSelectedFilesCommand;

    /// <summary>
    /// Gets or sets a value indicating whether or not the AddSelectedFilesCommand is enabled.
    /// </summary>
    public bool AddSelectedFilesCommandEnabled
    {
      get
      {
        return this._addSelectedFilesCommandEnabled;
      }

      private set
      {
        if (this._addSelectedFilesCommandEnabled != value)
        {
          this._addSelectedFilesCommandEnabled = value;
          OnPropertyChanged(nameof(AddSelectedFilesCommandEnabled));
        }
      }
    }

    private bool _addSelectedFilesCommandEnabled;

    /// <summary>
    /// Recalculates the value of <see cref="AddSelectedFilesCommandEnabled"/>
    /// </summary>
    private void CalculateAddSelectedFilesCommandEnabled()
    {
      // Enabled as soon as at least one selection entry exists. IncrementSelectionCounter
      // recalculates it after each change.
      this.AddSelectedFilesCommandEnabled = this._selectedFileWrapperObjects.Count != 0;
    }
    #endregion

    #region UpdateSelectedItemCommand

    /// <summary>
    /// Gets the <see cref="RelayCommand<T>"/> for the UpdateSelectedItemCommand-command.
    /// </summary>
    public RelayCommand<RoutedPropertyChangedEventArgs<object>> UpdateSelectedItemCommand
    {
      get
      {
        return this._updateSelectedItemCommand ?? (this._updateSelectedItemCommand = new RelayCommand<RoutedPropertyChangedEventArgs<object>>(
        (x) =>
        {
          try
          {
            // Tree selection events without a new value are ignored. A new value that is not a
            // directory wrapper sets SelectedItem to null.
            if (x != null && x.NewValue != null)
            {
              this.SelectedItem = x.NewValue as ILantavoDirectoryWrapper;
            }
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand<RoutedPropertyChangedEventArgs<object>> _updateSelectedItemCommand;
    #endregion

    #region ReloadFileSourcesCommand

    /// <summary>
    /// Gets the <see cref="RelayCommand<T>"/> for the ReloadFileSourcesCommand-command.
    /// (re)Loads the file pickers file provider.
    /// </summary>
    public RelayCommand<Window> ReloadFileSourcesCommand
    {
      get
      {
        return this._reloadFileSourcesCommand ?? (this._reloadFileSourcesCommand = new RelayCommand<Window>(
        (x) =>
        {
          try
          {
            // Runs when the window opens. It marks the provider active, reloads the current item,
            // remembers the window for later closing and defaults to discarding the selection on
            // close.
            IsProviderActive = true;
            SelectedItem?.Update();
            this._currentWindow = x;
            this._clearSelectedFiles = true;
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand<Window> _reloadFileSourcesCommand;
    #endregion

    #region RemoveAllSelectedFilesCommand

    /// <summary>
    /// Gets the <see cref="RelayCommand"/> for the RemoveAllSelectedFilesCommand-command.
    /// </summary>
    public RelayCommand RemoveAllSelectedFilesCommand
    {
      get
      {
        return this._removeAllSelectedFilesCommand ?? (this._removeAllSelectedFilesCommand = new RelayCommand(
        () =>
        {
          try
          {
            ClearSelectedFiles();
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand _removeAllSelectedFilesCommand;
    #endregion

    #region WindowClosedCommand

    /// <summary>
    /// Gets the <see cref="RelayCommand"/> for the WindowClosedCommand-command.
    /// </summary>
    public RelayCommand WindowClosedCommand
    {
      get
      {
        return this._windowClosedCommand ?? (this._windowClosedCommand = new RelayCommand(
        () =>
        {
          try
          {
            // Discards the selection unless a confirming path cleared _clearSelectedFiles. It then
            // forgets the window and marks the provider inactive.
            if (this._clearSelectedFiles)
            {
              ClearSelectedFiles();
            }

            this._currentWindow = null;
            IsProviderActive = false;
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }));
      }
    }

    private RelayCommand _windowClosedCommand;
    #endregion

    #region IsProviderActive

    /// <summary>
    /// Gets a value indicating whether the file sources are updated.
    /// </summary>
    public bool IsProviderActive
    {
      get
      {
        return this._isActive;
      }

      private set
      {
        // Raises a change only when the value actually differs, under the name
        // IsActivePropertyName.
        if (this._isActive == value)
        {
          return;
        }

        this._isActive = value;
        this.OnPropertyChanged(IsActivePropertyName);
      }
    }

    /// <summary>
    /// Name of the IsActive property.
    /// </summary>
    public const string IsActivePropertyName = nameof(IsProviderActive);

    private bool _isActive = true;
    #endregion

    #region WorkerIsBusy

    /// <summary>
    /// Gets a value indicating whether or not the worker is busy.
    /// </summary>
    public bool WorkerIsBusy
    {
      get
      {
        return this._workerIsBusy;
      }

      // Set true on the dispatcher just before the navigation worker starts. The FindPathFinished
      // and FindPathCanceled handlers set it back to false, also on the dispatcher.
      private set
      {
        if (this._workerIsBusy == value)
        {
          return;
        }

        this._workerIsBusy = value;
        this.OnPropertyChanged(WorkerIsBusyPropertyName);
      }
    }

    /// <summary>
    /// Name of the WorkerIsBusy property.
    /// </summary>
    public const string WorkerIsBusyPropertyName = nameof(WorkerIsBusy);

    private bool _workerIsBusy = false;
    #endregion

    #region SelectedPopupItem

    /// <summary>
    /// Gets or sets the currently selected directory item of the directory popup list.
    /// </summary>
    public ILantavoDirectoryWrapper SelectedPopupItem
    {
      get
      {
        return this._selectedPopupItem;
      }

      // Changes are handled in This_PropertyChanged, which navigates to the picked item unless
      // _dontChangeFilteredDirectories is set.
      set
      {
        if (this._selectedPopupItem == value)
        {
          return;
        }

        this._selectedPopupItem = value;
        this.OnPropertyChanged(SelectedPopupItemPropertyName);
      }
    }

    /// <summary>
    /// Name of the SelectedPopupItem property.
    /// </summary>
    public const string SelectedPopupItemPropertyName = nameof(SelectedPopupItem);

    private ILantavoDirectoryWrapper _selectedPopupItem;
    #endregion

    #region ShowPopup

    /// <summary>
    /// Gets or sets a value indicating whether or not the directory popup list is actually visible or not.
    /// </summary>
    public bool ShowPopup
    {
      get
      {
        return this._showPopup;
      }

      set
      {
        if (this._showPopup == value)
        {
          return;
        }

        this._showPopup = value;
        this.OnPropertyChanged(ShowPopupPropertyName);
      }
    }

    /// <summary>
    /// Name of the ShowFilteredDirectories property.
    /// </summary>
    public const string ShowPopupPropertyName = nameof(ShowPopup);

    private bool _showPopup;
    #endregion

    #region CurrentPathHasChanged

    /// <summary>
    /// Gets or sets a value indicating whether or not the current directory location has been changed.
    /// </summary>
    public bool CurrentPathHasChanged
    {
      get
      {
        return this._currentPathHasChanged;
      }

      // Once true, it stays true through further typing until a new selection or
      // CancelUserInputCommand resets it.
      set
      {
        if (this._currentPathHasChanged == value)
        {
          return;
        }

        this._currentPathHasChanged = value;
        this.OnPropertyChanged(CurrentPathHasChangedPropertyName);
      }
    }

    /// <summary>
    /// Name of the CurrentPathHasChanged property.
    /// </summary>
    public const string CurrentPathHasChangedPropertyName = nameof(CurrentPathHasChanged);

    private bool _currentPathHasChanged = false;
    #endregion

    #region CurrentPathInAddressBar

    /// <summary>
    /// Gets or sets the current directory path of the edit box.
    /// </summary>
    public string CurrentPathInAddressBar
    {
      get
      {
        return this._currentPathInAddressBar;
      }

      set
      {
        if (this._currentPathInAddressBar == value)
        {
          return;
        }

        this._currentPathInAddressBar = value;
        this.OnPropertyChanged(CurrentPathInAddressBarPropertyName);
      }
    }

    /// <summary>
    /// Name of the CurrentPathInAddressBar property.
    /// </summary>
    public const string CurrentPathInAddressBarPropertyName = nameof(CurrentPathInAddressBar);
    #endregion

    #region FileSelectionMode

    /// <summary>
    /// Gets the current check box selection mode.
    /// </summary>
    public LantavoFileSelectionMode FileSelectionMode
    {
      get
      {
        // Read from the client setting on every access, so it has no backing field. Change
        // notifications arrive through ClientSetting_PropertyChanged.
        return this._clientSettingController.ClientSetting.FileSelectionMode;
      }
    }

    /// <summary>
    /// Name of the FileSelectionMode property.
    /// </summary>
    public const string FileSelectionModePropertyName = nameof(FileSelectionMode);
    #endregion

    #region SelectedFileItem

    /// <summary>
    /// Gets or sets the currently selected file item of the file wrapper collection.
    /// </summary>
    public ILantavoFileWrapper SelectedFileItem
    {
      get
      {
        return this._selectedFileItem;
      }

      // Set by the file list when the user picks a file. This_PropertyChanged counts the pick and
      // then sets this back to null.
      set
      {
        if (this._selectedFileItem == value)
        {
          return;
        }

        this._selectedFileItem = value;
        this.OnPropertyChanged(SelectedFileItemPropertyName);
      }
    }

    /// <summary>
    /// Name of the SelectedFileItem property.
    /// </summary>
    public const string SelectedFileItemPropertyName = nameof(SelectedFileItem);

    private ILantavoFileWrapper _selectedFileItem;
    #endregion

    #region SelectedItem

    /// <summary>
    /// Gets or sets the currently selected directory item of the directory wrapper collection.
    /// </summary>
    public ILantavoDirectoryWrapper SelectedItem
    {
      get
      {
        return this._selectedItem;
      }

      set
      {
        if (this._selectedItem == value)
        {
          return;
        }

        // SetParentsAsIsExpanded runs before the change notification, so the item's ancestors are
        // already expanded when the handlers load it.
        this._selectedItem = value;
        SetParentsAsIsExpanded(this._selectedItem);
        this.OnPropertyChanged(SelectedItemPropertyName);
      }
    }

    /// <summary>
    /// Name of the SelectedItem property.
    /// </summary>
    public const string SelectedItemPropertyName = nameof(SelectedItem);

    private ILantavoDirectoryWrapper _selectedItem;
    #endregion

    /// <summary>
    /// Show the pop up wirth a small delay so the list is always visible, if this popup is visible.
    /// Ensures that the drop down arrow button is still visible after the pop up is closed.
    /// </summary>
    private void CalculateShowPopup()
    {
      // Queued on the dispatcher so that it reads the state after pending collection updates. The
      // popup shows only when the application is active, the typed path differs from the selection
      // and at least one directory matches.
      LantavoDispatcherHelper.RunNormalPriorityAsync(
        () =>
        {
          this.ShowPopup = this._applicationIsActive && this.CurrentPathHasChanged && this.FilteredDirectories != null && this.FilteredDirectories.Count > 0;
        });
    }

    /// <summary>
    /// Gets the file wrapper collection of the current selected directory.
    /// </summary>
    public ObservableCollection<ILantavoFileWrapper> FolderContent
    {
      get
      {
        return this._folderContent;
      }

      private set
      {
        if (this._folderContent == value)
        {
          return;
        }

        this._folderContent = value;
        this.OnPropertyChanged(FolderContentPropertyName);
      }
    }

    /// <summary>
    /// Name of the FolderContent property.
    /// </summary>
    public const string FolderContentPropertyName = nameof(FolderContent);

    /// <summary>
    /// Starts as an empty collection. It is later replaced by the selected item's Files collection,
    /// which is assigned by reference.
    /// </summary>
    private ObservableCollection<ILantavoFileWrapper> _folderContent = new ObservableCollection<ILantavoFileWrapper>();

    #region AllowToSwitchMailbox

    /// <summary>
    /// Gets or sets a value indicating whether or not it is allowed to switch between mailboxes.
    /// </summary>
    public bool AllowToSwitchMailbox
    {
      get
      {
        return this._allowToSwitchMailbox;
      }

      set
      {
        if (this._allowToSwitchMailbox == value)
        {
          return;
        }

        this._allowToSwitchMailbox = value;
        this.OnPropertyChanged(AllowToSwitchMailboxPropertyName);
      }
    }

    /// <summary>
    /// Name of the AllowToSwitchMailbox property.
    /// </summary>
    public const string AllowToSwitchMailboxPropertyName = nameof(AllowToSwitchMailbox);

    private bool _allowToSwitchMailbox = true;
    #endregion

    /// <summary>
    /// Gets a collection containing the mailboxes.
    /// </summary>
    public ObservableCollection<LantavoMailboxInfo> Mailboxes { get; } = new ObservableCollection<LantavoMailboxInfo>();

    /// <summary>
    /// Backing field of FieldSortDirection, starting as Descending; this class only stores and
    /// announces it.
    /// </summary>
    private ListSortDirection _fieldSortDirection = ListSortDirection.Descending;
    #region FieldSortDirection

    /// <summary>
    /// Sorting direction in which the file is to be sorted
    /// </summary>
    public ListSortDirection FieldSortDirection
    {
      get
      {
        return this._fieldSortDirection;
      }
      set
      {
        if (this._fieldSortDirection == value)
        {
          return;
        }

        this._fieldSortDirection = value;
        this.OnPropertyChanged(FieldSortDirectionPropertyName);
      }
    }

    /// <summary>
    /// Name of the FieldSortDirection property.
    /// </summary>
    public const string FieldSortDirectionPropertyName = nameof(FieldSortDirection);

    #endregion

    /// <summary>
    /// Backing field of FieldName, starting empty; this class only stores and announces it.
    /// </summary>
    private string _fieldName = string.Empty;
    #region FieldName

    /// <summary>
    /// Gets or sets Filed name.
    /// </summary>
    public string FieldName
    {
      get
      {
        return this._fieldName;
      }

      set
      {
        if (this._fieldName == value)
        {
          return;
        }

        this._fieldName = value;
        this.OnPropertyChanged(FieldNamePropertyName);
      }
    }

    /// <summary>
    /// Name of the FieldName property.
    /// </summary>
    public const string FieldNamePropertyName = nameof(FieldName);
    #endregion

    #endregion
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoExtendedFilePickerViewModel"/> class.
    /// </summary>
    /// <param name="mailboxController"></param>
    /// <param name="jobItemsController"> Controller that controls the job jobdefinitions of the client.</param>
    [Inject]
    public LantavoExtendedFilePickerViewModel(
      ILantavoMailboxController mailboxController,
      ILantavoJobItemsController jobItemsController,
      ILantavoClientSettingController<ILantavoFilePickerClientSetting> clientSettingController,
      ILantavoSettingController settingController,
      ILantavoAuthenticationProvider authenticationProvider)
    {
      // jobItemsController is only checked for null; it is not stored.
      if (jobItemsController == null)
      {
        throw new ArgumentNullException(nameof(jobItemsController));
      }

      this._mailboxController = mailboxController ?? throw new ArgumentNullException(nameof(mailboxController));
      // A mailbox collection change that arrives before Initialize finishes still works, because
      // UpdateMailboxes skips the not yet created mailbox root node.
      this._mailboxController.AvailableMailboxes.CollectionChanged += this.AvailableMailboxes_CollectionChanged;
      this._clientSettingController = clientSettingController ?? throw new ArgumentNullException(nameof(clientSettingController));
      this._clientSettingController.ClientSetting.PropertyChanged += this.ClientSetting_PropertyChanged;
      this._settingController = settingController ?? throw new ArgumentNullException(nameof(settingController));
      this._authenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));
      this._authenticationProvider.PropertyChanged += this.AuthenticationProvider_PropertyChanged;

      // Routes this object's own property changes to This_PropertyChanged, which drives most of
      // the view model's behaviour.
      this.PropertyChanged += this.This_PropertyChanged;

      // Fills Mailboxes with the mailboxes that MailboxPossible accepts: readable and allowed by
      // the current authentication.
      this.Mailboxes.ClearAndAdd(this._mailboxController.AvailableMailboxes.Where(this.MailboxPossible));

      // React on client messages
      WeakReferenceMessenger.Default.Register<LantavoApplicationDeactivatedMessageObject>(this, (r, m) => this.HandleMessageObject(m));
      // Registered through the weak-reference messenger. Dispose unregisters both message types.
      WeakReferenceMessenger.Default.Register<LantavoApplicationActivatedMessageObject>(this, (r, m) => this.HandleMessageObject(m));

      // Builds the regexes, the root nodes and the drive watchers. It must run after the
      // controllers are stored, because it reads settings and mailboxes from them.
      this.Initialize();

      LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;
    }



    #endregion Constructor

    #region PropertyChanged Handler

    private void Localization_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // When the culture changes, only the mailbox root node is renamed here.
        if (e.PropertyName == nameof(LantavoLocalization.CurrentCulture))
        {
          this._rootNodeForMailboxes.UpdateLocalizedName(LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_Mailboxes"));
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void ClientSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Re-raises the setting's FileSelectionMode change as this object's own.
        // This_PropertyChanged uses it to re-normalize the selection counters.
        if (e.PropertyName == FileSelectionModePropertyName)
        {
          this.OnPropertyChanged(FileSelectionModePropertyName);
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void AuthenticationProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Queued to the dispatcher because the mailbox collections are bound to the UI. Only the
      // Authentication property triggers a refresh.
      LantavoDispatcherHelper.RunNormalPriorityAsync(
        () =>
        {
          try
          {
            if (e.PropertyName == "Authentication")
            {
              this.RefreshMailboxes();
            }
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceException(ex);
          }
        })
        .WaitNot(nameof(AuthenticationProvider_PropertyChanged));
    }

    void AvailableMailboxes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      try
      {
        // Runs on the thread that raised the collection change; RefreshMailboxes does not marshal
        // to the dispatcher.
        this.RefreshMailboxes();
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          // The enabled flags and the item loading are both queued to the dispatcher. The history
          // insert decision, however, is made synchronously in NavigationHistoryAddItem.
          case SelectedItemPropertyName:
            {
              LantavoDispatcherHelper.RunNormalPriorityAsync(
                () =>
                {
                  this.CalculateRefreshSelectedItemCommandEnabled();
                  this.CalculateEmptyMailboxCommandEnabled();
                  this.CalculateTransferMailboxCommandEnabled();
                });

              if (this.SelectedItem != null)
              {
                LantavoDispatcherHelper.RunNormalPriorityAsync(
                  () =>
                  {
                    // The queued work reloads the item, marks it selected, shows its files and
                    // subdirectories, and only then writes the address bar.
                    this.SelectedItem.Update();
                    this.SelectedItem.IsSelected = true;

                    this.FolderContent = this.SelectedItem.Files;

                    lock (this._directoriesLock)
                    {
                      this.Directories.ClearAndAdd(this.SelectedItem.Directories);
                    }

                    // The backup and CurrentPathHasChanged are set before the address-bar text.
                    // The address-bar handler then sees unchanged text and starts no search.
                    this._currentPathInAddressBarBackup = this.SelectedItem.FullName;
                    this.CurrentPathHasChanged = false;
                    this.CurrentPathInAddressBar = this.SelectedItem.FullName;
                  }
                );

                // Add this item to history
                this.NavigationHistoryAddItem(this.SelectedItem);
              }

              // Keep track of the currently selected mailbox
              var wrapper = this.SelectedItem as LantavoMailboxWrapper;
              // The new info is subscribed before the old one is removed. If both wrappers share
              // one info object, += followed by -= leaves exactly one subscription.
              var mailboxInfo = wrapper?.MailboxInfoObject;
              if (mailboxInfo != null)
              {
                mailboxInfo.PropertyChanged += this.MailboxInfo_PropertyChanged;
              }
              if (this._currentMailboxInfo != null)
              {
                this._currentMailboxInfo.PropertyChanged -= this.MailboxInfo_PropertyChanged;
              }
              this._currentMailboxInfo = mailboxInfo;
            }
            break;
          case SelectedFileItemPropertyName:
            {
              if (this.SelectedFileItem == null)
              {
                // Setting SelectedFileItem back to null below re-enters this handler, which stops
                // at this return.
                return;
              }

              var fileWrapper = this.SelectedFileItem;
              if (fileWrapper != null)
              {
                // A click adds one count with wrap-around. In Multiple mode 9 becomes 0 and
                // removes the file; in Single mode 1 becomes 0.
                this.IncrementSelectionCounter(1, fileWrapper, true);
              }

              // Clearing the value lets a repeated click on the same file raise a change again.
              this.SelectedFileItem = null;
            }
            break;
          case FileSelectionModePropertyName:
            {
              foreach (var wrappedFile in this.FolderContent)
              {
                // A step of 0 with modulo maps each counter into the new mode's range. A counter
                // of 3 switched to Single becomes 3 % 2 = 1, and its list entries are trimmed to
                // one. Only files in FolderContent are visited.
                this.IncrementSelectionCounter(0, wrappedFile, true);
              }
            }
            break;
          case CurrentPathInAddressBarPropertyName:
            {
              // Check if path changed
              if (!this.CurrentPathHasChanged)
              {
                // The flag is compared with the backup only while it is still false; once it is
                // true, later edits keep it true.
                this.CurrentPathHasChanged = !string.Equals(this.CurrentPathInAddressBar, this._currentPathInAddressBarBackup, StringComparison.OrdinalIgnoreCase);
              }

              // Skipped while popup stepping sets the suppression flag, so that the list being
              // stepped through is not replaced.
              if (this.CurrentPathHasChanged && !this._dontChangeFilteredDirectories)
              {
                this.StartSearchForPath(this.CurrentPathInAddressBar);
                this.UpdateFilteredDirectories();
              }

              this.CalculateShowPopup();
            }
            break;
          case SelectedPopupItemPropertyName:
            {
              if (this.SelectedPopupItem == null || this._dontChangeFilteredDirectories)
              {
                return;
              }

              // Picking the directory that is already selected only restores the address bar; any
              // other pick navigates to it.
              if (this.SelectedItem == this.SelectedPopupItem)
              {
                this.CancelUserInputCommand.Execute(null);
              }
              else
              {
                this.SelectedItem = this.SelectedPopupItem;
              }
            }
            break;
          case ShowPopupPropertyName:
            {
              // Every change of popup visibility drops the popup highlight. The resulting null
              // value hits the early return in the SelectedPopupItem case.
              this.SelectedPopupItem = null;
            }
            break;
          default:
            {
              break;
            }
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    void MailboxInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        if (e.PropertyName == nameof(LantavoMailboxInfo.Status))
        {
          // Refresh the current selected item, when the mailbox status changes from refreshing to not refreshing
          if (this._currentMailboxInfo != null && !this._currentMailboxInfo.Status.HasFlag(LantavoMailboxStatus.Refreshing))
          {
            // Reloads the selected item. The handler is attached only to the info of the current
            // mailbox selection, so it follows that mailbox's status.
            this.SelectedItem.Update();
          }
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void DirectoryWrapperWorkerToSetPath_FindPathFinished(object sender, LantavoFindPathFinishedEventArgs e)
    {
      try
      {
        // A directory result becomes the new selection. A file result gets one count, capped
        // rather than wrapped, is kept through the close, and closes the stored window if there is
        // one.
        if (e.IsDirectory)
        {
          LantavoDispatcherHelper.RunNormalPriorityAsync(
            () =>
            {
              this.WorkerIsBusy = false;
              this.SelectedItem = e.DirectoryWrapper;
            });
        }
        else
        {
          LantavoDispatcherHelper.RunNormalPriorityAsync(
            () =>
            {
              this.WorkerIsBusy = false;
              this.IncrementSelectionCounter(1, e.FileWrapper, false);
              // Keeps WindowClosedCommand from discarding the selection just made.
              this._clearSelectedFiles = false;
              if (this._currentWindow != null)
              {
                this._currentWindow.Close();
                this._currentWindow = null;
              }
            });
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void DirectoryWrapperWorkerToSetPath_FindPathCanceled(object sender, LantavoFindPathCanceledEventArgs e)
    {
      try
      {
        // Only PathNotFound shows an error box. Every cancellation clears WorkerIsBusy.
        if (e.Reason == LantavoFindPathCancellationReason.PathNotFound)
        {
          string messageText = string.Format(CultureInfo.InvariantCulture, "Can't find path: {0}", e.Path);
          LantavoDispatcherHelper.RunNormalPriorityAsync(() => MessageBox.Show(messageText, "", MessageBoxButton.OK, MessageBoxImage.Error));
        }

        LantavoDispatcherHelper.RunNormalPriorityAsync(() => this.WorkerIsBusy = false);
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void DirectoryWrapperWorker_FindPathFinished(object sender, LantavoFindPathFinishedEventArgs e)
    {
      try
      {
        // Directories is refilled on the dispatcher, while Update on the found wrapper runs on the
        // thread that raised the event.
        LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
        {
          lock (this._directoriesLock)
          {
            this.Directories.ClearAndAdd(e.DirectoryWrapper.Directories);
          }
        });

        e.DirectoryWrapper.Update();
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void DirectoryWrapperWorker_FindPathCanceled(object sender, LantavoFindPathCanceledEventArgs e)
    {
      try
      {
        // A cancelled suggestion search empties the suggestion source.
        LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
        {
          lock (this._directoriesLock)
          {
            this.Directories.Clear();
          }
        });
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    void USBEventArrived_Creation(object sender, EventArrivedEventArgs e)
    {
      try
      {
        // ManagementEventWatcher raises EventArrived on a background thread.
        // UpdateRootDirectoriesOfTheFileSystem queues its collection changes to the dispatcher for
        // that reason.
        this.UpdateRootDirectoriesOfTheFileSystem();
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    void USBEventArrived_Deletion(object sender, EventArrivedEventArgs e)
    {
      try
      {
        this.UpdateRootDirectoriesOfTheFileSystem();
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    void DeviceModification_EventArrived(object sender, EventArrivedEventArgs e)
    {
      try
      {
        this.UpdateRootDirectoriesOfTheFileSystem();
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    #endregion

    #region Methods

    private void RefreshMailboxes()
    {
      // Nothing is refreshed while switching mailboxes is disallowed, so both Mailboxes and the
      // mailbox root node keep their contents.
      if (this.AllowToSwitchMailbox)
      {
        this.Mailboxes.ClearAndAdd(this._mailboxController.AvailableMailboxes.Where(this.MailboxPossible));
        this.UpdateMailboxes();
      }
    }

    /// <summary>
    /// Invoked whenever the application is deactivated
    /// </summary>
    private void HandleMessageObject(LantavoApplicationDeactivatedMessageObject messageObject)
    {
      this._applicationIsActive = false;

      // Deactivation hides the popup through the recalculation.
      this.CalculateShowPopup();
    }

    /// <summary>
    /// Invoked whenever the application is activated
    /// </summary>
    private void HandleMessageObject(LantavoApplicationActivatedMessageObject messageObject)
    {
      this._applicationIsActive = true;

      this.CalculateShowPopup();
    }

    private void NavigationHistoryAddItem(ILantavoDirectoryWrapper directoryWrapper)
    {
      // The flag is read now, not when the queued work runs, so the history commands can suppress
      // the insert by clearing the flag around their SelectedItem assignment.
      if (this._addItemToNavigationHistory)
      {
        LantavoDispatcherHelper.RunNormalPriorityAsync(
          () =>
          {
            // move back to the current position
            for (int i = 0; i < this._currentNavigationHistoryIndex; i++)
            {
              // Drops the newer entries ahead of the current position. From [C, B, A] at index 1,
              // C is removed; inserting the new item D then gives [D, B, A] at index 0.
              this.NavigationHistory.RemoveAt(0);
            }

            this._currentNavigationHistoryIndex = 0;

            // store the current position
            this.NavigationHistory.Insert(0, directoryWrapper);

            this.CalculateNavigateToNextLocationCommandEnabled();
            this.CalculateNavigateToPreviousLocationCommandEnabled();
          });
      }
    }

    private void StartDirectoryWrapperWorkerToSetPath(ILantavoDirectoryWrapper root, string path)
    {
      if (this._directoryWrapperWorkerToSetPath != null)
      {
        // Unsubscribing before CancelWork keeps any event the old worker raises afterwards from
        // reaching this object.
        this._directoryWrapperWorkerToSetPath.FindPathCanceled -= this.DirectoryWrapperWorkerToSetPath_FindPathCanceled;
        this._directoryWrapperWorkerToSetPath.FindPathFinished -= this.DirectoryWrapperWorkerToSetPath_FindPathFinished;
        this._directoryWrapperWorkerToSetPath.CancelWork();
      }

      try
      {
        // The navigation worker receives a path ending in a separator, so C:\Data becomes
        // C:\Data\.
        if (!path.EndsWith(Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase))
        {
          path += Path.DirectorySeparatorChar;
        }

        // Constructor failures leave the field null and are only traced. ArgumentNullException has
        // to be caught before ArgumentException, because it derives from it.
        this._directoryWrapperWorkerToSetPath = new LantavoDirectoryWrapperWorker(root, path);
      }
      catch (ArgumentNullException)
      {
        this._directoryWrapperWorkerToSetPath = null;
        LantavoTracer.TraceInfo("Couldn't start LantavoDirectoryWrapperWorker, because the parameter \"root\" is null.");
      }
      catch (ArgumentException)
      {
        this._directoryWrapperWorkerToSetPath = null;
        LantavoTracer.TraceInfo("Couldn't start LantavoDirectoryWrapperWorker, because the parameter \"path\" contains one or more of the invalid characters defined in Path.GetInvalidPathChars().-or- String.Empty was passed to path.");
      }

      if (this._directoryWrapperWorkerToSetPath != null)
      {
        this._directoryWrapperWorkerToSetPath.FindPathCanceled += this.DirectoryWrapperWorkerToSetPath_FindPathCanceled;
        this._directoryWrapperWorkerToSetPath.FindPathFinished += this.DirectoryWrapperWorkerToSetPath_FindPathFinished;

        // Busy is queued on the dispatcher before the work starts; the FindPath handlers of this
        // worker clear it again.
        LantavoDispatcherHelper.RunNormalPriorityAsync(
          () =>
          {
            this.WorkerIsBusy = true;
          });

        this._directoryWrapperWorkerToSetPath.StartWork();
      }
    }

    private void StartDirectoryWrapperWorker(ILantavoDirectoryWrapper root, string path)
    {
      if (this._directoryWrapperWorker != null)
      {
        this._directoryWrapperWorker.FindPathCanceled -= this.DirectoryWrapperWorker_FindPathCanceled;
        this._directoryWrapperWorker.FindPathFinished -= this.DirectoryWrapperWorker_FindPathFinished;
        this._directoryWrapperWorker.CancelWork();
      }

      try
      {
        // Unlike the navigation worker, this one receives the path exactly as typed, with no
        // separator appended.
        this._directoryWrapperWorker = new LantavoDirectoryWrapperWorker(root, path);
      }
      catch (ArgumentNullException)
      {
        this._directoryWrapperWorker = null;
        LantavoTracer.TraceInfo("Couldn't start LantavoDirectoryWrapperWorker, because the parameter \"root\" is null.");
      }
      catch (ArgumentException)
      {
        this._directoryWrapperWorker = null;
        LantavoTracer.TraceInfo("Couldn't start LantavoDirectoryWrapperWorker, because the parameter \"path\" contains one or more of the invalid characters defined in Path.GetInvalidPathChars().-or- String.Empty was passed to path.");
      }

      if (this._directoryWrapperWorker != null)
      {
        this._directoryWrapperWorker.FindPathCanceled += this.DirectoryWrapperWorker_FindPathCanceled;
        this._directoryWrapperWorker.FindPathFinished += this.DirectoryWrapperWorker_FindPathFinished;

        this._directoryWrapperWorker.StartWork();
      }
    }

    private void StartSearchForPath(string path)
    {
      if (!string.IsNullOrWhiteSpace(path))
      {
        try
        {
          // A path without a directory part offers the top level. That is the mailbox root node
          // itself, the drive entries of the file system root without the known folders, and the
          // network computers.
          if (string.IsNullOrWhiteSpace(LantavoPath.GetDirectoryName(path)))
          {
            // Since Version 7.5: update RootNode order
            lock (this._directoriesLock)
            {
              var directories = new List<ILantavoDirectoryWrapper>
              {
                this._rootNodeForMailboxes
              };
              directories.AddRange(this._rootNodeForFileSystemRoot.Directories.Where(x => x is LantavoDriveInfoWrapper));
              directories.AddRange(this._rootNodeForNetwork.Directories);

              this.Directories.ClearAndAdd(directories);
            }
          }
          else if (path.StartsWith(@"\Mailbox", StringComparison.OrdinalIgnoreCase))
          {
            // Otherwise the prefix picks the worker's root: \Mailbox for mailboxes, \\ for network
            // paths, and anything else for the file system.
            this.StartDirectoryWrapperWorker(this._rootNodeForMailboxes, path);
          }
          else if (path.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase))
          {
            this.StartDirectoryWrapperWorker(this._rootNodeForNetwork, path);
          }
          else
          {
            this.StartDirectoryWrapperWorker(this._rootNodeForFileSystemRoot, path);
          }
        }
        catch (ArgumentNullException)
        {
          // Null, invalid or overlong paths empty the suggestion source instead of letting the
          // exception leave the property handler.
          lock (this._directoriesLock)
          {
            this.Directories.Clear();
          }
        }
        catch (ArgumentException)
        {
          lock (this._directoriesLock)
          {
            this.Directories.Clear();
          }
        }
        catch (PathTooLongException)
        {
          lock (this._directoriesLock)
          {
            this.Directories.Clear();
          }
        }
      }
      else
      {
        // An empty or blank path lists the individual mailboxes instead of their root node,
        // followed by the drives and the network computers.
        lock (this._directoriesLock)
        {
          // LANTAVO 7.5: update RootNode order
          var directories = new List<ILantavoDirectoryWrapper>();
          directories.AddRange(this._rootNodeForMailboxes.Directories);
          directories.AddRange(this._rootNodeForFileSystemRoot.Directories.Where(x => x is LantavoDriveInfoWrapper));
          directories.AddRange(this._rootNodeForNetwork.Directories);

          this.Directories.ClearAndAdd(directories);
        }
      }
    }

    private void UpdateFilteredDirectories()
    {
      lock (this._directoriesLock)
      {
        if (this.Directories != null)
        {
          // The filter is a deferred query, so it is evaluated when the queued action runs,
          // against the Directories contents and address-bar text at that moment. Matching is a
          // case-insensitive prefix test on FullName.
          var filteredDirectories = this.Directories.Where(x => x.FullName.StartsWith(this.CurrentPathInAddressBar, StringComparison.OrdinalIgnoreCase));
          LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
          {
            this.FilteredDirectories.ClearAndAdd(filteredDirectories);
          });
        }
        else
        {
          LantavoDispatcherHelper.RunNormalPriorityAsync(this.FilteredDirectories.Clear);
        }
      }
    }

    private static void SetParentsAsIsExpanded(ILantavoDirectoryWrapper wrapperObject)
    {
      if (wrapperObject != null)
      {
        // Recurses to the top first, so ancestors are expanded from the root down. A null Parent
        // ends the recursion.
        SetParentsAsIsExpanded(wrapperObject.Parent);
        wrapperObject.IsExpanded = true;
      }
    }

    /// <summary>
    /// Increments the SelectionCounter of a file wrapper object
    /// </summary>
    /// <param name="wrappedFile">The file wrapper object to be incremented.</param>
    private void IncrementSelectionCounter(int incrementStep, ILantavoFileWrapper wrappedFile, bool incrementUsingModulo)
    {
      // Computes the new counter, makes the selection list hold exactly that many entries for the
      // file, then stores the counter and recalculates AddSelectedFilesCommandEnabled.
      int oldSelectionCounter = wrappedFile.SelectionCounter;
      int newSelectionCounter = oldSelectionCounter;

      if (this.FileSelectionMode == LantavoFileSelectionMode.Single)
      {
        // Single mode keeps counters in 0..1 and always wraps, whatever incrementUsingModulo says.
        // The negative check maps a negative remainder such as (0 - 1) % 2 = -1 to 1.
        newSelectionCounter = (oldSelectionCounter + incrementStep) % 2;
        if (newSelectionCounter < 0)
        {
          newSelectionCounter += 2;
        }
      }
      else if (this.FileSelectionMode == LantavoFileSelectionMode.Multiple)
      {
        if (incrementUsingModulo)
        {
          // Multiple mode with modulo cycles through 0..9: 9 + 1 gives 0, which deselects the
          // file.
          newSelectionCounter = (oldSelectionCounter + incrementStep) % 10;
          if (newSelectionCounter < 0)
          {
            newSelectionCounter += 10;
          }
        }
        else
        {
          // Without modulo the counter is clamped to 0..9, so 9 + 1 stays 9 and -1 becomes 0.
          newSelectionCounter = Math.Max(Math.Min(oldSelectionCounter + incrementStep, 9), 0);
        }
      }
      else
      {
        // Any other mode leaves the counter unchanged after tracing.
        LantavoTracer.TraceThisCannotHappen("Unknown LantavoSelectionMode enum {0} - code has to be modified.", this.FileSelectionMode);
      }

      lock (this._fileSelectionLock)
      {
        // Raising a counter from 1 to 3 appends two more entries for the file.
        if (newSelectionCounter > oldSelectionCounter)
        {
          // Add file to file list many times
          for (int i = oldSelectionCounter; i < newSelectionCounter; i++)
          {
            this._selectedFileWrapperObjects.Add(wrappedFile);
          }
        }
        else if (newSelectionCounter == 0)
        {
          // Zero removes every entry equal to the file, whatever the old count was.
          this._selectedFileWrapperObjects.RemoveAll(x => x.Equals(wrappedFile));
        }
        else if (newSelectionCounter < oldSelectionCounter)
        {
          // Remove file wrapper from list
          var index = 0;
          // Lowering trims entries from the end until the count matches, so going from 5 to 1
          // removes the four last occurrences.
          while (this._selectedFileWrapperObjects.Count(x => x.Equals(wrappedFile)) > newSelectionCounter)
          {
            index = this._selectedFileWrapperObjects.LastIndexOf(wrappedFile);
            this._selectedFileWrapperObjects.RemoveAt(index);
          }
        }
      }

      wrappedFile.SelectionCounter = newSelectionCounter;

      this.CalculateAddSelectedFilesCommandEnabled();
    }

    private void TrySetNewPath()
    {
      // The whole lookup runs on a thread pool task. The worker start queues WorkerIsBusy on the
      // dispatcher.
      Task.Run(
        () =>
        {
          string textboxPath = this.CurrentPathInAddressBar;
          if (textboxPath.StartsWith(@"\Mailbox", StringComparison.OrdinalIgnoreCase))
          {
            this.StartDirectoryWrapperWorkerToSetPath(this._rootNodeForMailboxes, textboxPath);
          }
          else if (textboxPath.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase))
          {
            // First item after separator is network server
            var splittedPath = textboxPath.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            // For \\server\share\dir the split gives server, share and dir, and the server name is
            // registered as a user entry before navigating. A path with no parts, or with a part
            // containing an invalid character, starts nothing.
            var invalidPathChars = Path.GetInvalidPathChars();
            var containsInvalidChars = splittedPath.Any(x => invalidPathChars.Any(y => x.Contains(y)));

            // Path needs at least the network server
            if (splittedPath.Length >= 1 && !containsInvalidChars)
            {
              // Is the network server known?
              this.AddUpdateNetworkComputer(splittedPath[0], false, true);

              // Try to navigate to the requested path
              this.StartDirectoryWrapperWorkerToSetPath(this._rootNodeForNetwork, textboxPath);
            }
          }
          else
          {
            this.StartDirectoryWrapperWorkerToSetPath(this._rootNodeForFileSystemRoot, textboxPath);
          }
        });
    }

    /// <summary>
    /// Adds/Updates the network wrapper, or updates an existing one.
    /// </summary>
    /// <param name="hostName"></param>
    /// <param name="selectItem"></param>
    /// <param name="isUserEntry"></param>
    private void AddUpdateNetworkComputer(string hostName, bool selectItem, bool isUserEntry)
    {
      // Queued through the dispatcher helper and locked on the network root node, because
      // discovery calls this from thread pool tasks.
      LantavoDispatcherHelper.RunPriorityAsync(false, true,
        () =>
        {
          lock (this._rootNodeForNetwork)
          {
            // A temporary wrapper is built first so that CompareWith can find its place among the
            // existing computers.
            var networkWrapper = new LantavoNetworkComputerWrapper(hostName, this._regexesForExcludedFileExtensions, this._regexesForLinks, this._rootNodeForNetwork, this, isUserEntry, false);

            // Try to find the insert position and check if the network wrapper already exists, for inserting or updating...
            var existingNetworkWrapper = this._rootNodeForNetwork.Directories.FirstOrDefault(x => x.CompareWith(networkWrapper) >= 0);
            // The list is kept in CompareWith order. The first entry comparing >= 0 is either the
            // same computer (0), which is updated in place, or the entry the new one goes before
            // (> 0). No such entry means the new computer is appended.
            if (existingNetworkWrapper == null)
            {
              // Add new network computer
              this._rootNodeForNetwork.Directories.Add(networkWrapper);
            }
            else if (existingNetworkWrapper.CompareWith(networkWrapper) > 0)
            {
              // Insert new network computer
              var index = this._rootNodeForNetwork.Directories.IndexOf(existingNetworkWrapper);
              this._rootNodeForNetwork.Directories.Insert(index, networkWrapper);
            }
            else
            {
              // Update existing network computer
              try
              {
                existingNetworkWrapper.UpdatePartialDataFrom(networkWrapper);
                LantavoTracer.TraceInfo("Updated network shared directory (Path: {0}).", existingNetworkWrapper.FullName);
              }
              catch (ArgumentException e)
              {
                LantavoTracer.TraceException(e);
              }
              finally
              {
                // Network wrapper is no longer needed
                networkWrapper.Dispose();
                // After an update, the disposed temporary is replaced by the existing wrapper, so
                // selectItem acts on the entry that is actually in the list.
                networkWrapper = existingNetworkWrapper as LantavoNetworkComputerWrapper;
              }
            }

            if (selectItem)
            {
              networkWrapper.IsSelected = true;
            }
          }
        });
    }

    private static List<DriveInfo> GetAllReadyDevices()
    {
      // Drives that are not ready are left out. GetDrives can throw IOException or
      // UnauthorizedAccessException, which the callers catch.
      return DriveInfo.GetDrives()
        .Where(x => x.IsReady)
        .ToList();
    }

    private void UpdateRootDirectoriesOfTheFileSystem()
    {
      try
      {
        // Locks the file system root while comparing. The list changes themselves are queued to
        // the dispatcher.
        lock (this._rootNodeForFileSystemRoot)
        {
          var allDrives = GetAllReadyDevices();

          // Remove deprecated drives
          var existingDrives = this._rootNodeForFileSystemRoot.Directories.Where(x => x is LantavoDriveInfoWrapper).Select(x => (LantavoDriveInfoWrapper)x).ToList();
          foreach (var oldDrive in existingDrives.ToList())
          {
            // Drive names are matched ignoring case. Drives still present are removed from
            // allDrives, leaving only new drives for the insert step.
            var matchingNewDrive = allDrives.FirstOrDefault(x => x.Name.Equals(oldDrive.DriveInfo.Name, StringComparison.OrdinalIgnoreCase));
            if (matchingNewDrive == null)
            {
              // Drive doesn't exist anymore.
              LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
              {
                this._rootNodeForFileSystemRoot.Directories.Remove(oldDrive);
                oldDrive.Dispose();
                LantavoTracer.TraceInfo("Removed drive {0} from the file system node.", oldDrive.Name);
              });
            }
            else
            {
              // Ignore new drive
              allDrives.Remove(matchingNewDrive);
            }
          }

          // Insert each drive into the list
          var index = 0;
          existingDrives = this._rootNodeForFileSystemRoot.Directories.Where(x => x is LantavoDriveInfoWrapper).Select(x => (LantavoDriveInfoWrapper)x).ToList();
          foreach (var drive in allDrives)
          {
            // A new drive goes before the first existing drive whose name sorts after it
            // ordinally. With C:\ and E:\ present, D:\ goes before E:\, while F:\ finds none and
            // is appended.
            var nextDrive = existingDrives.FirstOrDefault(x => string.Compare(x.DriveInfo.Name, drive.Name, StringComparison.Ordinal) > 0);
            var newDriveinfoWrapper = new LantavoDriveInfoWrapper(drive, this._regexesForExcludedFileExtensions, this._regexesForLinks, this._rootNodeForFileSystemRoot, this, false);
            if (nextDrive == null)
            {
              // Last drive in list
              LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
              {
                this._rootNodeForFileSystemRoot.Directories.Add(newDriveinfoWrapper);
                LantavoTracer.TraceInfo("Added drive {0} to the file system node.", newDriveinfoWrapper.Name);
              });
            }
            else
            {
              // Insert drive before next drive
              index = this._rootNodeForFileSystemRoot.Directories.IndexOf(nextDrive);
              LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
              {
                this._rootNodeForFileSystemRoot.Directories.Insert(index, newDriveinfoWrapper);
                LantavoTracer.TraceInfo("Inserted drive {0} to the file system node at position {1}.", newDriveinfoWrapper.Name, index);
              });
            }
          }
        }
      }
      catch (IOException e)
      {
        LantavoTracer.TraceException(e);
        LantavoTracer.TraceWarning("Can't update root directories, because an I/O error occurred during the GetDrives operation.");
      }
      catch (UnauthorizedAccessException e)
      {
        LantavoTracer.TraceException(e);
        LantavoTracer.TraceWarning("Can't update root directories, because an UnauthorizedAccessException occurred during the GetDrives operation.");
      }
    }

    /// <summary>
    /// Lets the user choose a zip file to save to.
    /// </summary>
    /// <param name="fileName">The proposed file name.</param>
    /// <returns>A <see cref="ILantavoFileInfo"/> instance of the file or null if the operation failed.</returns>
    private static ILantavoFileInfo SaveFileDialog(string fileName)
    {
      // Open save file dialog box
      SaveFileDialog dlg = new SaveFileDialog
      {
        // Set filter for file extension and default file extension
        AddExtension = true,
        FileName = fileName,
        ValidateNames = true,
        OverwritePrompt = true,
        CheckPathExists = true,
        DefaultExt = "zip"
      };

      try
      {
        // Setting Filter throws ArgumentException for a malformed filter string; that is swallowed
        // and the dialog opens without the filter.
        dlg.Filter = "Zip Files (*.ZIP)|*.zip";
      }
      catch (ArgumentException)
      {
      }

      dlg.RestoreDirectory = true;

      // Display save file dialog box
      bool? result = dlg.ShowDialog();

      ILantavoFileInfo file = null;
      try
      {
        // Only an OK result (true) creates the file info. A cancel (false) or no result (null)
        // returns null, as do the creation errors, which are traced.
        if (result == true)
        {
          file = new LantavoFileInfo(dlg.FileName);
        }
      }
      catch (ArgumentNullException e)
      {
        LantavoTracer.TraceExceptionMessageAndType(e, "Can't create file {0}.", dlg.FileName);
      }
      catch (LantavoAccessException e)
      {
        LantavoTracer.TraceExceptionMessageAndType(e, "Can't create file {0}.", dlg.FileName);
      }
      catch (LantavoPathException e)
      {
        LantavoTracer.TraceExceptionMessageAndType(e, "Can't create file {0}.", dlg.FileName);
      }

      return file;
    }

    /// <summary>
    /// Clears current selection.
    /// </summary>
    private void ClearSelectedFiles()
    {
      // Resets the counter of each listed file before clearing the list. Files are listed once per
      // count, so a file may be reset more than once.
      lock (this._fileSelectionLock)
      {
        foreach (var wrapper in this._selectedFileWrapperObjects)
        {
          wrapper.SelectionCounter = 0;
        }

        this._selectedFileWrapperObjects.Clear();
      }
    }

    /// <summary>
    /// Updates the <see cref="_rootNodeForMailboxes"/>.
    /// </summary>
    private void UpdateMailboxes()
    {
      if (this._rootNodeForMailboxes != null)
      {
        // Wraps each Mailboxes entry and merges the wrappers into the root node's directories
        // using LantavoDirectoryWrapperEqualityComparer.
        lock (this._rootNodeForMailboxes)
        {
          var items = this.Mailboxes.Select(x => new LantavoMailboxWrapper(this._mailboxController, x, this._regexesForExcludedFileExtensions, this._regexesForLinks, this._rootNodeForMailboxes, false));
          this._rootNodeForMailboxes.Directories.UpdateCollectionFrom(items, new LantavoDirectoryWrapperEqualityComparer());
          LantavoTracer.TraceInfo("Updated mailbox wrapper collection.");
        }
      }
    }

    /// <summary>
    /// Checks if mailbox access is allowed with the current authentication.
    /// </summary>
    /// <param name="item">The mailbox to be checked.</param>
    /// <returns>True if mailbox access is allowed, otherwise false.</returns>
    private bool MailboxPossible(LantavoMailboxInfo item)
    {
      // Files can only be added from readable mailboxes
      return item.AllowedByAuthentication(this._authenticationProvider.Authentication) && item.CanBeRead;
    }

    /// <summary>
    /// Initializes the TreeView and its root nodes.
    /// </summary>
    private void Initialize()
    {
      // Runs before the root nodes exist, so it only refills Mailboxes. UpdateMailboxes skips the
      // null root node and is called again further down.
      this.RefreshMailboxes();

      // Each ';'-separated mask becomes an anchored upper-case regex. For '*.tmp', escaping gives
      // \*\.tmp, the escaped * becomes .*, and the result is ^.*\.TMP$. No IgnoreCase option is
      // set, so the pattern's letters match only upper-case text.
      this._regexesForExcludedFileExtensions = this._settingController.Setting.FileFormatSetting.ExcludedFileExtensions.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(x =>
        new Regex("^" + Regex.Escape(x).Replace("\\?", ".").Replace("\\*", ".*").ToUpperInvariant() + "$"));

      // Link detection uses the same conversion on the link mask, giving ^.*\.LNK$.
      this._regexesForLinks = new List<Regex>
        {
          new Regex("^" + Regex.Escape("*.lnk").Replace("\\?", ".").Replace("\\*", ".*").ToUpperInvariant() + "$")
        };

      // Create root nodes.
      {
        // Each root node uses the same hand-off: the local is set to null once the field owns the
        // node, so the finally block disposes only a node that was never stored.
        LantavoRootNodeForFavorites rootNodeForFavorites = null;
        try
        {
          rootNodeForFavorites = new LantavoRootNodeForFavorites(
                                    LantavoKnownFolders.GetLocalizedDisplayName(LantavoKnownFolder.Favorites),
                                    this._regexesForExcludedFileExtensions, this._regexesForLinks, null, true);
          this._rootNodeForFavorites = rootNodeForFavorites;
          rootNodeForFavorites = null;
        }
        finally
        {
          rootNodeForFavorites?.Dispose();
        }
      }

      {
        LantavoRootNodeForFileSystemRoot rootNodeForFileSystemRoot = null;
        try
        {
          rootNodeForFileSystemRoot = new LantavoRootNodeForFileSystemRoot(
          LantavoKnownFolders.GetLocalizedDisplayName(LantavoKnownFolder.ComputerFolder),
          this._regexesForExcludedFileExtensions, this._regexesForLinks, null, true);
          this._rootNodeForFileSystemRoot = rootNodeForFileSystemRoot;
          rootNodeForFileSystemRoot = null;
        }
        finally
        {
          rootNodeForFileSystemRoot?.Dispose();
        }
      }

      {
        LantavoRootNodeForNetworkComputers rootNodeForNetwork = null;
        try
        {
          rootNodeForNetwork = new LantavoRootNodeForNetworkComputers(
            LantavoKnownFolders.GetLocalizedDisplayName(LantavoKnownFolder.NetworkFolder),
            this._regexesForExcludedFileExtensions,
            this._regexesForLinks,
            null,
            this.UpdateLocalNetworkComputers, true);
          this._rootNodeForNetwork = rootNodeForNetwork;
          rootNodeForNetwork = null;
        }
        finally
        {
          rootNodeForNetwork?.Dispose();
        }
      }

      {
        LantavoRootNodeForMailboxes rootNodeForMailboxes = null;
        try
        {
          rootNodeForMailboxes = new LantavoRootNodeForMailboxes(
            LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_Mailboxes"),
            this._regexesForExcludedFileExtensions,
            this._regexesForLinks,
            null, true);
          this._rootNodeForMailboxes = rootNodeForMailboxes;
          rootNodeForMailboxes = null;
        }
        finally
        {
          rootNodeForMailboxes?.Dispose();
        }
      }

      LantavoTracer.TraceInfo("Starting TreeView root node initialization.");

      {
        // Mailboxes are always shown as root nodes (there will be at least 2)
        try
        {
          this.UpdateMailboxes();
          // RootNodes gets the mailboxes first, then favorites when a directory link exists, then
          // the file system, then the network. A failure in one block is traced and skips only
          // that node.
          this.RootNodes.Add(this._rootNodeForMailboxes);
        }
        catch (Exception x)
        {
          LantavoTracer.TraceException(x);
        }
      }

      {
        // Favorites are only shown if there are any ".lnk" items to display
        try
        {
          // The favorites node is added only when AddLinksToFavorites created at least one
          // directory link.
          if (this.AddLinksToFavorites())
          {
            this.RootNodes.Add(this._rootNodeForFavorites);
          }
        }
        catch (Exception x)
        {
          LantavoTracer.TraceException(x);
        }
      }

      {
        // File system is always shown as root node (there will be at least one drive)
        try
        {
          this.InitializeFileSystemRoot();
          this.RootNodes.Add(this._rootNodeForFileSystemRoot);
        }
        catch (Exception x)
        {
          LantavoTracer.TraceException(x);
        }
      }

      {
        // Network devices are only found, if the local computer is in a domain/network with public share directories.
        try
        {
          // Discovery runs on a task, so the network node is added at once and filled as computers
          // are found.
          this.UpdateLocalNetworkComputers();
          this.RootNodes.Add(this._rootNodeForNetwork);
        }
        catch (Exception x)
        {
          LantavoTracer.TraceException(x);
        }
      }

      LantavoTracer.TraceInfo("Finished TreeView root node initialization.");
    }

    /// <summary>
    /// Initializes "This computer" file system root directory.
    /// </summary>
    private void InitializeFileSystemRoot()
    {
      // The known folders are added synchronously in this order, before any drive. Downloads gets
      // its name from localization instead of the known-folder name.
      this.AddDirectoryToFileSystemRoot(LantavoKnownFolder.Desktop);
      this.AddDirectoryToFileSystemRoot(LantavoKnownFolder.Documents);
      this.AddDirectoryToFileSystemRoot(LantavoKnownFolder.Downloads, LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_Downloads"));
      this.AddDirectoryToFileSystemRoot(LantavoKnownFolder.Pictures);
      this.AddDirectoryToFileSystemRoot(LantavoKnownFolder.Videos);
      this.AddDirectoryToFileSystemRoot(LantavoKnownFolder.Remote);

      try
      {
        // Initialize this instances _queryCreation
        var queryCreation = new WqlEventQuery()
        {
          EventClassName = "__InstanceCreationEvent",
          WithinInterval = TimeSpan.FromSeconds(2),
          Condition = "TargetInstance ISA 'Win32_DiskDriveToDiskPartition'"
        };
        // Creation and deletion of Win32_DiskDriveToDiskPartition instances are polled every 2
        // seconds, so adding or removing a partitioned disk rebuilds the drive list. Each watcher
        // is started right after it is subscribed.
        this._queryCreation = queryCreation;

        // Initialize this instances _managementEventWatcherCreation
        this._managementEventWatcherCreation = new ManagementEventWatcher(this._queryCreation);
        this._managementEventWatcherCreation.EventArrived += USBEventArrived_Creation;
        this._managementEventWatcherCreation.Start();

        // Initialize this instances _queryDeletion
        var queryDeletion = new WqlEventQuery()
        {
          EventClassName = "__InstanceDeletionEvent",
          WithinInterval = TimeSpan.FromSeconds(2),
          Condition = "TargetInstance ISA 'Win32_DiskDriveToDiskPartition'  "
        };
        this._queryDeletion = queryDeletion;

        // Initialize this instances _managementEventWatcherDeletion
        this._managementEventWatcherDeletion = new ManagementEventWatcher(this._queryDeletion);
        this._managementEventWatcherDeletion.EventArrived += USBEventArrived_Deletion;
        this._managementEventWatcherDeletion.Start();

        // Initialize this instances _queryDeviceModification
        var queryDriveModification = new WqlEventQuery()
        {
          EventClassName = "__InstanceModificationEvent",
          WithinInterval = TimeSpan.FromSeconds(2),
          Condition = "TargetInstance ISA 'Win32_LogicalDisk' and TargetInstance.DriveType = 5"
        };
        // Modification events for logical disks with DriveType 5 use the same 2-second polling.
        this._queryDriveModification = queryDriveModification;

        // Initialize this instances _managementEventWatcherModification
        this._managementEventWatcherModification = new ManagementEventWatcher(this._queryDriveModification);
        this._managementEventWatcherModification.EventArrived += this.DeviceModification_EventArrived;
        this._managementEventWatcherModification.Start();
      }
      catch (InvalidCastException icASTE)
      {
        // An InvalidCastException here is traced as information, and any other failure is traced
        // as an exception. In both cases the picker runs without drive watching.
        LantavoTracer.TraceInfo(icASTE.Message);
        LantavoTracer.TraceInfo("Can't detect WMI \"__InstanceCreationEvent \", \"__InstanceDeletionEvent\" and \"__InstanceModificationEvent\" events do to an internal .Net error.");
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }

      // Ready drives are read on a task and appended on the dispatcher, in the order GetDrives
      // returns them and after the known folders.
      Task.Run(
        () =>
        {
          try
          {
            var allDrives = GetAllReadyDevices();

            LantavoDispatcherHelper.RunNormalPriorityAsync(
            () =>
            {
              foreach (var drive in allDrives)
              {
                this.AddDriveToFileSystemRoot(drive);
              }
            });
          }
          catch (IOException e)
          {
            LantavoTracer.TraceException(e);
            LantavoTracer.TraceWarning("Can't initialize root directories, because an I/O error occurred during the GetDrives operation.");
          }
          catch (UnauthorizedAccessException e)
          {
            LantavoTracer.TraceException(e);
            LantavoTracer.TraceWarning("Can't initialize root directories, because an UnauthorizedAccessException occurred during the GetDrives operation.");
          }
        });

      LantavoTracer.TraceInfo("Finished initializing the file system root node.");
    }

    /// <summary>
    /// Adds link wrappers to the "Favorites" node.
    /// </summary>
    /// <returns>True if one or more favorite wrappers were created, otherwise false.</returns>
    private bool AddLinksToFavorites()
    {
      var created = false;

      try
      {
        var path = LantavoKnownFolders.GetPath(LantavoKnownFolder.Links);
        if (!string.IsNullOrWhiteSpace(path))
        {
          var di = new DirectoryInfo(path);
          if (di.Exists)
          {
            try
            {
              foreach (var linkFile in di.GetFiles("*.lnk"))
              {
                // The |= keeps trying every .lnk file after the first success.
                created |= this.TryAddLinkWrapper(linkFile);
              }

              if (created)
              {
                LantavoTracer.TraceInfo("Added {0} link items to the favorites node.", this._rootNodeForFavorites.Directories.Count);
              }
              else
              {
                LantavoTracer.TraceInfo("No link items found at {0}.", path);
              }
            }
            catch (IOException e)
            {
              LantavoTracer.TraceError("Cannot enumerate files at {0}. Exception: {1}", path, e.Message);
            }
          }
          else
          {
            LantavoTracer.TraceWarning("The path {0} to the windows links does not exist.", path);
          }
        }
        else
        {
          LantavoTracer.TraceWarning("The path to the windows links is invalid (Value: \"{0}\".", path);
        }
      }
      catch (ExternalException ex)
      {
        LantavoTracer.TraceException(ex);
      }

      return created;
    }

    /// <summary>
    /// Try to create a new link wrapper item from a given file.
    /// All '.lnk' items are candidates, but can turn out to be no directory links.
    /// </summary>
    /// <param name="link">The file to parse.</param>
    /// <returns>True if this link is a directory link and has been added, otherwise false.</returns>
    private bool TryAddLinkWrapper(FileInfo link)
    {
      var added = false;

      LantavoLinkWrapper linkWrapper = null;
      try
      {
        // Wrappers for links that do not point to a directory are disposed in finally; added ones
        // are owned by the favorites node.
        linkWrapper = new LantavoLinkWrapper(link, true, this._regexesForExcludedFileExtensions, this._regexesForLinks, this._rootNodeForFavorites, this, false);

        if (linkWrapper.IsDirectoryLink)
        {
          lock (this._rootNodeForFavorites)
          {
            this._rootNodeForFavorites.Directories.Add(linkWrapper);
          }

          added = true;
          linkWrapper = null;
        }
      }
      finally
      {
        linkWrapper?.Dispose();
      }

      return added;
    }

    /// <summary>
    /// Adds a wrapper object to a directory wrapper object collection.
    /// </summary>
    /// <param name="knownFolder">The enum value representing the global path.</param>
    /// <param name="collection">The collection where the wrapper object should be added.</param>
    private void AddDirectoryTo(LantavoKnownFolder knownFolder, ObservableCollection<ILantavoDirectoryWrapper> collection, string localizedDisplayName)
    {
      if (collection == null)
      {
        throw new ArgumentNullException(nameof(collection));
      }

      try
      {
        var path = LantavoKnownFolders.GetPath(knownFolder);
        if (!string.IsNullOrWhiteSpace(path))
        {
          try
          {
            var di = new DirectoryInfo(path);
            if (di.Exists)
            {
              try
              {
                // A supplied localizedDisplayName overrides the known folder's own localized name.
                // These wrappers get a null parent.
                collection.Add(new LantavoDirectoryInfoWrapper(di, false, this._regexesForExcludedFileExtensions, this._regexesForLinks, null, true, localizedDisplayName ?? LantavoKnownFolders.GetLocalizedDisplayName(knownFolder), this, false));
                LantavoTracer.TraceInfo("Added {0} to the file system node", knownFolder);
              }
              catch (ArgumentException)
              {
                LantavoTracer.TraceWarning("The path to the {0} is invalid (Value: \"{1}\").", knownFolder, path);
              }
              catch (SecurityException)
              {
                LantavoTracer.TraceWarning("The caller does not have the required permission to access the {0} known folder (Value: \"{1}\").", knownFolder, path);
              }
              catch (PathTooLongException)
              {
                LantavoTracer.TraceWarning("The path to the {0} known folder is to long (Value: \"{1}\").", knownFolder, path);
              }
            }
            else
            {
              LantavoTracer.TraceWarning("The directory to the {0} known folder doesn't exist (Value: \"{1}\").", knownFolder, path);
            }
          }
          catch (ArgumentException)
          {
            LantavoTracer.TraceWarning("The path to the {0} is invalid (Value: \"{1}\").", knownFolder, path);
          }
          catch (SecurityException)
          {
            LantavoTracer.TraceWarning("The caller does not have the required permission to access the {0} known folder (Value: \"{1}\").", knownFolder, path);
          }
          catch (PathTooLongException)
          {
            LantavoTracer.TraceWarning("The path to the {0} known folder is to long (Value: \"{1}\").", knownFolder, path);
          }
        }
        else
        {
          LantavoTracer.TraceWarning("The path to the known folder {0} is invalid (Value: \"{1}\".", knownFolder, path);
        }
      }
      catch (ExternalException ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Adds "This computers" directory to the file system root node.
    /// </summary>
    /// <param name="knownFolder"></param>
    /// <param name="localizedDisplayName"></param>
    private void AddDirectoryToFileSystemRoot(LantavoKnownFolder knownFolder, string localizedDisplayName)
    {
      try
      {
        lock (this._rootNodeForFileSystemRoot)
        {
          // Locked because drives are added to the same collection from the dispatcher.
          this.AddDirectoryTo(knownFolder, this._rootNodeForFileSystemRoot.Directories, localizedDisplayName);
        }
      }
      catch (ArgumentNullException)
      {
        LantavoTracer.TraceInfo("Couldn't add {0} to the file system node, because the file system node collection is null.");
      }
    }

    /// <summary>
    /// Adds "This computers" directory to the file system root node.
    /// </summary>
    /// <param name="knownFolder"></param>
    private void AddDirectoryToFileSystemRoot(LantavoKnownFolder knownFolder)
      => this.AddDirectoryToFileSystemRoot(knownFolder, null);

    /// <summary>
    /// Adds "This computers" available devices to the file system root node.
    /// </summary>
    /// <param name="driveInfo"></param>
    private void AddDriveToFileSystemRoot(DriveInfo driveInfo)
    {
      if (driveInfo == null)
      {
        throw new ArgumentNullException(nameof(driveInfo));
      }

      LantavoDriveInfoWrapper dw = null;
      try
      {
        // The wrapper is disposed in finally unless the Add inside the lock succeeded.
        dw = new LantavoDriveInfoWrapper(driveInfo, this._regexesForExcludedFileExtensions, this._regexesForLinks, this._rootNodeForFileSystemRoot, this, false);
        lock (this._rootNodeForFileSystemRoot)
        {
          this._rootNodeForFileSystemRoot.Directories.Add(dw);
          dw = null;
        }

        LantavoTracer.TraceInfo("Added {0} drive to the file system node of the TreeView.", driveInfo.Name);
      }
      catch (PathTooLongException ptlx)
      {
        LantavoTracer.TraceException(ptlx);
        LantavoTracer.TraceWarning("Can't add drive to the file system node of the TreeView, because its path is too long (Path: {0})", driveInfo.Name);
      }
      catch (SecurityException secex)
      {
        LantavoTracer.TraceException(secex);
        LantavoTracer.TraceWarning("Can't add drive to the file system node of the TreeView, because the caller does not have the required permission (Path: {0})", driveInfo.Name);
      }
      finally
      {
        dw?.Dispose();
      }
    }

    /// <summary>
    /// Updates local network computer data.
    /// </summary>
    private void UpdateLocalNetworkComputers()
    {
      Task.Run(
        () =>
        {
          // With UseADNetworkSearch set, the WinNT: provider is walked two levels deep and each
          // child whose SchemaClassName is Computer is added. Otherwise native network discovery
          // is used, and a failed result is only traced.
          if (this._clientSettingController.UseADNetworkSearch)
          {
            global::System.DirectoryServices.DirectoryEntry root = null;
            try
            {
              root = new global::System.DirectoryServices.DirectoryEntry("WinNT:");

              foreach (var netEntry in root.Children)
              {
                foreach (global::System.DirectoryServices.DirectoryEntry ade in ((global::System.DirectoryServices.DirectoryEntry)netEntry).Children)
                {
                  if (ade.SchemaClassName == "Computer")
                  {
                    // Every computer found is added as a non-user entry without being selected.
                    this.AddUpdateNetworkComputer(ade.Name, false, false);
                  }
                }
              }
            }
            finally
            {
              root.Dispose();
            }
          }
          else
          {
            // Use network discovery of the client.
            try
            {
              // Make call to native network discovery API
              LantavoNetworkDiscoveryResult discoveryResult = LantavoNetworkDiscovery.GetNetworkComputers();
              if (discoveryResult.Error == LantavoNetworkDiscoveryError.None &&
                discoveryResult.Computers != null)
              {
                foreach (var computer in discoveryResult.Computers)
                {
                  this.AddUpdateNetworkComputer(computer.Name, false, false);
                }
              }
              else
              {
                // Log the error code
                LantavoTracer.TraceInfo("Network discovery of the file picker failed. Reason: {0}", discoveryResult.Error);
              }
            }
            catch (Exception ex)
            {
              LantavoTracer.TraceException(ex);
            }
          }
        }
      );
    }
    #endregion Methods

    #region IDisposable Support
    private bool _disposed;

    protected virtual void Dispose(bool disposing)
    {
      if (!this._disposed)
      {
        if (disposing)
        {
          if (this._managementEventWatcherCreation != null)
          {
            // Each watcher is stopped before its handler is removed and it is disposed.
            this._managementEventWatcherCreation.Stop();
            this._managementEventWatcherCreation.EventArrived -= USBEventArrived_Creation;
            this._managementEventWatcherCreation.Dispose();
            this._managementEventWatcherCreation = null;
          }

          if (this._managementEventWatcherDeletion != null)
          {
            this._managementEventWatcherDeletion.Stop();
            this._managementEventWatcherDeletion.EventArrived -= USBEventArrived_Deletion;
            this._managementEventWatcherDeletion.Dispose();
            this._managementEventWatcherDeletion = null;
          }

          if (this._managementEventWatcherModification != null)
          {
            this._managementEventWatcherModification.Stop();
            this._managementEventWatcherModification.EventArrived -= this.DeviceModification_EventArrived;
            this._managementEventWatcherModification.Dispose();
            this._managementEventWatcherModification = null;
          }

          WeakReferenceMessenger.Default.Unregister<LantavoApplicationDeactivatedMessageObject>(this);
          WeakReferenceMessenger.Default.Unregister<LantavoApplicationActivatedMessageObject>(this);

          this._currentWindow = null;

          // The view model owns the four root nodes created in Initialize and disposes them here.
          this._rootNodeForFavorites?.Dispose();
          this._rootNodeForFileSystemRoot?.Dispose();
          this._rootNodeForNetwork?.Dispose();
          this._rootNodeForMailboxes?.Dispose();

          if (this._currentMailboxInfo != null)
          {
            this._currentMailboxInfo.PropertyChanged -= this.MailboxInfo_PropertyChanged;
          }

          LantavoLocalization.StaticPropertyChanged -= Localization_StaticPropertyChanged;
        }

        // Set outside the disposing branch, so a second call does nothing.
        this._disposed = true;
      }
    }

    /// <summary>
    /// This code added to correctly implement the disposable pattern.
    /// </summary>
    public void Dispose()
    {
      // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion IDisposable Support

    #region ObservableRecipient Members
    public override void Cleanup()
    {
      base.Cleanup();
    }
    #endregion

    #region ClientSpecificMethods
    /// <summary>
    /// Resets the selections.
    /// </summary>
    public void ResetSelection()
    {
      // Public way to discard the selection and reset the counters of the listed files.
      this.ClearSelectedFiles();
    }

    /// <summary>
    /// Gets the <see cref="LantavoFileInfoBasic"/> objects, selected by the user.
    /// This method doesn't need to be called in the presenter thread.
    /// </summary>
    /// <returns>The selected files.</returns>
    public IReadOnlyList<ILantavoFileInfoBasic> ReceiveFileIdentifiers()
    {
      var selectedFiles = new List<ILantavoFileInfoBasic>();

      // Holds the selection lock while copying, so a concurrent selection change cannot alter the
      // list during enumeration. Each entry yields one result, so a file counted three times is
      // returned three times, in list order.
      lock (this._fileSelectionLock)
      {
        foreach (var wrappedFile in this._selectedFileWrapperObjects)
        {
          // A FileInfo is wrapped into a new LantavoFileInfo. An object that already implements
          // ILantavoFileInfoBasic, such as a sub file, is passed through. Anything else is only
          // traced.
          var originObject = wrappedFile.OriginalItem;
          if (originObject != null)
          {
            {
              // Handle wrapped FileInfo
              var fileInfo = originObject as FileInfo;
              if (fileInfo != null)
              {
                selectedFiles.Add(new LantavoFileInfo(fileInfo));
                continue;
              }
            }

            {
              // Handle ILantavoFileInfoBasic, i.e. sub file
              var iLantavoFileInfoBasic = originObject as ILantavoFileInfoBasic;
              if (iLantavoFileInfoBasic != null)
              {
                selectedFiles.Add(iLantavoFileInfoBasic);
                continue;
              }
            }

            LantavoTracer.TraceInfo("Unknown file object type. {0}", originObject.ToString());
          }
        }
      }

      return selectedFiles;
    }
    #endregion
  }
}
