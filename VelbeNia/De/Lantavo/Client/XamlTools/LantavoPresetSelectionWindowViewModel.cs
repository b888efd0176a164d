/*
 * Drives a window in which the user picks which preset types from an import file are applied.
 * PrepareImportPresetsAsync has the import provider fill two containers from the file. When the
 * provider's first result flag is true, it switches off folding presets if the host printer's
 * folder is not reported installed, copies the entries into PresetTypes for binding and recomputes
 * the command states. Toggling entries raises IsEnabled changes on the enabled container, which
 * recompute the OK, Select All and Select None states. OK checks resources, applies the import and
 * closes the window; Cancel, Reset and closing only clear PresetTypes, so preparation must run
 * first for OK to become enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.XamlTools
{
    [LantavoFeaturePart("PresetAdmin", "PresetSetup")]
    public class LantavoPresetSelectionWindowViewModel : LantavoWindowViewModel
    {
        #region Private Members

        /// <summary>
        /// Supplies the host printer whose folder state decides whether folding presets stay
        /// selectable.
        /// </summary>
        private readonly ILantavoTargetController _targetController;
        /// <summary>
        /// Holds the selectable preset-type entries filled by the provider; its IsEnabled changes
        /// drive all command states, and OK passes it to the provider when applying.
        /// </summary>
        private readonly LantavoEnabledListOfEnabledListEntriesContainer _enabledContainer = new LantavoEnabledListOfEnabledListEntriesContainer();
        /// <summary>
        /// Second container filled during preparation and handed back to the provider on apply;
        /// this class never reads its contents.
        /// </summary>
        private readonly LantavoListOfListEntriesContainer _additionalContainer = new LantavoListOfListEntriesContainer();
        private readonly ILantavoImportExportPresetsProvider _importExportPresetsProvider;

        #endregion

        /// <summary>
        /// Handed unchanged to ApplyImportPresetsAsync; nothing here checks the path, and it may
        /// stay null.
        /// </summary>
        private string? _stampImagePath;
        /// <summary>
        /// Give the absolute filename fo the stamp image. Required if stamp images want to be imported.
        /// </summary>
        public string? StampImagePath
        {
            get { return _stampImagePath; }
            set { _stampImagePath = value; }
        }

        /// <summary>
        /// Bound list holding the same container objects as the enabled container, so toggling an
        /// entry here changes the import selection. It is refilled on each successful preparation
        /// and emptied by cancel, reset and closing.
        /// </summary>
        public ObservableCollection<LantavoEnabledListEntriesContainer> PresetTypes { get; } = new ObservableCollection<LantavoEnabledListEntriesContainer>();

        #region SelectNoneCommand

        private RelayCommand? _selectNoneCommand;
        public RelayCommand SelectNoneCommand
        {
            get
            {
                // Created once on first access; unlike Select All it has no can-execute predicate,
                // so its availability is signalled only through SelectNoneCommandEnabled.
                return _selectNoneCommand ??= new RelayCommand(() =>
                {
                    try
                    {
                        SelectNone();
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }
                });
            }
        }

        private bool _selectNoneCommandEnabled;
        public bool SelectNoneCommandEnabled
        {
            get { return _selectNoneCommandEnabled; }
            private set { if (_selectNoneCommandEnabled != value) { _selectNoneCommandEnabled = value; OnPropertyChanged(); } }
        }
        private void CalculateSelectNoneCommandEnabled() { SelectNoneCommandEnabled = CanSelectNone(); }

        #endregion
        #region SelectAllCommand

        private RelayCommand? _selectAllCommand;
        public RelayCommand SelectAllCommand
        {
            get
            {
                // Exceptions are traced rather than rethrown, so a failing toggle cannot escape
                // the command.
                return _selectAllCommand ??= new RelayCommand(() => 
                {
                    try
                    { 
                        SelectAll();
                    } 
                    catch (Exception ex)
                    { 
                        LantavoTracer.TraceException(ex); 
                    }
                }, CanSelectAll);
            }
        }

        public static readonly string SelectAllCommandEnabledPropertyName = nameof(SelectAllCommandEnabled);
        private bool _selectAllCommandEnabled;
        public bool SelectAllCommandEnabled
        {
            get { return _selectAllCommandEnabled; }
            private set { if (_selectAllCommandEnabled != value) { _selectAllCommandEnabled = value; OnPropertyChanged(); } }
        }
        /// <summary>
        /// Besides updating the bindable flag, this makes the command re-query CanSelectAll so
        /// bound buttons refresh; the ?. skips that step if the command has not been created yet.
        /// </summary>
        protected void CalculateSelectAllCommandEnabled() { SelectAllCommandEnabled = CanSelectAll(); _selectAllCommand?.NotifyCanExecuteChanged(); }

        #endregion
        #region OkCommand

        private RelayCommand<Window>? _okCommand;
        public RelayCommand<Window> OkCommand
        {
            get
            {
                // The async lambda runs as a fire-and-forget handler; _okCommandBusy blocks a
                // second click while the import is awaited and, through CalculateOkCommandEnabled,
                // also greys out the button.
                return _okCommand ??= new RelayCommand<Window>(async (Window x) =>
                {
                    if (_okCommandBusy)
                    {
                        return;
                    }
                    _okCommandBusy = true;
                    CalculateOkCommandEnabled();
                    try
                    {
                        // The wait cursor is disposed when the try block ends, which is after the
                        // window has been closed.
                        using var curser = new LantavoWaitCurser();
                        // ConfigureAwait(true) resumes on the UI thread, which Close and the
                        // property notifications need. A false result is only traced and the
                        // window still closes; an exception skips Close and leaves the window
                        // open.
                        if (!await ImportPresetsAsync().ConfigureAwait(true))
                        {
                            LantavoTracer.TraceWarning("Importing Presets not successful");
                        }

                        x.Close();
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }
                    finally
                    {
                        // Runs on both success and failure, so OK can be pressed again if the
                        // window stayed open.
                        _okCommandBusy = false;
                        CalculateOkCommandEnabled();
                    }
                });
            }
        }

        private bool _okCommandBusy;
        private bool _okCommandEnabled;
        public bool OkCommandEnabled
        {
            get { return _okCommandEnabled; }
            private set { if (_okCommandEnabled != value) { _okCommandEnabled = value; OnPropertyChanged(); } }
        }
        /// <summary>
        /// OK needs at least one entry, a container IsEnabled other than false, and no import in
        /// progress.
        /// </summary>
        private void CalculateOkCommandEnabled() { OkCommandEnabled = CanImportPresets() && !_okCommandBusy; }

        #endregion
        #region CancelCommand

        private RelayCommand<Window>? _cancelCommand;
        public RelayCommand<Window> CancelCommand
        {
            get
            {
                return _cancelCommand ??= new RelayCommand<Window>((Window x) =>
                {
                    try
                    {
                        // Only PresetTypes is cleared before closing; both containers keep their
                        // content.
                        CancelImport();
                        x.Close();
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }
                });
            }
        }

        #endregion


        /// <summary>
        /// Both dependencies are required and a null one throws. The subscription made here is
        /// removed again in Cleanup.
        /// </summary>
        [Inject]
        public LantavoPresetSelectionWindowViewModel(ILantavoTargetController targetController, ILantavoImportExportPresetsProvider importExportPresetsProvider)
            : base(isClosingCancelEnabled: false)
        {
            _targetController = targetController ?? throw new ArgumentNullException("targetController");
            _importExportPresetsProvider = importExportPresetsProvider ?? throw new ArgumentNullException("importExportPresetsProvider");
            _enabledContainer.PropertyChanged += EnabledContainer_PropertyChanged;
        }

        private void EnabledContainer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only the container's own IsEnabled property matters; all other property changes
                // are ignored.
                if (e.PropertyName == nameof(LantavoEnabledListOfEnabledListEntriesContainer.IsEnabled))
                {
                    InformUI();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void InformUI()
        {
            CalculateOkCommandEnabled();
            CalculateSelectAllCommandEnabled();
            CalculateSelectNoneCommandEnabled();
        }

        /// <summary>
        /// Resets all information that is stored already. Disables import.
        /// </summary>
        public void Reset()
        {
            CancelImport();
        }


        /// <summary>
        /// Loads a preset file into the two containers and returns the provider's flags unchanged.
        /// A null name throws ArgumentNullException and an empty one ArgumentException. The UI is
        /// refreshed only when the first flag is true; otherwise PresetTypes keeps its previous
        /// content.
        /// </summary>
        public async Task<(bool hatchingContainerConfigured, bool surfaceContainerConfigured)> PrepareImportPresetsAsync(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("File name is empty", "fileName");
            }

            var ret = await _importExportPresetsProvider.PrepareImportPresetsAsync(fileName, _enabledContainer, _additionalContainer).ConfigureAwait(true);

            if (ret.Item1)
            {
                // A missing host printer or missing state info counts as not installed, so folding
                // presets are switched off in that case too.
                if (!(_targetController.HostPrinter?.PrinterStateInfo?.Folder.Installed.Installed ?? false))
                {
                    // Folding preset containers are matched by the full type name of
                    // LantavoFoldingPreset; every match is disabled, and finding more than one
                    // only produces a warning.
                    List<LantavoEnabledListEntriesContainer> folds = _enabledContainer.Entries.Where(x => x.FullName == typeof(LantavoFoldingPreset).FullName).ToList();
                    if (folds.Count > 1)
                    {
                        LantavoTracer.TraceWarning("More then 1 folder presets container found!");
                    }

                    foreach (LantavoEnabledListEntriesContainer fold in folds)
                    {
                        fold.IsEnabled = false;
                    }
                }

                // Cleared and refilled rather than replaced, because the property is get-only and
                // the view binds to this one instance.
                PresetTypes.Clear();
                foreach (LantavoEnabledListEntriesContainer e in _enabledContainer.Entries)
                {
                    PresetTypes.Add(e);
                }

                InformUI();
            }
            return ret;
        }
        /// <summary>
        /// Returns the provider's apply result. A non-empty string from CheckResourcesAsync lists
        /// missing resources and is shown as a warning, but the import still goes on.
        /// </summary>
        private async Task<bool> ImportPresetsAsync()
        {
            var ret = await _importExportPresetsProvider.CheckResourcesAsync(_enabledContainer).ConfigureAwait(true);
            if (!string.IsNullOrEmpty(ret))
            {
                VelbeNia.ShowWarningMessageBox("_DialogBox_ImportFontsMissing_Message", ret);
            }

            return await _importExportPresetsProvider.ApplyImportPresetsAsync(_enabledContainer, _additionalContainer, StampImagePath).ConfigureAwait(true);
        }

        /// <summary>
        /// Comparing with != instead of negating means any IsEnabled other than false passes,
        /// including null if the property is nullable; an empty container never allows import.
        /// </summary>
        private bool CanImportPresets() { return _enabledContainer.Entries.Any() && _enabledContainer.IsEnabled != false; }
        private void CancelImport()
        {
            PresetTypes.Clear();
        }
        private void SelectAll() { foreach (var container in _enabledContainer.Entries) { container.IsEnabled = true; } }
        /// <summary>
        /// Select None below uses the mirror condition, so a container state that is neither true
        /// nor false enables both commands at once.
        /// </summary>
        private bool CanSelectAll() { return _enabledContainer.Entries.Any() && _enabledContainer.IsEnabled != true; }

        private void SelectNone() { foreach (var container in _enabledContainer.Entries) { container.IsEnabled = false; } }
        private bool CanSelectNone() { return _enabledContainer.Entries.Any() && _enabledContainer.IsEnabled != false; }

        public override void Cleanup()
        {
            // Removes the constructor's subscription so the container no longer calls back into
            // this view model.
            _enabledContainer.PropertyChanged -= EnabledContainer_PropertyChanged;
            base.Cleanup();
        }

        protected override bool DoWorkWhenClosing()
        {
            // Clears the displayed preset types before the base closing logic runs.
            Reset();
            return base.DoWorkWhenClosing();
        }
    }
}
