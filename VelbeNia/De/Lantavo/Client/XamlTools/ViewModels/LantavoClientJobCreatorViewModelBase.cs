/*
 * Backs a WPF job-creation screen. It mirrors the current job item's model pages (JobPages) into
 * wrapper pages (UnitaryJobPages), tracks the user's selection, and exposes bound commands that
 * add, remove, reorder, select, activate and preview pages, and open, cancel or load jobs. Changes
 * arrive through controller events, PropertyChanged on the job item and settings, and
 * WeakReferenceMessenger messages. UI-bound work goes through LantavoDispatcherHelper, while page
 * refreshes run on pool threads. UpdateProperties sets state flags, and This_PropertyChanged turns
 * each flag change into the matching command-enabled property. Cleanup must run to detach what the
 * constructor attaches.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using De.Lantavo.Client.XamlTools.Properties;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Globalization;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Abstract base for concrete job-creator view models. IDisposable here releases only the
    /// job-list lock. Event handlers and messenger registrations are detached by Cleanup, which
    /// Dispose does not call.
    /// </summary>
    public abstract class LantavoClientJobCreatorViewModelBase : LantavoJobCreatorViewModelBase, IDisposable
    {
        /// <summary>
        /// Upper bound on open jobs. CheckAvailableJobInfosCount enforces it before the add-job and
        /// load-stored-job commands: with 3 entries in AvailableJobInfos another job may be added,
        /// and with 4 the user gets a warning instead. Jobs that arrive through controller events
        /// or messages are added without this check.
        /// </summary>
        public const int MAX_JOBS = 4;

        /// <summary>
        /// Set by UpdateProperties. It is true only when at least one page is selected and every
        /// page of each file touched by the selection is selected. RemoveFilesEnabled additionally
        /// requires IsViewModelActive, and RemoveSelectedJobFiles re-checks this flag before
        /// deleting.
        /// </summary>
        private bool _removeFilesAllowed;

        /// <summary>
        /// Four controllers are stored here after the constructor null-checks them. The connection,
        /// job items, target, feature and user accounting controllers are reached through base
        /// members such as ConnectionController and TargetController.
        /// </summary>
        private readonly ILantavoMediaInfoController _mediaInfoController;
        private readonly ILantavoFilePickerWindowProvider _filePickerWindowProvider;
        private readonly ILantavoSettingController _settingController;
        private readonly ILantavoClientSettingController<LantavoWpfClientSettingBase> _clientSettingController;

        /// <summary>
        /// Becomes true the first time HandleJobItemChanged sees a non-null CurrentJobItem, and it
        /// is never cleared in this class. Until then, a host printer change resets the job instead
        /// of retargeting it.
        /// </summary>
        private bool _jobItemInitialized;
        /// <summary>
        /// Executes HandleSelectedItemsCollectionChangedAsync each time HandleSelectionChanged
        /// calls RunAsync, so the dispatcher-side follow-up of a selection change always goes
        /// through this one helper instance.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorSelectedItemsCollectionChanged;
        /// <summary>
        /// True only while the ItemsActive branch of HandleUpdateViewModelJobMessage assigns a
        /// computed UnitaryActive. This_PropertyChanged checks it so that the computed value is not
        /// written back into every job object as if the user had chosen it.
        /// </summary>
        private bool _updatingUnitaryActive;

        #region Bindable commands
        #region ActivateSelectedItemsCommand
        /// <summary>
        /// Every command in this region is created lazily on first get and then cached with ??=, so
        /// bindings always receive the same instance. Each body catches and traces exceptions, so a
        /// failing action is logged instead of escaping from the command.
        /// </summary>
        private RelayCommand? _activateSelectedItemsCommand;
        /// <summary>
        /// Gets the ActivateSelectedItemsCommand.
        /// </summary>
        public RelayCommand ActivateSelectedItemsCommand
        {
            get
            {
                return _activateSelectedItemsCommand ??= new RelayCommand(
                    () =>
                    {
                        try
                        {
                            // Sets every selected model item to Run. It then broadcasts an
                            // ItemsActive update for the holder's job, so
                            // HandleUpdateViewModelJobMessage recomputes UnitaryActive and
                            // refreshes the wrappers, and finally recomputes both enable flags.
                            foreach (var selectedItem in Providers.SelectedItemsHolder2.SelectedItems)
                            {
                                selectedItem.PropagateUnitaryActive(LantavoProcessState.Run);
                            }
                            // The message also reaches this instance's own registration from the
                            // constructor, which is how the aggregate UnitaryActive and the
                            // selected wrappers catch up with the model change.
                            WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(Providers.SelectedItemsHolder2.JobId, LantavoJobChangeCategory.ItemsActive));
                            UpdateSelectionCommandsEnabled();
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region ActivateSelectedItemsCommandEnabled property
        private bool _activateSelectedItemsCommandEnabled;
        /// <summary>
        /// ActivateSelectedItemsCommandEnabled function
        /// </summary>
        public bool ActivateSelectedItemsCommandEnabled
        {
            get
            {
                return _activateSelectedItemsCommandEnabled;
            }
            set
            {
                // The change check prevents endless recursion. UpdateSelectionCommandsEnabled
                // assigns this property again, and that second assignment carries the same value,
                // so it stops here.
                if (value != _activateSelectedItemsCommandEnabled)
                {
                    _activateSelectedItemsCommandEnabled = value;
                    OnPropertyChanged();
                    UpdateSelectionCommandsEnabled();
                }
            }
        }
        #endregion

        #region DeactivateSelectedItemsCommand
        private RelayCommand? _deactivateSelectedItemsCommand;
        /// <summary>
        /// Gets the DeactivateSelectedItemsCommand.
        /// </summary>
        public RelayCommand DeactivateSelectedItemsCommand
        {
            get
            {
                return _deactivateSelectedItemsCommand ??= new RelayCommand(
                    () =>
                    {
                        try
                        {
                            // Mirror of the activate command using Stop. The same ItemsActive
                            // message and flag refresh follow it.
                            foreach (var selectedItem in Providers.SelectedItemsHolder2.SelectedItems)
                            {
                                selectedItem.PropagateUnitaryActive(LantavoProcessState.Stop);
                            }
                            WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(Providers.SelectedItemsHolder2.JobId, LantavoJobChangeCategory.ItemsActive));
                            UpdateSelectionCommandsEnabled();
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region DeactivateSelectedItemsCommandEnabled property
        private bool _deactivateSelectedItemsCommandEnabled;
        /// <summary>
        /// DeactivateSelectedItemsCommandEnabled function
        /// </summary>
        public bool DeactivateSelectedItemsCommandEnabled
        {
            get
            {
                return _deactivateSelectedItemsCommandEnabled;
            }
            set
            {
                // Same recursion guard as the activate flag: UpdateSelectionCommandsEnabled
                // re-assigns this value, and only a real change goes further.
                if (value != _deactivateSelectedItemsCommandEnabled)
                {
                    _deactivateSelectedItemsCommandEnabled = value;
                    OnPropertyChanged();
                    UpdateSelectionCommandsEnabled();
                }
            }
        }
        #endregion

        #region AddFilesCommand
        private RelayCommand? _addFilesCommand;
        /// <summary>
        /// Gets the AddFilesCommand.
        /// </summary>
        public RelayCommand AddFilesCommand
        {
            get
            {
                // Uses the standard file dialog path of OpenFilePickerDialogAsync, which returns
                // at once when AddFilesEnabled is false.
                return _addFilesCommand ??= new RelayCommand(
                    async () =>
                    {
                        try
                        {
                            // ConfigureAwait(true) resumes on the captured context, so
                            // AddSelectedFilesAsync continues on the UI thread when the command
                            // was invoked from it.
                            await OpenFilePickerDialogAsync(LantavoFilePickerType.WindowsFilePicker).ConfigureAwait(true);
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region AddFilesFromMailboxCommand
        private RelayCommand? _addFilesFromMailboxCommand;
        /// <summary>
        /// Gets the AddFilesFromMailboxCommand.
        /// </summary>
        public RelayCommand AddFilesFromMailboxCommand
        {
            get
            {
                return _addFilesFromMailboxCommand ??= new RelayCommand(
                    async () =>
                    {
                        try
                        {
                            // Same flow as AddFilesCommand, but with the KipFilePicker type, which
                            // OpenFilePickerDialogAsync builds as a LantavoFilePicker in file-pick
                            // mode with the window provider.
                            await OpenFilePickerDialogAsync(LantavoFilePickerType.KipFilePicker).ConfigureAwait(true);
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region LoadStoredJobCommand
        private RelayCommand? _loadStoredJobCommand;
        /// <summary>
        /// Gets the LoadStoredJobCommand.
        /// </summary>
        public RelayCommand LoadStoredJobCommand
        {
            get
            {
                return _loadStoredJobCommand ??= new RelayCommand(
                    () =>
                    {
                        try
                        {
                            // DoLoadStoredJob only sends a LantavoLoadStoredJobMessageObject after
                            // the MAX_JOBS check passes. The loading itself happens in whatever
                            // handles that message.
                            DoLoadStoredJob();
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region LoadStoredJobCommandEnabled property
        private bool _loadStoredJobCommandEnabled;
        /// <summary>
        /// Passed to OnPropertyChanged, so it must match the property name exactly, or bindings to
        /// LoadStoredJobCommandEnabled miss the change.
        /// </summary>
        public static readonly string LoadStoredJobCommandEnabledPropertyName = "LoadStoredJobCommandEnabled";
        /// <summary>
        /// LoadStoredJobCommandEnabled function
        /// </summary>
        public bool LoadStoredJobCommandEnabled
        {
            get
            {
                return _loadStoredJobCommandEnabled;
            }
            private set
            {
                if (_loadStoredJobCommandEnabled != value)
                {
                    _loadStoredJobCommandEnabled = value;
                    OnPropertyChanged(LoadStoredJobCommandEnabledPropertyName);
                }
            }
        }
        /// <summary>
        /// Copies LoadStoredJobEnabled. This_PropertyChanged calls it whenever that property
        /// changes, which keeps the two values in step.
        /// </summary>
        protected void CalculateLoadStoredJobCommandEnabled()
        {
            LoadStoredJobCommandEnabled = LoadStoredJobEnabled;
        }
        #endregion

        #region RemoveFilesCommand
        private RelayCommand? _removeFilesCommand;
        /// <summary>
        /// Gets the RemoveFilesCommand.
        /// </summary>
        public RelayCommand RemoveFilesCommand
        {
            get
            {
                return _removeFilesCommand ??= new RelayCommand(
                    () =>
                    {
                        try
                        {
                            // Checked again here because the command has no CanExecute, so a
                            // binding can invoke it even while removal is disabled.
                            if (RemoveFilesEnabled)
                            {
                                RemoveSelectedJobFiles();
                            }
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region RemoveFilesEnabled property
        private bool _removeFilesEnabled;
        /// <summary>
        /// RemoveFilesEnabled function
        /// </summary>
        public bool RemoveFilesEnabled
        {
            get
            {
                return _removeFilesEnabled;
            }
            private set
            {
                if (_removeFilesEnabled != value)
                {
                    _removeFilesEnabled = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Example: with three pages selected, all from one three-page file, _removeFilesAllowed is
        /// true and the result follows IsViewModelActive. Selecting only two of those pages makes
        /// it false.
        /// </summary>
        private void CalculateRemoveFilesEnabled()
        {
            RemoveFilesEnabled = IsViewModelActive && _removeFilesAllowed;
        }
        #endregion

        #region AddJobCommand
        private RelayCommand? _addJobCommand;
        /// <summary>
        /// Gets the AddJobCommand.
        /// </summary>
        public RelayCommand AddJobCommand
        {
            get
            {
                return _addJobCommand ??= new RelayCommand(
                    () =>
                    {
                        try
                        {
                            // DoAddJob refuses once MAX_JOBS jobs are open. Otherwise it creates a
                            // new job and makes it current on the dispatcher.
                            DoAddJob();
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region AddJobCommandEnabled property
        private bool _addJobCommandEnabled;
        public static readonly string AddJobCommandEnabledPropertyName = "AddJobCommandEnabled";
        /// <summary>
        /// AddJobCommandEnabled function
        /// </summary>
        public bool AddJobCommandEnabled
        {
            get
            {
                return _addJobCommandEnabled;
            }
            private set
            {
                if (_addJobCommandEnabled != value)
                {
                    _addJobCommandEnabled = value;
                    OnPropertyChanged(AddJobCommandEnabledPropertyName);
                }
            }
        }
        protected void CalculateAddJobCommandEnabled()
        {
            // Depends only on IsViewModelActive. This_PropertyChanged recomputes it when the
            // IsActivePropertyName change arrives.
            AddJobCommandEnabled = IsViewModelActive;
        }
        #endregion

        #region CancelJobCommand
        private RelayCommand<Guid>? _cancelJobCommand;
        /// <summary>
        /// Gets the CancelJobCommand.
        /// </summary>
        public RelayCommand<Guid> CancelJobCommand
        {
            get
            {
                return _cancelJobCommand ??= new RelayCommand<Guid>(
                    jobKey =>
                    {
                        try
                        {
                            // A key that is not in AvailableJobInfos is ignored, so a stale
                            // command parameter cannot remove a job this view model does not list.
                            if (AvailableJobInfos.Any(x => x.JobKey == jobKey))
                            {
                                DoCancelJob(jobKey);
                            }
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region SelectAllCommand
        private RelayCommand? _selectAllCommand;
        /// <summary>
        /// Gets the SelectAllCommand.
        /// </summary>
        public RelayCommand SelectAllCommand
        {
            get
            {
                return _selectAllCommand ??= new RelayCommand(
                    () =>
                    {
                        try
                        {
                            // SelectUnitaryJobPages replaces BindableSelectedItems with a new
                            // list. That setter pushes the selection to SelectedItemsHolder2 and
                            // schedules the flag recount.
                            SelectUnitaryJobPages(LantavoSelectionMode.SelectAll);
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region SelectAllCommandEnabled property
        private bool _selectAllCommandEnabled;
        public static readonly string SelectAllCommandEnabledPropertyName = "SelectAllCommandEnabled";
        /// <summary>
        /// SelectAllCommandEnabled function
        /// </summary>
        public bool SelectAllCommandEnabled
        {
            get
            {
                return _selectAllCommandEnabled;
            }
            private set
            {
                if (_selectAllCommandEnabled != value)
                {
                    _selectAllCommandEnabled = value;
                    OnPropertyChanged(SelectAllCommandEnabledPropertyName);
                }
            }
        }
        protected void CalculateSelectAllCommandEnabled()
        {
            // Counts every selected object, panels included, against the wrapper pages: 3 selected
            // of 5 pages enables the command, and 5 of 5 disables it. UnitaryJobPages must not be
            // null when this runs. It is recalculated when NumberOfSelectedPages changes.
            SelectAllCommandEnabled = BindableSelectedItems.Count() < UnitaryJobPages.Count;
        }
        #endregion

        #region SelectNoneCommand
        private RelayCommand? _selectNoneCommand;
        /// <summary>
        /// Gets the SelectNoneCommand.
        /// </summary>
        public RelayCommand SelectNoneCommand
        {
            get
            {
                return _selectNoneCommand ??= new RelayCommand(
                    () =>
                    {
                        try
                        {
                            // Assigns an empty list, so SelectedItemsHolder2 receives an empty
                            // selection through the last branch of HandleSelectionChanged.
                            SelectUnitaryJobPages(LantavoSelectionMode.DeselectAll);
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region SelectNoneCommandEnabled property
        private bool _selectNoneCommandEnabled;
        /// <summary>
        /// SelectNoneCommandEnabled function
        /// </summary>
        public bool SelectNoneCommandEnabled
        {
            get
            {
                return _selectNoneCommandEnabled;
            }
            private set
            {
                if (_selectNoneCommandEnabled != value)
                {
                    _selectNoneCommandEnabled = value;
                    OnPropertyChanged();
                }
            }
        }
        private void CalculateSelectNoneCommandEnabled()
        {
            // Any selected object enables it, including a lone panel.
            SelectNoneCommandEnabled = BindableSelectedItems.Any();
        }
        #endregion

        #region SelectInvertCommand
        private RelayCommand? _selectInvertCommand;
        /// <summary>
        /// Gets the SelectInvertCommand.
        /// </summary>
        public RelayCommand SelectInvertCommand
        {
            get
            {
                return _selectInvertCommand ??= new RelayCommand(
                    () =>
                    {
                        try
                        {
                            // Keeps only the pages that are not currently selected. Selected
                            // panels are dropped from the result.
                            SelectUnitaryJobPages(LantavoSelectionMode.InverseSelect);
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region SelectInvertCommandEnabled property
        private bool _selectInvertCommandEnabled;
        public static readonly string SelectInvertCommandEnabledPropertyName = "SelectInvertCommandEnabled";
        /// <summary>
        /// SelectInvertCommandEnabled function
        /// </summary>
        public bool SelectInvertCommandEnabled
        {
            get
            {
                return _selectInvertCommandEnabled;
            }
            private set
            {
                if (_selectInvertCommandEnabled != value)
                {
                    _selectInvertCommandEnabled = value;
                    OnPropertyChanged(SelectInvertCommandEnabledPropertyName);
                }
            }
        }
        protected void CalculateSelectInvertCommandEnabled()
        {
            // Inversion needs at least one wrapper page; with none, the command is disabled.
            SelectInvertCommandEnabled = UnitaryJobPages.Any();
        }
        #endregion

        #region MoveBottomCommand
        private RelayCommand? _moveBottomCommand;
        /// <summary>
        /// Gets the MoveBottomCommand.
        /// </summary>
        public RelayCommand MoveBottomCommand
        {
            get
            {
                return _moveBottomCommand ??= new RelayCommand(
                    () =>
                    {
                        try
                        {
                            MoveSelectedItemsBottom();
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region MoveBottomCommandEnabled property
        private bool _moveBottomCommandEnabled;
        /// <summary>
        /// MoveBottomCommandEnabled function
        /// </summary>
        public bool MoveBottomCommandEnabled
        {
            get
            {
                return _moveBottomCommandEnabled;
            }
            private set
            {
                if (_moveBottomCommandEnabled != value)
                {
                    _moveBottomCommandEnabled = value;
                    OnPropertyChanged();
                }
            }
        }
        private void CalculateMoveBottomCommandEnabled()
        {
            // All four move commands share this rule. It tracks HasSelectedItems, which counts
            // selected pages only, so a selection made up only of panels leaves every move command
            // disabled.
            MoveBottomCommandEnabled = HasSelectedItems;
        }
        #endregion

        #region MoveDownCommand
        private RelayCommand? _moveDownCommand;
        /// <summary>
        /// Gets the MoveDownCommand.
        /// </summary>
        public RelayCommand MoveDownCommand
        {
            get
            {
                return _moveDownCommand ??= new RelayCommand(
                    () =>
                    {
                        try
                        {
                            MoveSelectedItemsDown();
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region MoveDownCommandEnabled property
        private bool _moveDownCommandEnabled;
        /// <summary>
        /// MoveDownCommandEnabled function
        /// </summary>
        public bool MoveDownCommandEnabled
        {
            get
            {
                return _moveDownCommandEnabled;
            }
            private set
            {
                if (_moveDownCommandEnabled != value)
                {
                    _moveDownCommandEnabled = value;
                    OnPropertyChanged();
                }
            }
        }
        private void CalculateMoveDownCommandEnabled()
        {
            MoveDownCommandEnabled = HasSelectedItems;
        }
        #endregion
        #region MoveUpCommand
        private RelayCommand? _moveUpCommand;
        /// <summary>
        /// Gets the MoveUpCommand.
        /// </summary>
        public RelayCommand MoveUpCommand
        {
            get
            {
                return _moveUpCommand ??= new RelayCommand(
                    () =>
                    {
                        try
                        {
                            MoveSelectedItemsUp();
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region MoveUpCommandEnabled property
        private bool _moveUpCommandEnabled;
        /// <summary>
        /// MoveUpCommandEnabled function
        /// </summary>
        public bool MoveUpCommandEnabled
        {
            get
            {
                return _moveUpCommandEnabled;
            }
            private set
            {
                if (_moveUpCommandEnabled != value)
                {
                    _moveUpCommandEnabled = value;
                    OnPropertyChanged();
                }
            }
        }
        private void CalculateMoveUpCommandEnabled()
        {
            MoveUpCommandEnabled = HasSelectedItems;
        }
        #endregion

        #region MoveTopCommand
        private RelayCommand? _moveTopCommand;
        /// <summary>
        /// Gets the MoveTopCommand.
        /// </summary>
        public RelayCommand MoveTopCommand
        {
            get
            {
                return _moveTopCommand ??= new RelayCommand(
                    () =>
                    {
                        try
                        {
                            MoveSelectedItemsTop();
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region MoveTopCommandEnabled property
        private bool _moveTopCommandEnabled;
        /// <summary>
        /// MoveTopCommandEnabled function
        /// </summary>
        public bool MoveTopCommandEnabled
        {
            get
            {
                return _moveTopCommandEnabled;
            }
            private set
            {
                if (_moveTopCommandEnabled != value)
                {
                    _moveTopCommandEnabled = value;
                    OnPropertyChanged();
                }
            }
        }
        private void CalculateMoveTopCommandEnabled()
        {
            MoveTopCommandEnabled = HasSelectedItems;
        }
        #endregion
        #region ReverseOrderCommand
        private RelayCommand? _reverseOrderCommand;
        /// <summary>
        /// Gets the ReverseOrderCommand.
        /// </summary>
        public RelayCommand ReverseOrderCommand
        {
            get
            {
                // ReverseOrder works on the model JobPages; the wrappers follow through
                // JobPages_CollectionChanged.
                return _reverseOrderCommand ??= new RelayCommand(
                    () =>
                    {
                        try
                        {
                            ReverseOrder();
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region ReverseOrderCommandEnabled property
        private bool _reverseOrderCommandEnabled;
        /// <summary>
        /// ReverseOrderCommandEnabled function
        /// </summary>
        public bool ReverseOrderCommandEnabled
        {
            get
            {
                return _reverseOrderCommandEnabled;
            }
            private set
            {
                if (_reverseOrderCommandEnabled != value)
                {
                    _reverseOrderCommandEnabled = value;
                    OnPropertyChanged();
                }
            }
        }
        private void CalculateReverseOrderCommandEnabled()
        {
            // Reversal needs at least one page. HasJobPages is recomputed only when
            // UpdateProperties runs with relatedToJobPages, and its change triggers this
            // calculation.
            ReverseOrderCommandEnabled = HasJobPages;
        }
        #endregion

        #region SortJobPagesCommand
        private RelayCommand<Tuple<LantavoSortPagesBy, ListSortDirection>>? _sortJobPagesCommand;
        /// <summary>
        /// Gets the SortJobPagesCommand.
        /// </summary>
        public RelayCommand<Tuple<LantavoSortPagesBy, ListSortDirection>> SortJobPagesCommand
        {
            get
            {
                return _sortJobPagesCommand ??= new RelayCommand<Tuple<LantavoSortPagesBy, ListSortDirection>>(
                    x =>
                    {
                        try
                        {
                            // The parameter pairs a sort key with a direction: Descending maps to
                            // true and Ascending to false. Without a current job item or a
                            // parameter, nothing happens.
                            if (CurrentJobItem is not null && x is not null)
                            {
                                CurrentJobItem.SortJobPages(x.Item1, x.Item2 == ListSortDirection.Descending);
                            }
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion

        #region ShowPreviewCommand
        private RelayCommand<bool>? _showPreviewCommand;
        /// <summary>
        /// Gets the ShowPreviewCommand.
        /// </summary>
        public RelayCommand<bool> ShowPreviewCommand
        {
            get
            {
                // CanShowPreview runs DetermineSelectedJobArea without sending a message.
                // DoWorkAfterSelectedItemsChanged calls NotifyCanExecuteChanged, so WPF re-queries
                // it after each selection change.
                return _showPreviewCommand ??= new RelayCommand<bool>(
                    x =>
                    {
                        try
                        {
                            ShowPreview(x);
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    },
                    CanShowPreview);
            }
        }
        #endregion

        #region DropCommand
        private RelayCommand<DragEventArgs>? _dropCommand;
        /// <summary>
        /// Gets the DropCommand.
        /// </summary>
        public RelayCommand<DragEventArgs> DropCommand
        {
            get
            {
                // The handler receives the raw WPF DragEventArgs, so it can read both the dropped
                // data and the element under the drop point.
                return _dropCommand ??= new RelayCommand<DragEventArgs>(
                    x =>
                    {
                        try
                        {
                            Drop(x);
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    });
            }
        }
        #endregion
        #endregion

        #region Bindable properties
        #region DefaultFilePicker property
        /// <summary>
        /// The <see cref="DefaultFilePicker" /> property's name.
        /// </summary>
        public const string DefaultFilePickerPropertyName = "DefaultFilePicker";

        /// <summary>
        /// Initialized from the client setting in the constructor without raising PropertyChanged.
        /// ClientSetting_PropertyChanged keeps it in step afterwards through the private setter.
        /// </summary>
        private LantavoFilePickerType _defaultFilePicker;
        /// <summary>
        /// Sets and gets the DefaultFilePicker property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public LantavoFilePickerType DefaultFilePicker
        {
            get
            {
                return _defaultFilePicker;
            }

            private set
            {
                if (_defaultFilePicker == value)
                {
                    return;
                }

                _defaultFilePicker = value;
                OnPropertyChanged(DefaultFilePickerPropertyName);
            }
        }
        #endregion

        #region FileFilter property
        /// <summary>
        /// Set once in the constructor from Resources.OpenFileFilter and handed to
        /// LantavoFileDialog. The setter raises no PropertyChanged, so later assignments are not
        /// pushed to bindings.
        /// </summary>
        string _fileFilter;

        /// <summary>
        /// Gets and sets the FileFilter property.
        /// </summary>
        public string FileFilter
        {
            get
            {
                return _fileFilter;
            }
            set
            {
                if (_fileFilter != value)
                {
                    _fileFilter = value;
                }
            }
        }
        #endregion

        #region FileFilterIndex property
        /// <summary>
        /// Parsed with the invariant culture from Resources.OpenFileFilterIndex in the constructor.
        /// int.Parse throws if that resource is not an integer, which would abort construction.
        /// </summary>
        int _fileFilterIndex;

        /// <summary>
        /// Gets and sets the FileFilterIndex property.
        /// </summary>
        public int FileFilterIndex
        {
            get
            {
                return _fileFilterIndex;
            }
            set
            {
                if (_fileFilterIndex != value)
                {
                    _fileFilterIndex = value;
                }
            }
        }
        #endregion

        #region UnitaryActive property
        /// <summary>
        /// The <see cref="UnitaryActive" /> property's name.
        /// </summary>
        public const string UnitaryActivePropertyName = "UnitaryActive";

        /// <summary>
        /// Aggregate Run/Stop state of the whole current job. A set coming from a binding is
        /// propagated to all job objects through This_PropertyChanged. A set made while
        /// _updatingUnitaryActive is true only updates the display.
        /// </summary>
        private LantavoProcessState _unitaryActive;
        /// <summary>
        /// Sets and gets the UnitaryActive property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public LantavoProcessState UnitaryActive
        {
            get
            {
                return _unitaryActive;
            }

            set
            {
                if (_unitaryActive == value)
                {
                    return;
                }

                _unitaryActive = value;
                OnPropertyChanged(UnitaryActivePropertyName);
            }
        }
        #endregion

        #region ColorDetectEnabled property
        /// <summary>
        /// The <see cref="ColorDetectEnabled" /> property's name.
        /// </summary>
        public const string ColorDetectEnabledPropertyName = "ColorDetectEnabled";

        /// <summary>
        /// Mirrors FileFormatSetting.DetectColor. It is refreshed on the dispatcher whenever that
        /// setting reports a DetectColor change.
        /// </summary>
        private bool _colorDetectEnabled;
        /// <summary>
        /// Gets the ColorDetectEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ColorDetectEnabled
        {
            get { return _colorDetectEnabled; }

            private set
            {
                if (_colorDetectEnabled != value)
                {
                    _colorDetectEnabled = value;
                    OnPropertyChanged(ColorDetectEnabledPropertyName);
                }
            }
        }
        #endregion

        #region JobPages property
        /// <summary>
        /// The <see cref="JobPages" /> property's name.
        /// </summary>
        public const string JobPagesPropertyName = "JobPages";

        /// <summary>
        /// Points at CurrentJobItem's own page collection, assigned by RenewJobPages. Changes in it
        /// are mirrored into UnitaryJobPages by JobPages_CollectionChanged.
        /// </summary>
        private ObservableCollection<LantavoJobPage>? _jobPages;
        /// <summary>
        /// Gets the JobPages property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<LantavoJobPage>? JobPages
        {
            get
            {
                return _jobPages;
            }

            private set
            {
                if (_jobPages != value)
                {
                    // The handler moves with the collection, so events from a previous job item's
                    // pages stop arriving here.
                    if (_jobPages is not null)
                    {
                        _jobPages.CollectionChanged -= JobPages_CollectionChanged;
                    }

                    _jobPages = value;

                    if (_jobPages is not null)
                    {
                        _jobPages.CollectionChanged += JobPages_CollectionChanged;
                    }

                    // Clearing the base selection on a swap keeps items from the previous page set
                    // from staying selected. It is done under SelectedItemsLock.
                    lock (SelectedItemsLock)
                    {
                        SelectedItems.Clear();
                    }

                    OnPropertyChanged(JobPagesPropertyName);
                    // Recomputes the page and selection groups, but not the login- or
                    // printer-dependent flags.
                    UpdateProperties(true, true, false);
                }
            }
        }
        #endregion

        #region BindableSelectedItems property
        /// <summary>
        /// The <see cref="BindableSelectedItems" /> property's name.
        /// </summary>
        public const string BindableSelectedItemsPropertyName = "BindableSelectedItems";

        /// <summary>
        /// Starts as an empty array, so every LINQ call on it works before the view binds. Only
        /// assigning a different instance triggers HandleSelectionChanged; changing a list in place
        /// does not.
        /// </summary>
        private IEnumerable<object> _bindableSelectedItems = Array.Empty<object>();
        /// <summary>
        /// Sets and gets the BindableSelectedItems property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public IEnumerable<object> BindableSelectedItems
        {
            get
            {
                return _bindableSelectedItems;
            }

            set
            {
                if (_bindableSelectedItems != value)
                {
                    _bindableSelectedItems = value;
                    // HandleSelectionChanged runs before PropertyChanged is raised, so
                    // SelectedItemsHolder2 already holds the new selection when listeners react.
                    HandleSelectionChanged();
                    OnPropertyChanged(BindableSelectedItemsPropertyName);
                }
            }
        }
        #endregion

        #region HasJobPages property
        /// <summary>
        /// The <see cref="HasJobPages" /> property's name.
        /// </summary>
        public const string HasJobPagesPropertyName = "HasJobPages";

        /// <summary>
        /// Recomputed only through UpdateProperties with relatedToJobPages. A change feeds
        /// ReverseOrderCommandEnabled.
        /// </summary>
        private bool _hasJobPages;
        /// <summary>
        /// Gets the HasJobPages property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool HasJobPages
        {
            get
            {
                return _hasJobPages;
            }

            private set
            {
                if (_hasJobPages != value)
                {
                    _hasJobPages = value;
                    OnPropertyChanged(HasJobPagesPropertyName);
                }
            }
        }
        #endregion

        #region HasSelectedItems property
        /// <summary>
        /// The <see cref="HasSelectedItems" /> property's name.
        /// </summary>
        public const string HasSelectedItemsPropertyName = "HasSelectedItems";

        /// <summary>
        /// True when at least one wrapper page is selected; panels do not count. It is set only
        /// inside UpdateProperties when relatedToSelectedItems is true, and its change drives the
        /// four move-command flags.
        /// </summary>
        private bool _hasSelectedItems;
        /// <summary>
        /// Gets the HasSelectedItems property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool HasSelectedItems
        {
            get
            {
                return _hasSelectedItems;
            }

            private set
            {
                if (_hasSelectedItems != value)
                {
                    _hasSelectedItems = value;
                    OnPropertyChanged(HasSelectedItemsPropertyName);
                }
            }
        }
        #endregion

        #region HasUnselectedItems property
        /// <summary>
        /// The <see cref="HasUnselectedItems" /> property's name.
        /// </summary>
        public const string HasUnselectedItemsPropertyName = "HasUnselectedItems";

        /// <summary>
        /// Example: 2 of 5 JobPages selected gives true, 5 of 5 gives false, and null JobPages
        /// gives false.
        /// </summary>
        private bool _hasUnselectedItems;
        /// <summary>
        /// Gets the HasUnselectedItems property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool HasUnselectedItems
        {
            get
            {
                return _hasUnselectedItems;
            }

            private set
            {
                if (_hasUnselectedItems != value)
                {
                    _hasUnselectedItems = value;
                    OnPropertyChanged(HasUnselectedItemsPropertyName);
                }
            }
        }
        #endregion

        #region AddFilesEnabled property
        /// <summary>
        /// The <see cref="AddFilesEnabled" /> property's name.
        /// </summary>
        public const string AddFilesEnabledPropertyName = "AddFilesEnabled";

        /// <summary>
        /// Gate for both file-picker commands and for drag-and-drop. It is computed by
        /// UpdateAddFilesEnabled, which This_PropertyChanged also calls after every property
        /// change.
        /// </summary>
        private bool _addFilesEnabled;
        /// <summary>
        /// Gets the AddFilesEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool AddFilesEnabled
        {
            get
            {
                return _addFilesEnabled;
            }

            private set
            {
                if (_addFilesEnabled != value)
                {
                    _addFilesEnabled = value;
                    OnPropertyChanged(AddFilesEnabledPropertyName);
                }
            }
        }
        #endregion

        #region LoadStoredJobEnabled property
        /// <summary>
        /// The <see cref="LoadStoredJobEnabled" /> property's name.
        /// </summary>
        public const string LoadStoredJobEnabledPropertyName = "LoadStoredJobEnabled";

        /// <summary>
        /// Computed by UpdateLoadStoredJobEnabled. Its change is copied into
        /// LoadStoredJobCommandEnabled by This_PropertyChanged.
        /// </summary>
        private bool _loadStoredJobEnabled;
        /// <summary>
        /// Gets the LoadStoredJobEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool LoadStoredJobEnabled
        {
            get
            {
                return _loadStoredJobEnabled;
            }

            private set
            {
                if (_loadStoredJobEnabled != value)
                {
                    _loadStoredJobEnabled = value;
                    OnPropertyChanged(LoadStoredJobEnabledPropertyName);
                }
            }
        }
        #endregion

        #region NumberOfSelectedPages property
        /// <summary>
        /// The <see cref="NumberOfSelectedPages" /> property's name.
        /// </summary>
        public const string NumberOfSelectedPagesPropertyName = "NumberOfSelectedPages";

        /// <summary>
        /// Counts only the LantavoUnitaryJobPage items in BindableSelectedItems. Its change
        /// triggers recalculation of the Select All, Invert and None enable flags.
        /// </summary>
        private int _numberOfSelectedPages;
        /// <summary>
        /// Gets the NumberOfSelectedPages property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int NumberOfSelectedPages
        {
            get
            {
                return _numberOfSelectedPages;
            }

            private set
            {
                if (_numberOfSelectedPages != value)
                {
                    _numberOfSelectedPages = value;
                    OnPropertyChanged(NumberOfSelectedPagesPropertyName);
                }
            }
        }
        #endregion

        #region AvailableJobInfos property
        /// <summary>
        /// The open jobs this view model lists, which the MAX_JOBS check counts. Writes go through
        /// _availableJobInfosLock in write mode. HandleJobInfoChanged and
        /// JobItemsController_JobItemChanged first take an upgradeable read lock, so a check and
        /// the following write cannot be interleaved with another such check.
        /// </summary>
        public ObservableCollection<ILantavoClientJobInfoReadOnly> AvailableJobInfos { get; } = new ObservableCollection<ILantavoClientJobInfoReadOnly>();
        private readonly ReaderWriterLockSlim _availableJobInfosLock = new();
        #endregion

        #region UnitaryJobPages property
        /// <summary>
        /// The <see cref="UnitaryJobPages" /> property's name.
        /// </summary>
        public const string UnitaryJobPagesPropertyName = "UnitaryJobPages";

        /// <summary>
        /// Starts as an empty collection. RenewJobPages later replaces it with wrappers for the
        /// current job, and JobPages_CollectionChanged keeps it in step afterwards.
        /// </summary>
        private ObservableCollection<LantavoUnitaryJobPage>? _unitaryJobPages = new();
        /// <summary>
        /// Gets the UnitaryJobPages property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<LantavoUnitaryJobPage>? UnitaryJobPages
        {
            get
            {
                return _unitaryJobPages;
            }

            private set
            {
                if (_unitaryJobPages == value)
                {
                    return;
                }

                // Old wrappers get CleanUp before the swap, so a wrapper from a replaced
                // collection must not be reused.
                if (_unitaryJobPages is not null)
                {
                    foreach (LantavoUnitaryJobPage unitaryJobPage in _unitaryJobPages)
                    {
                        unitaryJobPage.CleanUp();
                    }

                    _unitaryJobPages.CollectionChanged -= UnitaryJobPages_CollectionChanged;
                }

                _unitaryJobPages = value;

                if (_unitaryJobPages is not null)
                {
                    _unitaryJobPages.CollectionChanged += UnitaryJobPages_CollectionChanged;
                }
                OnPropertyChanged(UnitaryJobPagesPropertyName);
            }
        }

        private void UnitaryJobPages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var count = _unitaryJobPages!.Count;
        }
        #endregion
        #endregion

        /// <summary>
        /// Used by AddSelectedFilesAsync to order picked files when FileImportMode includes
        /// NumericalOrder.
        /// </summary>
        private readonly LantavoWindowsSortComparer _windowsSortComparer = new();

        /// <summary>
        /// Null checks cover only the four controllers stored in this class; the others go to the
        /// base constructor.
        /// </summary>
        protected LantavoClientJobCreatorViewModelBase(
            ILantavoConnectionController connectionController,
            ILantavoUserAccountingController userAccountingController,
            ILantavoJobItemsController jobItemsController,
            ILantavoTargetController targetController,
            ILantavoFilePickerWindowProvider filePickerWindowProvider,
            ILantavoSettingController settingController,
            ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController,
            ILantavoFeatureManager featureManager,
            ILantavoProviders providers,
            ILantavoMediaInfoController mediaInfoController
            ) : base(jobItemsController, providers, targetController, featureManager, connectionController, userAccountingController)
        {
            _filePickerWindowProvider = filePickerWindowProvider ?? throw new ArgumentNullException(nameof(filePickerWindowProvider));
            _settingController = settingController ?? throw new ArgumentNullException(nameof(settingController));
            _clientSettingController = clientSettingController ?? throw new ArgumentNullException(nameof(clientSettingController));
            _mediaInfoController = mediaInfoController ?? throw new ArgumentNullException(nameof(mediaInfoController));

            // Every subscription made here is removed in Cleanup. An instance that is dropped
            // without Cleanup stays referenced by these controllers' events.
            ConnectionController.PropertyChanged += ConnectionController_PropertyChanged;
            JobItemsController.JobItemChanged += JobItemsController_JobItemChanged;
            TargetController.PropertyChanged += TargetController_PropertyChanged;
            TargetController.HostPrinterChanged += TargetController_HostPrinterChanged;
            _settingController.Setting.FileFormatSetting.PropertyChanged += SettingController_Setting_FileFormatSetting_PropertyChanged;
            _clientSettingController.ClientSetting.PropertyChanged += ClientSetting_PropertyChanged;
            // Written to the field directly, so no PropertyChanged is raised during construction.
            _defaultFilePicker = _clientSettingController.ClientSetting.DefaultFilePicker;
            FeatureManager.FeaturesChanged += FeatureManager_FeaturesChanged;
            _mediaInfoController.MediaInfoSubsetsForTargetChanged += MediaInfoController_MediaInfoSubsetsForTargetChanged;

            // The first pass covers all three groups, so AddFilesEnabled, ResetJobEnabled and
            // LoadStoredJobEnabled start from the current login and printer state.
            UpdateProperties(true, true, true);
            // Sets IsColor and JobType from the host printer and the ColorPrint feature. Messages
            // and events that arrive later compare job types against this JobType.
            UpdateIsColor();
            UpdateColorDetectEnabled();
            PropertyChanged += This_PropertyChanged;
            // WeakReferenceMessenger keeps only a weak reference to this recipient; Cleanup still
            // unregisters explicitly.
            WeakReferenceMessenger.Default.Register<LantavoJobOpenedMessageObject>(this, (r, m) => HandleMessageObject(m));

            FileFilter = Resources.OpenFileFilter;
            FileFilterIndex = int.Parse(Resources.OpenFileFilterIndex, CultureInfo.InvariantCulture);
            // Selection follow-up work is routed through this helper, with
            // HandleSelectedItemsCollectionChangedAsync as its worker.
            _executorSelectedItemsCollectionChanged = new LantavoTaskExecutionHelper("LantavoClientJobCreatorViewModelBase-SelectedItemsCollectionChanged")
                .SetWorker(HandleSelectedItemsCollectionChangedAsync);
            WeakReferenceMessenger.Default.Register<LantavoUpdateViewModelJobMessageObject>(this, (r, m) => HandleUpdateViewModelJobMessage(m));
        }

        /// <summary>
        /// Reacts to a job opened elsewhere. If the job's type matches this view model's JobType
        /// under HasAny, its info from the controller is added under the write lock, and the job
        /// becomes current on the dispatcher. A key the controller does not know is skipped.
        /// </summary>
        private void HandleMessageObject(LantavoJobOpenedMessageObject obj)
        {
            try
            {
                if (obj.JobType.HasAny(JobType))
                {
                    _availableJobInfosLock.EnterWriteLock();
                    try
                    {
                        var jobInfo = JobItemsController.GetJobInfoOrNullByKey(obj.JobKey);
                        if (jobInfo is not null)
                        {
                            AvailableJobInfos.Add(jobInfo);
                            // JobKey is set in a dispatcher call that is not awaited, so the write
                            // lock is released before the switch to the new job actually happens.
                            _ = LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                            {
                                JobKey = obj.JobKey;
                            });
                        }
                    }
                    finally
                    {
                        _availableJobInfosLock.ExitWriteLock();
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// The whole body runs on the thread pool, so whoever sends
        /// LantavoUpdateViewModelJobMessageObject is not held up by page refreshes. Exceptions
        /// thrown inside that task are not seen by the surrounding catch.
        /// </summary>
        private void HandleUpdateViewModelJobMessage(LantavoUpdateViewModelJobMessageObject obj)
        {
            try
            {
                _ = Task.Run(() =>
                {
                    // For ItemsActive, the aggregate state is recomputed from all job objects on
                    // the dispatcher. The flag around the assignment stops This_PropertyChanged
                    // from pushing the computed value back into the model.
                    if (obj.UpdateCategory == LantavoJobChangeCategory.ItemsActive)
                    {
                        _ = LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                            {
                                var items = this.CurrentJobItem?.AllJobObjects().ToList();
                                var unitaryActive = LantavoJobItemHelperStatic.CalculateUnitaryActive(items!);
                                _updatingUnitaryActive = true;
                                try
                                {
                                    UnitaryActive = unitaryActive;
                                }
                                finally
                                {
                                    _updatingUnitaryActive = false;
                                }
                            }
                        );
                        UpdateSelectionCommandsEnabled();
                    }

                    // Conversion and PrintParameters changes, and any change with range All,
                    // refresh every page and panel. Anything else, ItemsActive included, only
                    // refreshes the selected items.
                    if (obj.UpdateCategory == LantavoJobChangeCategory.Conversion
                        || obj.UpdateCategory == LantavoJobChangeCategory.PrintParameters
                        || obj.UpdateRange == LantavoJobChangeRange.All)
                    {
                        IEnumerable<LantavoUnitaryJobPage>? pages = null;
                        IEnumerable<LantavoUnitaryJobPanel>? panels = null;
                        _ = LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                        {
                            // The snapshot is taken on the dispatcher, and the slow UpdateAsync
                            // calls then run on another pool task. panels is a deferred query, so
                            // a new LantavoUnitaryJobPanel wrapper is built for each panel as the
                            // second loop enumerates it.
                            pages = UnitaryJobPages.ToList();
                            panels = pages.SelectMany(x => x.UnitaryJobPanels.Select(p => new LantavoUnitaryJobPanel(p, x)));
                            if (pages is not null && pages.Any())
                            {
                                _ = Task.Run(() =>
                                {
                                    foreach (var page in pages)
                                    {
                                        page.UpdateAsync(obj.UpdateCategory).WaitNot(nameof(HandleUpdateViewModelJobMessage));
                                    }

                                    foreach (var panel in panels)
                                    {
                                        panel.UpdateAsync(obj.UpdateCategory).WaitNot(nameof(HandleUpdateViewModelJobMessage));
                                    }
                                });
                            }
                        }).ConfigureAwait(true);
                    }
                    else
                    {
                        // Selected pages take precedence. Only when no page is selected are the
                        // selected panels refreshed.
                        var item = BindableSelectedItems.OfType<LantavoUnitaryJobPage>().ToList();
                        if (item.Any())
                        {
                            foreach (var clientJobPage in item)
                            {
                                clientJobPage.UpdateAsync(obj.UpdateCategory).WaitNot(nameof(HandleUpdateViewModelJobMessage));
                            }
                        }
                        else
                        {
                            var panels = BindableSelectedItems.OfType<LantavoUnitaryJobPanel>().ToList();
                            foreach (var panel in panels)
                            {
                                panel.UpdateAsync(obj.UpdateCategory).WaitNot(nameof(HandleUpdateViewModelJobMessage));
                            }

                            // Parent pages of the refreshed panels are updated once each: two
                            // selected panels on the same page yield a single page update because
                            // of Distinct.
                            item = panels.Select(x => x.UnitaryJobPage).Distinct().ToList();
                            foreach (var clientJobPage in item)
                            {
                                clientJobPage.UpdateAsync(obj.UpdateCategory).WaitNot(nameof(HandleUpdateViewModelJobMessage));
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Only works while AddFilesEnabled. A dropped folder contributes only its direct files,
        /// since Directory.GetFiles is called without a recursive option. Paths that are neither an
        /// existing file nor an existing folder are ignored.
        /// </summary>
        private async void Drop(DragEventArgs e)
        {
            if (AddFilesEnabled)
            {
                if (e?.Data?.GetData(DataFormats.FileDrop) is string[] droppedFiles)
                {
                    List<string> files = new();
                    foreach (var droppedFile in droppedFiles)
                    {
                        if (File.Exists(droppedFile))
                        {
                            files.Add(droppedFile);
                        }
                        else if (Directory.Exists(droppedFile))
                        {
                            files.AddRange(Directory.GetFiles(droppedFile));
                        }
                    }

                    var fileInfos = JobItemsController.CreateFileInfosFromFilePaths(files);
                    // Walks up from the drop source to the Infragistics DataRecordPresenter to
                    // find the grid record under the pointer. Its job page, or null if there is
                    // none, is passed on as the neighbor page for the new files.
                    var neighborJobPage = (Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(DataRecordPresenter), true) as DataRecordPresenter)?.DataRecord?.DataItem as LantavoJobPage;
                    await AddSelectedFilesAsync(fileInfos, neighborJobPage).ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Only the preview message matters here; the returned area is discarded.
        /// </summary>
        private void ShowPreview(bool selectArea)
        {
            _ = DetermineSelectedJobArea(false, true, selectArea);
        }

        /// <summary>
        /// Evaluated by WPF as CanExecute. It sends no message and only checks that the resolved
        /// area belongs to a page with at least one job area.
        /// </summary>
        private bool CanShowPreview(bool selectArea)
        {
            return DetermineSelectedJobArea(false, false, selectArea)?.JobPage?.JobAreas?.Any() is true;
        }

        /// <summary>
        /// The four move helpers differ only in the arguments they pass to MoveSelectedItems:
        /// Bottom uses int.MaxValue and Top uses 0 as absolute targets, while Down uses +1 and Up
        /// uses -1 as relative steps.
        /// </summary>
        private void MoveSelectedItemsBottom()
        {
            MoveSelectedItems(int.MaxValue, false);
        }

        private void MoveSelectedItemsDown()
        {
            MoveSelectedItems(1, true);
        }

        private void MoveSelectedItemsUp()
        {
            MoveSelectedItems(-1, true);
        }

        private void MoveSelectedItemsTop()
        {
            MoveSelectedItems(0, false);
        }

        private void ReverseOrder()
        {
            // Without a current job item there is nothing to reverse. Any collection events the
            // reversal raises reach JobPages_CollectionChanged, which reorders the wrappers.
            if (JobPages is not null)
            {
                JobPages.ReverseCollection();
            }
        }

        /// <summary>
        /// Does nothing when AddFilesEnabled is false. A picker type not handled by the switch
        /// leaves addedFiles null, and AddSelectedFilesAsync then returns without adding anything.
        /// </summary>
        private async Task OpenFilePickerDialogAsync(LantavoFilePickerType filePickerType)
        {
            if (AddFilesEnabled)
            {
                IReadOnlyList<ILantavoFileInfoBasic>? addedFiles = null;
                switch (filePickerType)
                {
                    case LantavoFilePickerType.KipFilePicker:
                        addedFiles = await new LantavoFilePicker(LantavoFilePickerMode.FilePickMode, _filePickerWindowProvider, null, true).PickSelectedFilesAsync().ConfigureAwait(true);
                        break;
                    case LantavoFilePickerType.WindowsFilePicker:
                        addedFiles = await new LantavoFileDialog(true, FileFilter, FileFilterIndex).PickSelectedFilesAsync().ConfigureAwait(true);
                        break;
                }
                // The last selected model page in the base SelectedItems becomes the neighbor page
                // for the new files. With no page selected, it is null.
                await AddSelectedFilesAsync(addedFiles, SelectedItems?.OfType<LantavoJobPage>().LastOrDefault()).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Deletes whole files, not single pages: if pages of two files are selected, both files
        /// go. _removeFilesAllowed guarantees that every page of those files is selected, so no
        /// unselected page disappears with them.
        /// </summary>
        private void RemoveSelectedJobFiles()
        {
            if (_removeFilesAllowed)
            {
                var selectedItems = BindableSelectedItems?.OfType<LantavoUnitaryJobPage>().Select(x => x.ModelJobPage).ToList();
                var jobFiles = selectedItems?.Select(x => x.JobFile).Distinct();
                if (jobFiles?.Any() == true)
                {
                    JobItemsController.DeleteJobFilesFromJobItem(JobKey, jobFiles);
                }
            }
        }

        /// <summary>
        /// Resolves the selection to one job area. This happens when exactly one item is selected,
        /// or from the first item when useFirstSelectedItem is true, and a selected panel is mapped
        /// to its page. With several items and useFirstSelectedItem false, the area stays null, but
        /// a requested message is still sent, built from a null page.
        /// </summary>
        public LantavoJobArea? DetermineSelectedJobArea(bool useFirstSelectedItem, bool sendMessageObject, bool selectArea)
        {
            LantavoJobArea? selectedJobArea = null;
            LantavoUnitaryJobPage? selectedUnitaryJobPage = null;
            if (BindableSelectedItems is not null)
            {
                if (useFirstSelectedItem || BindableSelectedItems.Count() == 1)
                {
                    selectedUnitaryJobPage = BindableSelectedItems.FirstOrDefault() as LantavoUnitaryJobPage;
                    if (selectedUnitaryJobPage is null)
                    {
                        LantavoUnitaryJobPanel? unitaryJobPanel = BindableSelectedItems.FirstOrDefault() as LantavoUnitaryJobPanel;
                        if (unitaryJobPanel is not null)
                        {
                            selectedUnitaryJobPage = unitaryJobPanel?.UnitaryJobPage;
                        }
                    }

                    // What a page with zero or several areas yields is decided by
                    // SingleOnlyOrDefault.
                    selectedJobArea = selectedUnitaryJobPage?.ModelJobPage?.JobAreas?.SingleOnlyOrDefault();
                }
            }

            if (sendMessageObject)
            {
                var selectedPageObject = LantavoUnitaryJobPagePreviewMessageObject.CreateFromUnitaryJobPage(
                    selectedUnitaryJobPage, selectArea, JobType);
                WeakReferenceMessenger.Default.Send(selectedPageObject);
            }
            return selectedJobArea;
        }

        public override string GetDirtyIssuesHeader()
        {
            // The header for the dirty-issues list is the localized NEW button text, looked up
            // with the TechnicalDetails purpose.
            return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForButton(LantavoLocalizationButton.NEW, LantavoLocalizationPurpose.TechnicalDetails, LantavoLocalizationContext.NONE);
        }

        /// <summary>
        /// Adds one lost-jobs message on top of the base issues when any listed job still holds job
        /// files. A null base result is replaced by an empty collection first.
        /// </summary>
        public override Collection<string> GetDirtyIssues()
        {
            var dirtyIssues = base.GetDirtyIssues() ?? new Collection<string>();
            if (AvailableJobInfos.Any(j =>
           {
               return j?.JobItem?.JobFiles?.Any() == true;
           }))
            {
                dirtyIssues.Add(LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_LostJobs_Message"));
            }
            return dirtyIssues;
        }

        /// <summary>
        /// Runs on the dispatcher from HandleSelectedItemsCollectionChangedAsync after each
        /// selection change.
        /// </summary>
        protected override void DoWorkAfterSelectedItemsChanged()
        {
            UpdateSelectionCommandsEnabled();
            // Whether the preview can be shown depends on the selection.
            ShowPreviewCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Example: a selection with one Run item and one Stop item enables both commands, an
        /// all-Run selection enables only Deactivate, and an empty selection disables both. Each
        /// call recomputes every selected item's state.
        /// </summary>
        private void UpdateSelectionCommandsEnabled()
        {
            ActivateSelectedItemsCommandEnabled = Providers.SelectedItemsHolder2.SelectedItems.Any(x => x.CalculateUnitaryActive() != LantavoProcessState.Run);
            DeactivateSelectedItemsCommandEnabled = Providers.SelectedItemsHolder2.SelectedItems.Any(x => x.CalculateUnitaryActive() != LantavoProcessState.Stop);
        }

        /// <summary>
        /// Pushes the new selection to SelectedItemsHolder2 as a single kind. Pages win over
        /// panels, and panels win over other ILantavoJobCreationListItem objects, so a mixed
        /// selection of pages and panels reports only the pages' model pages. The dispatcher-side
        /// follow-up is then started through the execution helper.
        /// </summary>
        private void HandleSelectionChanged()
        {
            List<LantavoUnitaryJobPage>? newSelectedUnitaryJobPages = BindableSelectedItems.OfType<LantavoUnitaryJobPage>().ToList();
            if (newSelectedUnitaryJobPages is not null && newSelectedUnitaryJobPages.Count > 0)
            {
                Providers.SelectedItemsHolder2.UpdateSelectedItems(newSelectedUnitaryJobPages.Select(x => x.ModelJobPage));
            }
            else
            {
                List<LantavoUnitaryJobPanel>? newSelectedUnitaryJobPanels = BindableSelectedItems.OfType<LantavoUnitaryJobPanel>().ToList();
                if (newSelectedUnitaryJobPanels is not null && newSelectedUnitaryJobPanels.Count > 0)
                {
                    Providers.SelectedItemsHolder2.UpdateSelectedItems(newSelectedUnitaryJobPanels.Select(x => x.ModelJobPanel));
                }
                else
                {
                    List<ILantavoJobCreationListItem> newSelectedItems = BindableSelectedItems.OfType<ILantavoJobCreationListItem>().ToList();
                    Providers.SelectedItemsHolder2.UpdateSelectedItems(newSelectedItems);
                }
            }
            _executorSelectedItemsCollectionChanged.RunAsync($"{nameof(HandleSelectionChanged)}");
        }

        /// <summary>
        /// True when a selected page's file also has unselected pages. For example, 3 selected
        /// pages from two files with 2 and 4 pages give 3 against 6, so the result is true. Every
        /// selected item that is not a LantavoUnitaryJobPage, such as a panel, is skipped here.
        /// </summary>
        private bool HasIncompletelySelectedJobFiles()
        {
            var selectedItems = BindableSelectedItems?.OfType<LantavoUnitaryJobPage>().Select(x => x.ModelJobPage).ToList();
            var jobFiles = selectedItems?.Select(x => x.JobFile).Distinct();
            return selectedItems?.Count != jobFiles?.Sum(x => x?.JobPages?.Count ?? 0);
        }

        /// <summary>
        /// Marshals to the dispatcher. There it re-raises BindableSelectedItems, recounts the
        /// selection-dependent flags and runs the selection hook.
        /// </summary>
        private async Task HandleSelectedItemsCollectionChangedAsync()
        {
            await LantavoDispatcherHelper.RunNormalPriorityAsync(
            () =>
            {
                OnPropertyChanged(BindableSelectedItemsPropertyName);
                UpdateProperties(false, true, false);
                DoWorkAfterSelectedItemsChanged();
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Creates a job item in the controller under the given key, or under a fresh Guid when
        /// null, then lists its info. A missing info is only traced, and the key is still returned.
        /// The write lock can be taken both when called with no lock held and from
        /// HandleJobInfoChanged while that thread holds the upgradeable read lock.
        /// </summary>
        private Guid AddNewJob(Guid? jobKey)
        {
            var addedJobKey = jobKey ?? Guid.NewGuid();
            JobItemsController.ConstructNewJobItem(addedJobKey, JobType, false, false);
            _availableJobInfosLock.EnterWriteLock();
            try
            {
                var jobInfo = JobItemsController.GetJobInfoOrNullByKey(addedJobKey);
                if (jobInfo is not null)
                {
                    AvailableJobInfos.Add(jobInfo);
                    LantavoTracer.TraceInfo("Added new job info for key {0} with jobItem {1}", jobInfo.JobKey, jobInfo.JobItem);
                }
                else
                {
                    LantavoTracer.TraceError("Got no job info for key {0}", addedJobKey);
                }
            }
            finally
            {
                _availableJobInfosLock.ExitWriteLock();
            }
            return addedJobKey;
        }

        private void UpdateColorDetectEnabled()
        {
            ColorDetectEnabled = _settingController.Setting.FileFormatSetting.DetectColor;
        }

        /// <summary>
        /// All four conditions must hold: active, logged on, a host printer is present, and
        /// IsFeatureEnabled.
        /// </summary>
        public void UpdateAddFilesEnabled()
        {
            AddFilesEnabled = IsViewModelActive && ConnectionController.IsLoggedOn && TargetController.HostPrinter is not null && IsFeatureEnabled;
        }

        /// <summary>
        /// Same conditions as AddFilesEnabled, minus IsFeatureEnabled.
        /// </summary>
        protected override void UpdateResetJobEnabled()
        {
            ResetJobEnabled = IsViewModelActive && ConnectionController.IsLoggedOn && TargetController.HostPrinter is not null;
        }

        /// <summary>
        /// Runs after the base handling. For a non-null item it marks initialization and retargets
        /// the job to the host printer, then rebuilds the wrappers and recomputes UnitaryActive.
        /// The last two steps also run when the item is null.
        /// </summary>
        protected override void HandleJobItemChanged()
        {
            base.HandleJobItemChanged();
            if (CurrentJobItem is not null)
            {
                _jobItemInitialized = true;
                SetJobTargetToHostPrinter();
            }
            RenewJobPages();
            UpdateUnitaryActive();
        }

        /// <summary>
        /// Detaches JobItem_PropertyChanged from an item leaving registration, so a replaced job
        /// item no longer triggers rebuilds.
        /// </summary>
        protected override void UnregisterJobItem(LantavoJobItem jobItem)
        {
            base.UnregisterJobItem(jobItem);
            if (jobItem is not null)
            {
                jobItem.PropertyChanged -= JobItem_PropertyChanged;
            }
        }

        /// <summary>
        /// Pairs with UnregisterJobItem, so JobItem_PropertyChanged follows only the registered
        /// item.
        /// </summary>
        protected override void RegisterJobItem(LantavoJobItem jobItem)
        {
            base.RegisterJobItem(jobItem);
            if (jobItem is not null)
            {
                jobItem.PropertyChanged += JobItem_PropertyChanged;
            }
        }

        /// <summary>
        /// When CurrentJobItem is null, JobPages becomes null and UnitaryJobPages keeps its
        /// previous content. Otherwise the wrappers are created and updated in parallel on the
        /// calling thread. They are then swapped in on the dispatcher, where the UnitaryJobPages
        /// setter cleans up the old set.
        /// </summary>
        protected void RenewJobPages()
        {
            JobPages = CurrentJobItem?.JobPages;
            if (JobPages is not null)
            {
                var unitaryJobPages = JobPages.Select(x => new LantavoUnitaryJobPage(x));
                var newViewModelJobPages = new ObservableCollection<LantavoUnitaryJobPage>(unitaryJobPages);
                _ = Parallel.ForEach(newViewModelJobPages, unitaryJobPage =>
                {
                    unitaryJobPage.UpdateAsync().WaitNot("UpdateUnitaryJobPage");
                });
                _ = LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                 {
                     UnitaryJobPages = newViewModelJobPages;
                 });
            }
        }

        /// <summary>
        /// Without a host printer, the job's target is left unchanged.
        /// </summary>
        private void SetJobTargetToHostPrinter()
        {
            if (TargetController.HostPrinter is not null)
            {
                JobItemsController.SetTargetForJobItemByKey(JobKey, TargetController.HostPrinter.Id);
            }
        }

        /// <summary>
        /// Builds the new selection under SelectedItemsLock and assigns it there. Example for
        /// InverseSelect: with pages A, B and C and only B selected, the result is A and C. An
        /// unknown mode is traced and treated like DeselectAll.
        /// </summary>
        private void SelectUnitaryJobPages(LantavoSelectionMode mode)
        {
            lock (SelectedItemsLock)
            {
                List<LantavoUnitaryJobPage> newSelectedItems;
                switch (mode)
                {
                    case LantavoSelectionMode.DeselectAll:
                        newSelectedItems = new List<LantavoUnitaryJobPage>();
                        break;

                    case LantavoSelectionMode.SelectAll:
                        var uniJobPages = UnitaryJobPages;
                        // A copy rather than the collection itself, so later changes to
                        // UnitaryJobPages do not alter the selection, and the setter always sees a
                        // new reference.
                        var tempList = new List<LantavoUnitaryJobPage>(uniJobPages.Count);
                        tempList.AddRange(uniJobPages);
                        newSelectedItems = tempList;
                        break;

                    case LantavoSelectionMode.InverseSelect:
                        newSelectedItems = UnitaryJobPages.Where(x => !BindableSelectedItems.Contains(x)).ToList();
                        break;

                    default:
                        LantavoTracer.TraceError("Invalid selection mode {0}", mode);
                        newSelectedItems = new List<LantavoUnitaryJobPage>();
                        break;
                }
                BindableSelectedItems = newSelectedItems;
            }
        }

        /// <summary>
        /// The selected pages are snapshotted as model pages under the lock and moved outside it.
        /// Panels in the selection are ignored. JobPages_CollectionChanged then applies the
        /// resulting collection events to the wrappers.
        /// </summary>
        private void MoveSelectedItems(int value, bool moveRelative)
        {
            if (JobPages is not null)
            {
                LantavoJobPage[] jobPagesToMove;
                lock (SelectedItemsLock)
                {
                    jobPagesToMove = BindableSelectedItems.OfType<LantavoUnitaryJobPage>().Select(x => x.ModelJobPage).ToArray();
                }
                JobPages.Move(jobPagesToMove, value, moveRelative);
            }
        }

        /// <summary>
        /// Three groups: relatedToJobPages recomputes HasJobPages, relatedToSelectedItems
        /// recomputes HasSelectedItems and the removal flags, and relatedToJobAndJobFiles
        /// recomputes the login- and printer-dependent flags. NumberOfSelectedPages is recounted on
        /// every call, and HasUnselectedItems whenever either of the first two groups is requested.
        /// </summary>
        private void UpdateProperties(bool relatedToJobPages, bool relatedToSelectedItems, bool relatedToJobAndJobFiles)
        {
            bool hasSelectedItems;
            lock (SelectedItemsLock)
            {
                IEnumerable<LantavoUnitaryJobPage> selectedItemsAsJobPages = BindableSelectedItems.OfType<LantavoUnitaryJobPage>();
                NumberOfSelectedPages = selectedItemsAsJobPages.Count();
                hasSelectedItems = NumberOfSelectedPages > 0;
            }
            if (relatedToJobPages)
            {
                HasJobPages = JobPages is not null && JobPages.Any();
            }
            if (relatedToJobPages || relatedToSelectedItems)
            {
                HasUnselectedItems = JobPages is not null && NumberOfSelectedPages < JobPages.Count;
            }
            if (relatedToSelectedItems)
            {
                HasSelectedItems = hasSelectedItems;
                // HasSelectedItems must come first. With no pages selected,
                // HasIncompletelySelectedJobFiles compares 0 with an empty sum of 0 and returns
                // false, which on its own would allow removal.
                _removeFilesAllowed = HasSelectedItems && !HasIncompletelySelectedJobFiles();
                CalculateRemoveFilesEnabled();
            }
            if (relatedToJobAndJobFiles)
            {
                UpdateAddFilesEnabled();
                UpdateResetJobEnabled();
                UpdateLoadStoredJobEnabled();
            }
        }

        private void UpdateLoadStoredJobEnabled()
        {
            // Besides the connection and host printer, this requires FeatureManager.FeatureActive
            // for the three queue feature names.
            LoadStoredJobEnabled = IsViewModelActive && ConnectionController.IsLoggedOn && TargetController.HostPrinter is not null && FeatureManager.FeatureActive("QueueView", "QueueAdmin", "QueueEdit");
        }

        private void UpdateUnitaryActive()
        {
            // Undefined when there is no current job item.
            this.UnitaryActive = this.CurrentJobItem?.CalculateUnitaryActive() ?? LantavoProcessState.Undefined;
        }

        /// <summary>
        /// Null or empty input adds nothing. With NumericalOrder set, files are re-sorted by
        /// _windowsSortComparer regardless of the order the picker returned; otherwise that order
        /// is kept.
        /// </summary>
        private async Task AddSelectedFilesAsync(IReadOnlyList<ILantavoFileInfoBasic>? selectedFiles, LantavoJobPage? neighborJobPage)
        {
            if (selectedFiles?.Any() == true)
            {
                if (_clientSettingController.ClientSetting.FileImportMode.HasFlag(LantavoFileImportMode.NumericalOrder))
                {
                    selectedFiles = selectedFiles.OrderBy(x => x, _windowsSortComparer).ToArray();
                }
                await JobItemsController.TriggerAddFilesToJobItemAsync(JobKey, JobType, selectedFiles, neighborJobPage, false).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Only a job that holds files asks for confirmation, with Yes as the default button. A job
        /// without files is removed at once.
        /// </summary>
        private void DoCancelJob(Guid jobKey)
        {
            var remove = true;
            if (AvailableJobInfos.FirstOrDefault(x => x.JobKey == jobKey)?.JobItem?.JobFiles?.Any() == true)
            {
                var msgText = string.Concat(LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_DoCancelJob_Message"), Environment.NewLine,
                    LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_ContinueQuestion_Message"));
                var headerText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_Warning_Header");
                remove = MessageBox.Show(msgText, headerText, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) == MessageBoxResult.Yes;
            }
            if (remove)
            {
                JobItemsController.RemoveJobItemByKey(jobKey);
            }
        }

        /// <summary>
        /// Returns true below MAX_JOBS. At the limit it shows a warning box and returns false.
        /// </summary>
        private bool CheckAvailableJobInfosCount()
        {
            if (AvailableJobInfos.Count < MAX_JOBS)
            {
                return true;
            }
            else
            {
                var msgText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_MaxNumOpenJobsReached_Message");
                var headerText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_Warning_Header");
                MessageBox.Show(msgText, headerText, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return false;
            }
        }

        private void DoAddJob()
        {
            if (CheckAvailableJobInfosCount())
            {
                _ = LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    // AddNewJob receives null, so a fresh Guid becomes both the new job's key and
                    // the current JobKey.
                    JobKey = AddNewJob(null);
                });
            }
        }

        private void DoLoadStoredJob()
        {
            if (CheckAvailableJobInfosCount())
            {
                WeakReferenceMessenger.Default.Send(new LantavoLoadStoredJobMessageObject());
            }
        }

        /// <summary>
        /// Recomputes the activate and deactivate flags when the holder reports a
        /// SelectedItemsPropertyName change. Cleanup detaches it from SelectedItemsHolder2.
        /// </summary>
        private void SelectedItemsHolder2_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == SelectedItemsPropertyName)
                {
                    UpdateSelectionCommandsEnabled();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// async void event handler. The DetectColor refresh is marshalled to the dispatcher, and
        /// exceptions are traced rather than rethrown.
        /// </summary>
        private async void SettingController_Setting_FileFormatSetting_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "DetectColor")
                {
                    await LantavoDispatcherHelper.RunNormalPriorityAsync(UpdateColorDetectEnabled).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Mirrors only DefaultFilePicker. The comparison uses this class's constant, so it relies
        /// on the setting's property having the same name.
        /// </summary>
        private void ClientSetting_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == DefaultFilePickerPropertyName)
                {
                    DefaultFilePicker = _clientSettingController.ClientSetting.DefaultFilePicker;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Virtual, so derived view models can handle more job-item properties. A JobPages change
        /// rebuilds all wrappers. Preparation changes select the new pages once PreparationStatus
        /// is Finished with equal counts, for example PreparationCount (7, 7), but not (5, 7).
        /// </summary>
        protected virtual void JobItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case JobPagesPropertyName:
                        RenewJobPages();
                        break;
                    case nameof(LantavoJobItem.PreparationStatus):
                    case nameof(LantavoJobItem.PreparationCount):
                        if (CurrentJobItem.PreparationStatus == LantavoPreparationStatuses.Finished && CurrentJobItem.PreparationCount.Item1 == CurrentJobItem.PreparationCount.Item2)
                        {
                            this.SelectNewPages();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Adds to the current selection every wrapper whose HasBeenSelected is false, then marks
        /// those wrappers. Example: with A and B marked and C and D new, the selection gains C and
        /// D, and an immediate second call adds nothing. Runs on the dispatcher under
        /// SelectedItemsLock.
        /// </summary>
        private void SelectNewPages()
        {
            _ = LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                lock (SelectedItemsLock)
                {
                    var newSelectedItems = BindableSelectedItems.ToList();

                    var newUnitaryPages = UnitaryJobPages.Where(x => !x.HasBeenSelected()).ToList();
                    newSelectedItems.AddRange(newUnitaryPages);

                    this.BindableSelectedItems = newSelectedItems;
                    foreach (var newPage in newUnitaryPages)
                    {
                        newPage.MarkAsSelected();
                    }
                }
            });
        }

        /// <summary>
        /// Mirrors model page changes into UnitaryJobPages on the dispatcher, matching wrappers to
        /// model pages by Id. After Remove, Reset and Add, new pages are auto-selected once
        /// preparation is finished and the wrapper count equals the model page count. Recomputing
        /// the page-group flags is queued at the end for every action that completes without
        /// throwing.
        /// </summary>
        private void JobPages_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Remove:
                        {
                            // Every wrapper with a removed page's Id is removed. The auto-select
                            // check inside the loop runs only when a wrapper was actually removed.
                            foreach (LantavoJobPage oldItem in e.OldItems)
                            {
                                _ = LantavoDispatcherHelper.RunPriorityAsync(false, true, () =>
                                  {
                                      foreach (var page in UnitaryJobPages.Where(x => x.ModelJobPage.Id == oldItem.Id).ToList())
                                      {
                                          UnitaryJobPages.Remove(page);

                                          if (CurrentJobItem.PreparationStatus == LantavoPreparationStatuses.Finished && CurrentJobItem.PreparationCount.Item1 == CurrentJobItem.PreparationCount.Item2 &&
                                              UnitaryJobPages.Count == CurrentJobItem.JobPages.Count)
                                          {
                                              this.SelectNewPages();
                                          }
                                      }
                                  });
                            }
                            break;
                        }
                    case NotifyCollectionChangedAction.Reset:
                        {
                            _ = LantavoDispatcherHelper.RunPriorityAsync(false, true, () =>
                            {
                                // Reset drops all wrappers. The auto-select check can then pass
                                // only if the model also has no pages, since the counts must
                                // match: 0 equals 0.
                                UnitaryJobPages.Clear();

                                if (CurrentJobItem.PreparationStatus == LantavoPreparationStatuses.Finished && CurrentJobItem.PreparationCount.Item1 == CurrentJobItem.PreparationCount.Item2 &&
                                      UnitaryJobPages.Count == CurrentJobItem.JobPages.Count)
                                {
                                    this.SelectNewPages();
                                }
                            });
                        }
                        break;
                    case NotifyCollectionChangedAction.Add:
                        {
                            // The wrapper is created and updated on the event's thread. If the
                            // page has already left JobPages by the time the dispatcher part runs,
                            // the new wrapper is discarded.
                            foreach (LantavoJobPage newItem in e.NewItems)
                            {
                                var newUnitaryJobPage = new LantavoUnitaryJobPage(newItem);
                                newUnitaryJobPage.UpdateAsync().WaitNot("UpdateUnitaryJobPage");

                                _ = LantavoDispatcherHelper.RunPriorityAsync(false, true, () =>
                                  {
                                      if (JobPages!.FirstOrDefault(x => x.Id == newItem.Id) is not null)
                                      {
                                          var currentUnitaryPage = UnitaryJobPages.FirstOrDefault(x => x.ModelJobPage.Id == newItem.Id);
                                          // Replaces any older wrapper for the same page. When
                                          // none exists, Remove receives null and simply returns
                                          // false.
                                          this.UnitaryJobPages.Remove(currentUnitaryPage!);

                                          this.UnitaryJobPages.Add(newUnitaryJobPage);
                                          // Re-sorting by PagePosition places the added wrapper
                                          // where its model page sits instead of at the end.
                                          UnitaryJobPages.ReorderCollection(x => x.PagePosition);

                                          if (CurrentJobItem.PreparationStatus == LantavoPreparationStatuses.Finished && CurrentJobItem.PreparationCount.Item1 == CurrentJobItem.PreparationCount.Item2 &&
                                           UnitaryJobPages.Count == CurrentJobItem.JobPages.Count)
                                          {
                                              this.SelectNewPages();
                                          }
                                      }
                                  });
                            }
                            break;
                        }
                    case NotifyCollectionChangedAction.Move:
                        // A mismatched Move throws. The outer catch traces it, and the final flag
                        // update is skipped for that event.
                        if (e.OldItems.Count != e.NewItems.Count)
                        {
                            throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("OldItems and NewItems have different number of elements (namely {1} and {2}; action: {0}).", e.Action, e.OldItems.Count, e.NewItems.Count), nameof(e));
                        }

                        // Negative indexes mean the positions are unknown; in that case only a
                        // warning is traced.
                        if (e.NewStartingIndex >= 0 && e.OldStartingIndex >= 0)
                        {
                            // Wrappers are re-sorted by PagePosition rather than moved by index,
                            // so their order follows the model pages' positions.
                            if (e.NewStartingIndex != e.OldStartingIndex)
                            {
                                _ = LantavoDispatcherHelper.RunPriorityAsync(false, true, () =>
                                  {
                                      UnitaryJobPages.ReorderCollection(x => x.PagePosition);
                                  });
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("{0} failed: {1} -> {2}", e.Action.ToString(), e.OldStartingIndex, e.NewStartingIndex);
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        // Replace is not mirrored, so the wrappers stay as they were.
                        LantavoTracer.TraceWarning("Unsupported collection replace event received");
                        break;
                }
                _ = LantavoDispatcherHelper.RunPriorityAsync(false, true, () =>
                {
                    UpdateProperties(true, false, false);
                });
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// A non-null NewJobItem means a job appeared. It is listed once per key, only if its
        /// JobType contains all flags of this view model's JobType, and then becomes current. A
        /// null NewJobItem for the current key reports a failure: token and permission results show
        /// a message, while the component states are ignored silently.
        /// </summary>
        private void JobItemsController_JobItemChanged(object? sender, LantavoJobItemChangedEventArgs e)
        {
            try
            {
                if (e.NewJobItem is not null)
                {
                    // The upgradeable read lock keeps the duplicate check and the add together.
                    // Only one thread at a time can hold it, and it can be upgraded to write mode.
                    _availableJobInfosLock.EnterUpgradeableReadLock();
                    try
                    {
                        if (!AvailableJobInfos.Any(x => x.JobKey == e.JobKey) && e.NewJobItem.JobType.HasFlag(JobType))
                        {
                            _availableJobInfosLock.EnterWriteLock();
                            try
                            {
                                var jobInfo = JobItemsController.GetJobInfoOrNullByKey(e.JobKey);
                                if (jobInfo is not null)
                                {
                                    AvailableJobInfos.Add(jobInfo);
                                    LantavoTracer.TraceInfo("Added new job info for key {0} with jobItem {1}", jobInfo.JobKey, jobInfo.JobItem == null ? "null" : jobInfo.JobItem.Id.ToString(CultureInfo.CurrentCulture));

                                    _ = LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                    {
                                        JobKey = e.JobKey;
                                    });
                                }
                                else
                                {
                                    LantavoTracer.TraceError("JobItemsController does not know jobInfo for key {0}, but announced jobItem for it", e.JobKey);
                                }
                            }
                            finally
                            {
                                _availableJobInfosLock.ExitWriteLock();
                            }
                        }
                    }
                    finally
                    {
                        _availableJobInfosLock.ExitUpgradeableReadLock();
                    }
                }
                else
                {
                    if (e.JobKey == JobKey)
                    {
                        switch (e.Result)
                        {
                            case LantavoJobItemResult.ComponentInactive:
                            case LantavoJobItemResult.ComponentShuttingDown:
                                break;
                            case LantavoJobItemResult.InvalidSecurityToken:
                                {
                                    var msgText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_SecurityTokenInvalid");
                                    var headerText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("Home_WarningLabel");
                                    _ = MessageBox.Show(msgText, headerText, MessageBoxButton.OK);
                                    break;
                                }
                            case LantavoJobItemResult.InsufficientPermissions:
                                {
                                    var msgText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_PermissionDenied");
                                    var headerText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("Home_WarningLabel");
                                    _ = MessageBox.Show(msgText, headerText, MessageBoxButton.OK);
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// A login change affects only the flags in the job-and-files group.
        /// </summary>
        private void ConnectionController_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(ILantavoConnectionController.IsLoggedOn))
                {
                    UpdateProperties(false, false, true);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Before any job item has been handled, a new host printer resets the job; afterwards the
        /// existing job is retargeted. In both cases every wrapper refreshes its media subset.
        /// </summary>
        private void TargetController_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(ILantavoTargetController.HostPrinter))
                {
                    if (!_jobItemInitialized)
                    {
                        ResetJob(false);
                    }
                    else
                    {
                        SetJobTargetToHostPrinter();
                    }
                    UpdateMediaInfoSubsets();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void MediaInfoController_MediaInfoSubsetsForTargetChanged(object? sender, EventArgs e)
        {
            try
            {
                UpdateMediaInfoSubsets();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Runs off the UI thread and calls UpdateAsync with MediaSubset for each wrapper in turn.
        /// Nothing happens when UnitaryJobPages is null.
        /// </summary>
        private void UpdateMediaInfoSubsets()
        {
            _ = Task.Run(() =>
            {
                if (UnitaryJobPages is not null)
                {
                    foreach (var unitaryJobPage in UnitaryJobPages)
                    {
                        unitaryJobPage.UpdateAsync(LantavoJobChangeCategory.MediaSubset).WaitNot(nameof(UpdateMediaInfoSubsets));
                    }
                }
            });
        }

        /// <summary>
        /// Feature changes re-evaluate only LoadStoredJobEnabled here, on the dispatcher. Other
        /// feature-dependent flags follow through the IsFeatureEnabled case in
        /// This_PropertyChanged.
        /// </summary>
        private void FeatureManager_FeaturesChanged(object sender, EventArgs e)
        {
            try
            {
                _ = LantavoDispatcherHelper.RunNormalPriorityAsync(UpdateLoadStoredJobEnabled);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// This event recomputes the job-and-files flags. The HostPrinter PropertyChanged handler
        /// separately retargets the job and refreshes media subsets.
        /// </summary>
        private void TargetController_HostPrinterChanged(object? sender, EventArgs e)
        {
            try
            {
                UpdateProperties(false, false, true);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Central dispatch from this instance's own property changes to the derived flags. After
        /// the switch, UpdateAddFilesEnabled runs for every change. Its own AddFilesEnabled change
        /// re-enters here once and stops, because the recomputed value is equal.
        /// </summary>
        private void This_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(IsFeatureEnabled):
                        UpdateProperties(true, true, true);
                        break;
                    // A UnitaryActive change coming from a binding is written into all job objects
                    // on a pool thread. The wrappers are then refreshed the same way
                    // HandleUpdateViewModelJobMessage does for ItemsActive.
                    case UnitaryActivePropertyName:
                        if (_updatingUnitaryActive)
                        {
                            break;
                        }
                        _ = Task.Run(() =>
                        {
                            if (this.CurrentJobItem is not null)
                            {
                                // The model is updated before the wrapper refresh is queued, so
                                // the refreshed wrappers read the new state.
                                this.CurrentJobItem.AllJobObjects().PropagateUnitaryActive(this.UnitaryActive);

                                IEnumerable<LantavoUnitaryJobPage>? pages = null;
                                IEnumerable<LantavoUnitaryJobPanel>? panels = null;
                                _ = LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                {
                                    pages = UnitaryJobPages.ToList();
                                    panels = pages.SelectMany(x => x.UnitaryJobPanels.Select(p => new LantavoUnitaryJobPanel(p, x)));
                                    if (pages is not null && pages.Any())
                                    {
                                        _ = Task.Run(() =>
                                        {
                                            foreach (var page in pages)
                                            {
                                                page.UpdateAsync(LantavoJobChangeCategory.ItemsActive).WaitNot(nameof(HandleUpdateViewModelJobMessage));
                                            }

                                            foreach (var panel in panels)
                                            {
                                                panel.UpdateAsync(LantavoJobChangeCategory.ItemsActive).WaitNot(nameof(HandleUpdateViewModelJobMessage));
                                            }
                                        });
                                    }
                                }).ConfigureAwait(true);
                            }
                        });
                        break;
                    case IsActivePropertyName:
                        UpdateAddFilesEnabled();
                        UpdateResetJobEnabled();
                        UpdateLoadStoredJobEnabled();
                        CalculateRemoveFilesEnabled();
                        CalculateAddJobCommandEnabled();
                        break;
                    case CurrentJobItemPropertyName:
                        // A new current job item invalidates the old item's selection.
                        lock (SelectedItemsLock)
                        {
                            SelectedItems.Clear();
                        }
                        break;
                    case LoadStoredJobEnabledPropertyName:
                        CalculateLoadStoredJobCommandEnabled();
                        break;
                    case ResetJobEnabledPropertyName:
                        CalculateResetJobCommandEnabled();
                        break;
                    // The three selection commands depend on how many pages are selected, so they
                    // are recomputed together.
                    case NumberOfSelectedPagesPropertyName:
                        CalculateSelectAllCommandEnabled();
                        CalculateSelectInvertCommandEnabled();
                        CalculateSelectNoneCommandEnabled();
                        break;
                    // The four move commands all mirror HasSelectedItems.
                    case HasSelectedItemsPropertyName:
                        CalculateMoveBottomCommandEnabled();
                        CalculateMoveTopCommandEnabled();
                        CalculateMoveDownCommandEnabled();
                        CalculateMoveUpCommandEnabled();
                        break;
                    case HasJobPagesPropertyName:
                        CalculateReverseOrderCommandEnabled();
                        break;
                }
                UpdateAddFilesEnabled();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Resets the job when its color mode is no longer permitted. This is checked only when
        /// there is a current job, the user is logged on and authentication exists. Monochrome
        /// example: with MonoPrint and ColorPrint both active, an empty monochrome job gives false
        /// and is reset, while one with pages is kept. A type that is neither Color nor Monochrome
        /// is also reset.
        /// </summary>
        protected override void AdjustJobItemToColorMode()
        {
            if (CurrentJobItem is not null && ConnectionController.IsLoggedOn && UserAccountingController.Authentication is not null)
            {
                bool featureActive;
                if (CurrentJobItem.JobType.HasFlag(LantavoJobTypes.Color))
                {
                    featureActive = FeatureManager.FeatureActive("ColorPrint");
                }
                else if (CurrentJobItem.JobType.HasFlag(LantavoJobTypes.Monochrome))
                {
                    featureActive = FeatureManager.FeatureActive("MonoPrint") && (!FeatureManager.FeatureActive("ColorPrint") || CurrentJobItem.JobPages.Any());
                }
                else
                {
                    LantavoTracer.TraceError("Unexpected job type {0}", CurrentJobItem.JobType);

                    featureActive = false;
                }
                if (!featureActive)
                {
                    ResetJob(false);
                    LantavoTracer.TraceInfo("Reset job as current job had color mode no longer supported.");
                }
            }
        }

        /// <summary>
        /// Without a host printer, IsColor keeps its previous value, but JobType is still derived
        /// from it. Color requires printer color support and either no authentication or the
        /// ColorPrint feature.
        /// </summary>
        protected override void UpdateIsColor()
        {
            if (TargetController.HostPrinter is not null)
            {
                IsColor = TargetController.HostPrinter.PrinterDescription.SupportsColor && (UserAccountingController.Authentication is null || FeatureManager.FeatureActive("ColorPrint"));
            }

            if (IsColor)
            {
                JobType = LantavoJobTypes.Color;
            }
            else
            {
                JobType = LantavoJobTypes.Monochrome;
            }
        }

        /// <summary>
        /// Keeps AvailableJobInfos in step with controller notifications. The upgradeable read lock
        /// is held for the whole method, and write mode is entered only around actual changes.
        /// </summary>
        protected override void HandleJobInfoChanged(LantavoJobInfoChangedAction action, Guid jobKey, ILantavoClientJobInfoReadOnly? newJobInfo)
        {
            _availableJobInfosLock.EnterUpgradeableReadLock();
            try
            {
                var oldJobInfo = AvailableJobInfos.FirstOrDefault(x => x.JobKey == jobKey);
                switch (action)
                {
                    case LantavoJobInfoChangedAction.Add:
                        // An Add is accepted for a key already listed, for the current key, or for
                        // a job whose type contains this JobType; any other job is ignored.
                        if (oldJobInfo is not null || jobKey == JobKey || (newJobInfo?.JobItem != null && newJobInfo.JobItem.JobType.HasFlag(JobType)))
                        {
                            _availableJobInfosLock.EnterWriteLock();
                            try
                            {
                                if (oldJobInfo is not null)
                                {
                                    // Replacing by index keeps the job's position in the list.
                                    AvailableJobInfos[AvailableJobInfos.IndexOf(oldJobInfo)] = newJobInfo!;
                                    if (newJobInfo is not null)
                                    {
                                        LantavoTracer.TraceInfo("Updated job info for key {0} with jobItem {1}", newJobInfo.JobKey, newJobInfo.JobItem == null ? "null" : newJobInfo.JobItem.Id.ToString(CultureInfo.CurrentCulture));
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceInfo("Updated job info for key with jobItem");
                                    }
                                }
                                else
                                {
                                    AvailableJobInfos.Add(newJobInfo!);
                                    if (newJobInfo is not null)
                                    {
                                        LantavoTracer.TraceInfo("Added new job info for key {0} with jobItem {1}", newJobInfo.JobKey, newJobInfo.JobItem == null ? "null" : newJobInfo.JobItem.Id.ToString(CultureInfo.CurrentCulture));
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceInfo("Added new job info for key with jobItem");
                                    }
                                }
                            }
                            finally
                            {
                                _availableJobInfosLock.ExitWriteLock();
                            }
                        }
                        // The current job's info is updated even when the list was left unchanged.
                        if (jobKey == JobKey)
                        {
                            CurrentJobInfo = newJobInfo;
                        }
                        break;
                    case LantavoJobInfoChangedAction.Remove:
                        if (oldJobInfo is not null)
                        {
                            _availableJobInfosLock.EnterWriteLock();
                            try
                            {
                                AvailableJobInfos.Remove(oldJobInfo);
                                LantavoTracer.TraceInfo("Removed job info for key {0} with jobItem {1}", oldJobInfo.JobKey, oldJobInfo.JobItem == null ? "null" : oldJobInfo.JobItem.Id.ToString(CultureInfo.CurrentCulture));
                            }
                            finally
                            {
                                _availableJobInfosLock.ExitWriteLock();
                            }

                            // The list is never left empty: a replacement job is created under the
                            // current JobKey. If the removed job was the current one, the
                            // replacement reuses its key.
                            if (!AvailableJobInfos.Any())
                            {
                                var newJobKey = AddNewJob(JobKey);
                                _ = LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                {
                                    JobKey = newJobKey;
                                });
                            }
                        }

                        // If the removed job was current, the first remaining info that has a key
                        // becomes current on the dispatcher; with none, CurrentJobInfo is cleared.
                        if (jobKey == JobKey)
                        {
                            var nextJobInfo = AvailableJobInfos.FirstOrDefault(x => x.JobKey.HasValue);
                            if (nextJobInfo is not null)
                            {
                                _ = LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                {
                                    JobKey = nextJobInfo.JobKey!.Value;
                                });
                            }
                            else
                            {
                                CurrentJobInfo = null;
                            }
                        }
                        break;
                }
            }
            finally
            {
                _availableJobInfosLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Detaches every handler and messenger registration made in the constructor, then
        /// delegates to base.Cleanup. It has to be called before the instance is dropped.
        /// </summary>
        public override void Cleanup()
        {
            if (_jobPages is not null)
            {
                _jobPages.CollectionChanged -= JobPages_CollectionChanged;
            }

            ConnectionController.PropertyChanged -= ConnectionController_PropertyChanged;
            JobItemsController.JobItemChanged -= JobItemsController_JobItemChanged;
            TargetController.PropertyChanged -= TargetController_PropertyChanged;
            TargetController.HostPrinterChanged -= TargetController_HostPrinterChanged;
            _settingController.Setting.FileFormatSetting.PropertyChanged -= SettingController_Setting_FileFormatSetting_PropertyChanged;
            _clientSettingController.ClientSetting.PropertyChanged -= ClientSetting_PropertyChanged;
            _defaultFilePicker = _clientSettingController.ClientSetting.DefaultFilePicker;
            FeatureManager.FeaturesChanged -= FeatureManager_FeaturesChanged;
            _mediaInfoController.MediaInfoSubsetsForTargetChanged -= MediaInfoController_MediaInfoSubsetsForTargetChanged;
            PropertyChanged -= This_PropertyChanged;
            Providers.SelectedItemsHolder2.PropertyChanged -= SelectedItemsHolder2_PropertyChanged;
            WeakReferenceMessenger.Default.Unregister<LantavoJobOpenedMessageObject>(this);
            WeakReferenceMessenger.Default.Unregister<LantavoUpdateViewModelJobMessageObject>(this);
            base.Cleanup();
        }

        #region IDisposable Support
        /// <summary>
        /// Only the reader-writer lock is released, and a second call does nothing because of
        /// _disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _availableJobInfosLock?.Dispose();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        private bool _disposed;
        #endregion IDisposable Support
    }
}
