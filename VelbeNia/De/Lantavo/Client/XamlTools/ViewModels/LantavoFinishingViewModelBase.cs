/*
 * Keeps one finishing and folding state for the job areas currently selected, and writes user
 * choices back to them. Selection changes and job-change messages recompute the finishing, the
 * exit tray locations and whether folding is allowed on the calling or a background thread, and
 * the results are assigned on the UI thread through the dispatcher. Folding presets from the
 * provider are mirrored as checkable wrappers; checking one pushes its preset to all selected
 * areas and then broadcasts a finishing change. Two flags suppress that write-back while reloaded
 * values are applied, and the host printer's folder Installed state feeds FolderAvailable, which
 * in turn feeds IsFoldingAllowed.
 */
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Controllers;
using De.Lantavo.Common.Model;
using JetBrains.Annotations;
using Ninject;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
  public abstract class LantavoFinishingViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
  {
    public static readonly string SelectedUnitaryFinishingPropertyName = "SelectedUnitaryFinishing";
    public static readonly string UnitaryExitTrayLocationsPropertyName = "UnitaryExitTrayLocations";
    public static readonly string FolderAvailablePropertyName = "FolderAvailable";
    public static readonly string IsFoldingAllowedPropertyName = "IsFoldingAllowed";

    private readonly ILantavoListEntryProvider<LantavoFoldingPreset> _foldingPresetProvider;
    private readonly ILantavoTargetProvider _targetProvider;
    /// <summary>
    /// Printer whose folder Installed notifier carries FolderInstalled_PropertyChanged; replaced
    /// only through RegisterPrinter so the old subscription is removed first.
    /// </summary>
    private LantavoPrinterInfo _registeredPrinter;
    /// <summary>
    /// True only while UpdateSelectedItem adjusts the check marks, which lets marks be cleared;
    /// outside that, a preset that becomes unchecked is checked again. Guarded by
    /// _lockAdjustingIsChecked.
    /// </summary>
    private bool _isAdjustingIsChecked;
    private readonly object _lockAdjustingIsChecked;
    /// <summary>
    /// While true, a preset that becomes checked is not written back to the job areas; set while
    /// selection-driven or reloaded values are applied.
    /// </summary>
    private bool _updatingFoldingPreset;
    /// <summary>
    /// While true, property changes of SelectedUnitaryFinishing are not propagated to the selected
    /// job areas.
    /// </summary>
    private bool _updatingFinishing;

    /// <summary>
    /// Checkable wrappers for the provider's active folding presets; ConvertFromFoldingPreset
    /// creates them with the check handler attached and CleanFoldingPreset detaches it again.
    /// </summary>
    public LantavoSynchronizedCollectionHolder<LantavoFoldingPreset, LantavoCheckablePreset<LantavoFoldingPreset>> FoldingPresetsWrapper { get; }


    private LantavoFinishing _selectedUnitaryFinishing;
    public LantavoFinishing SelectedUnitaryFinishing
    {
      get
      {
        return _selectedUnitaryFinishing;
      }

      set
      {
        // Compared by reference, so a newly calculated finishing is resubscribed even if it equals
        // the old one, and the old object's handler is removed so it can no longer write to the
        // job areas.
        if (!ReferenceEquals(_selectedUnitaryFinishing, value))
        {
          if (_selectedUnitaryFinishing != null)
            _selectedUnitaryFinishing.PropertyChanged -= SelectedUnitaryFinishing_PropertyChanged;

          _selectedUnitaryFinishing = value;

          if (_selectedUnitaryFinishing != null)
            _selectedUnitaryFinishing.PropertyChanged += SelectedUnitaryFinishing_PropertyChanged;

          OnPropertyChanged(SelectedUnitaryFinishingPropertyName);
        }
      }
    }

    private void SelectedUnitaryFinishing_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Any property change of the finishing object, not one in particular, pushes the whole
        // finishing to a snapshot list of the selected job areas.
        if (!_updatingFinishing)
          LantavoJobItemHelperStatic.PropagateUnitaryFinishing(SelectedItemsHolder2.SelectedJobAreas.ToList(), SelectedUnitaryFinishing);
      }
      catch (Exception exception)
      {
        LantavoTracer.TraceException(exception);
      }
    }

    private LantavoExitTrayLocation _unitaryExitTrayLocations;
    public LantavoExitTrayLocation UnitaryExitTrayLocations
    {
      get
      {
        return _unitaryExitTrayLocations;
      }
      set
      {
        if (_unitaryExitTrayLocations != value)
        {
          _unitaryExitTrayLocations = value;
          OnPropertyChanged(UnitaryExitTrayLocationsPropertyName);
        }
      }
    }

    private bool _folderAvailable;
    public bool FolderAvailable
    {
      get
      {
        return _folderAvailable;
      }

      // Set only by UpdateFolderAvailable from the registered printer; a change starts a
      // background recalculation of IsFoldingAllowed through this instance's own PropertyChanged
      // handler.
      private set
      {
        if (_folderAvailable != value)
        {
          _folderAvailable = value;
          OnPropertyChanged(FolderAvailablePropertyName);
        }
      }
    }

    private void LantavoFinishingViewModelBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Folding needs an installed folder, so a change of folder availability must recompute
        // IsFoldingAllowed; the recalculation runs on a thread-pool thread and assigns its result
        // through the dispatcher.
        if (e.PropertyName == FolderAvailablePropertyName)
        {
          Task.Run(UpdateIsFoldingAllowed);
        }
      }
      catch (Exception exception)
      {
        LantavoTracer.TraceException(exception);
      }
    }

    private bool _isFoldingAllowed;
    public bool IsFoldingAllowed
    {
      get
      {
        return _isFoldingAllowed;
      }

      // Set only from UpdateIsFoldingAllowed, on the UI thread through the dispatcher.
      private set
      {
        if (_isFoldingAllowed != value)
        {
          _isFoldingAllowed = value;
          OnPropertyChanged(IsFoldingAllowedPropertyName);
        }
      }
    }

    protected LantavoFinishingViewModelBase([NotNull] ILantavoProviders providers)
      :base(providers)
    {
      // Only this provider is checked here; an ArgumentException carrying the provider's name is
      // thrown when it is null.
      if (providers.FoldingPresetProvider == null)
      {
        throw new ArgumentException("FoldingPresetProvider");
      }
      _foldingPresetProvider = providers.FoldingPresetProvider;

      // SelectedUnitaryFinishing is still null at this point, so wrappers created now get a null
      // current folding through the null-conditional access in ConvertFromFoldingPreset.
      FoldingPresetsWrapper = new LantavoSynchronizedCollectionHolder<LantavoFoldingPreset, LantavoCheckablePreset<LantavoFoldingPreset>>(ConvertFromFoldingPreset, CleanFoldingPreset) { SourceItems = _foldingPresetProvider.ActiveListEntries };

      _isAdjustingIsChecked = false;
      _lockAdjustingIsChecked = new object();

      SelectedItemsHolder2.PropertyChanged += SelectedItemsHolder2_PropertyChanged;
      FoldingPresetsWrapper.PropertyChanged += FoldingPresetsWrapper_PropertyChanged;
      // Subscribed before UpdateFolderAvailable below, so an already installed folder turns
      // FolderAvailable true through its setter and thereby starts the first IsFoldingAllowed
      // calculation.
      PropertyChanged += LantavoFinishingViewModelBase_PropertyChanged;
      _targetProvider = providers.TargetProvider;
      _targetProvider.HostPrinterChanged += TargetProvider_HostPrinterChanged;

      // Must precede UpdateFolderAvailable, which reads the folder state of the registered
      // printer; with a null host printer FolderAvailable stays false.
      RegisterPrinter(_targetProvider.HostPrinter);
      UpdateFolderAvailable();

      // The messenger holds the recipient weakly and Cleanup unregisters it. Messages are not
      // filtered by job id, so a message for any job recalculates this instance's state.
      WeakReferenceMessenger.Default.Register<LantavoUpdateViewModelJobMessageObject>(this, (r, m) => HandleMessageObject(m));
    }

    private void HandleMessageObject(LantavoUpdateViewModelJobMessageObject obj)
    {
      try
      {
        // Finishing changes reload the finishing and then the exit trays on one thread-pool
        // thread; Format and PrintMode changes recompute only IsFoldingAllowed; every other
        // category is ignored. This instance also receives the Finishing messages it sends itself
        // after a preset is checked.
        switch (obj.UpdateCategory)
        {
          case LantavoJobChangeCategory.Finishing:
            Task.Run(() =>
            {
              UpdateSelectedUnitaryFinishing();
              UpdateUnitaryExitTrayLocations();
            });
            break;
          case LantavoJobChangeCategory.Format:
          case LantavoJobChangeCategory.PrintMode:
            Task.Run(UpdateIsFoldingAllowed);
            break;
        }
      }
      catch (Exception exception)
      {
        LantavoTracer.TraceException(exception);
      }
    }

    private void SelectedItemsHolder2_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // if the folding preset changed the SelectedItems of the FoldingPresetWrapper we do not want to propagate this back to the joBitem 
        if (e.PropertyName == nameof(LantavoSelectedItemsHolderBase<LantavoJobArea>.SelectedItems))
        {
          try
          {
            // The flag makes preset check changes raised during these updates skip the write-back;
            // the finishing update sets the flags again itself when its result is applied on the
            // UI thread.
            _updatingFoldingPreset = true;
            UpdateSelectedUnitaryFinishing();
            UpdateUnitaryExitTrayLocations();
            UpdateIsFoldingAllowed();
          }
          finally
          {
            _updatingFoldingPreset = false;
          }
        }
      }
      catch (Exception exception)
      {
        LantavoTracer.TraceException(exception);
      }
    }


    private void CheckableFoldingPreset_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Only IsChecked changes matter; a sender that is not a checkable folding preset is traced
        // as unexpected.
        if (e.PropertyName == nameof(LantavoCheckablePreset<LantavoFoldingPreset>.IsChecked))
        {
          var checkableFoldingPreset = sender as LantavoCheckablePreset<LantavoFoldingPreset>;
          if (checkableFoldingPreset != null)
          {
            if (checkableFoldingPreset.IsChecked)
            {
              // Suppressed while reloaded or selection-driven values are applied, so only a user's
              // check writes to the job areas.
              if (!_updatingFoldingPreset)
              {
                // Runs off the UI thread: pushes the preset to every selected job area,
                // recalculates scaling placement, announces a Finishing change, which this
                // instance also receives and reloads from, and a DataModelUpdateForUi change,
                // recomputes the exit trays, and finally applies the preset and the check marks on
                // the UI thread.
                Task.Run(() =>
                {
                  LantavoJobItemHelperStatic.PropagateUnitaryFinishing(SelectedItemsHolder2?.SelectedJobAreas, checkableFoldingPreset.Value);
                  LantavoJobItemHelperStatic.CalculateEffectiveScalingPlacement(SelectedItemsHolder2?.SelectedJobAreas, true);
                  WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.Finishing));
                  WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.DataModelUpdateForUi));
                  UpdateUnitaryExitTrayLocations();

                  LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                  {
                    // If the finishing raises PropertyChanged for Folding, this reaches
                    // SelectedUnitaryFinishing_PropertyChanged, which propagates again unless
                    // _updatingFinishing is set.
                    SelectedUnitaryFinishing.Folding = checkableFoldingPreset.Value;
                    UpdateSelectedItem(checkableFoldingPreset.Value);
                  });
                });
              }
            }
            else
            {
              // we can never deselect elements directly, only via clicks on other elements.
              lock (_lockAdjustingIsChecked)
              {
                // Monitor locks are reentrant, so when AdjustIsChecked in UpdateSelectedItem
                // clears a mark and the change is raised on the same thread, this handler can take
                // the lock, sees the flag set and leaves the mark cleared; any other uncheck is
                // reverted.
                if (!_isAdjustingIsChecked)
                {
                  checkableFoldingPreset.IsChecked = true;
                }
              }
            }
          }
          else
          {
            LantavoTracer.TraceThisCannotHappen("Unexpected sender: {0}.", sender.GetTypeRepresentation());
          }
        }
      }
      catch (Exception exception)
      {
        LantavoTracer.TraceException(exception);
      }
    }

    private void FoldingPresetsWrapper_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // A null SelectedItem is ignored. The chosen preset becomes the finishing's folding and
        // its wrapper is checked so the check marks follow the selection.
        if (e.PropertyName == nameof(LantavoSynchronizedCollectionHolder<LantavoFoldingPreset, LantavoCheckablePreset<LantavoFoldingPreset>>.SelectedItem) && FoldingPresetsWrapper.SelectedItem != null)
        {
          SelectedUnitaryFinishing.Folding = FoldingPresetsWrapper.SelectedItem.Value;
          FoldingPresetsWrapper.SelectedItem.IsChecked = true;
        }
      }
      catch (Exception exception)
      {
        LantavoTracer.TraceException(exception);
      }
    }
    private void TargetProvider_HostPrinterChanged(object sender, EventArgs e)
    {
      try
      {
        // Order matters: the new printer must be registered before folder availability is read,
        // and the exit tray locations are computed with the target provider.
        RegisterPrinter(_targetProvider.HostPrinter);
        UpdateFolderAvailable();
        UpdateUnitaryExitTrayLocations();
      }
      catch (Exception exception)
      {
        LantavoTracer.TraceException(exception);
      }
    }

    private void FolderInstalled_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        UpdateFolderAvailable();
      }
      catch (Exception exception)
      {
        LantavoTracer.TraceException(exception);
      }
    }

    private void UpdateIsFoldingAllowed()
    {

      var isFoldingAllowed = false;

      // check if we can fold the job at all
      isFoldingAllowed = SelectedItemsHolder2.IsEditable && FolderAvailable;

      var jobItem = GetCurrentJobItemFromSelection();

      // Without a job item or print setting the result stays editable and folder available.
      // Otherwise both extra conditions must hold, for example editable, folder installed and a
      // Landscape horizontal panel mode yield false even when nested.
      if (isFoldingAllowed)
      {
        var printSetting = jobItem?.PrintSetting;
        if (printSetting != null)
        {
          // folding is only possible in landscape native orientation portrait mode
          var unitaryPanelSetting = LantavoJobItemHelperStatic.CalculateUnitaryPanelSetting(SelectedItemsHolder2?.SelectedJobAreas);
          isFoldingAllowed = unitaryPanelSetting.HorizontalPanelMode == LantavoPanelMode.Portrait &&
            printSetting.NestingMode == LantavoNestMode.Nested;
        }
      }

      // The value is computed on the calling thread and only the assignment, which raises
      // PropertyChanged for bound views, is queued on the UI thread.
      LantavoDispatcherHelper.RunNormalPriorityAsync(() => IsFoldingAllowed = isFoldingAllowed);
    }

    private void UpdateUnitaryExitTrayLocations()
    {
      // Calculated on the calling thread with the target provider; only the assignment is queued
      // on the UI thread.
      var result = LantavoJobItemHelperStatic.CalculateUnitaryExitTrayLocations(SelectedItemsHolder2?.SelectedJobAreas, Providers.TargetProvider);
      LantavoDispatcherHelper.RunNormalPriorityAsync(() => UnitaryExitTrayLocations = result);
    }

    private void UpdateSelectedUnitaryFinishing()
    {
      LantavoFoldingPreset resultFinishing = null;
      LantavoFinishing unitaryFinishing = null;
      // Without a selection list both the finishing and its folding stay null, so the finishing is
      // cleared and every check mark is adjusted against null.
      if (SelectedItemsHolder2?.SelectedItems != null)
      {
        unitaryFinishing = LantavoJobItemHelperStatic.CalculateUnitaryFinishing(SelectedItemsHolder2?.SelectedJobAreas, Providers);
        resultFinishing = unitaryFinishing.Folding;
      }

      LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
      {
        try
        {
          // Suppresses propagation while the object is swapped and the check marks are adjusted,
          // since neither must write the reloaded value back to the job areas.
          _updatingFinishing = true;
          _updatingFoldingPreset = true;
          SelectedUnitaryFinishing = unitaryFinishing;
          UpdateSelectedItem(resultFinishing);
        }
        finally
        {
          _updatingFinishing = false;
          _updatingFoldingPreset = false;
        }
      });
    }

    private void UpdateSelectedItem(LantavoFoldingPreset foldingPreset)
    {
      // Selects the wrapper whose source is the given preset, then sets every wrapper's mark
      // against that preset.
      FoldingPresetsWrapper.SetSelectedItemViaSourceItem(foldingPreset);

      // update wrapped PresetSetting's Items
      // we need this mechanism because the values of the checkable presets are all selected no matter which value is active
      // and thus we can not make use of the locked stuff
      lock (_lockAdjustingIsChecked)
      {
        // Held under the lock for the whole loop so CheckableFoldingPreset_PropertyChanged lets
        // these marks be cleared instead of checking them again.
        _isAdjustingIsChecked = true;
        foreach (var checkableFoldingPreset in FoldingPresetsWrapper.Items)
        {
          checkableFoldingPreset.AdjustIsChecked(foldingPreset);
        }
        _isAdjustingIsChecked = false;
      }
    }

    private LantavoCheckablePreset<LantavoFoldingPreset> ConvertFromFoldingPreset(LantavoFoldingPreset foldingPreset)
    {
      // The wrapper starts with the current finishing's folding as the active value, or null
      // before a finishing exists; the handler attached here is removed in CleanFoldingPreset.
      var result = new LantavoCheckablePreset<LantavoFoldingPreset>(foldingPreset, SelectedUnitaryFinishing?.Folding);
      result.PropertyChanged += CheckableFoldingPreset_PropertyChanged;
      return result;
    }

    private void CleanFoldingPreset(LantavoFoldingPreset foldingPreset, LantavoCheckablePreset<LantavoFoldingPreset> checkableFoldingPreset)
    {
      checkableFoldingPreset.PropertyChanged -= CheckableFoldingPreset_PropertyChanged;
    }

    private void UpdateFolderAvailable()
    {
      // Any link of the chain may be missing; any null, including no registered printer, yields
      // false.
      FolderAvailable = _registeredPrinter?.PrinterStateInfo?.FinishingDevices?.Folder?.Installed?.Installed ?? false;
    }

    private void RegisterPrinter(LantavoPrinterInfo printer)
    {
      // Detaches from the previous printer's folder Installed object before switching, so a
      // replaced printer no longer updates FolderAvailable; passing null only detaches.
      if (_registeredPrinter != null)
      {
        _registeredPrinter.PrinterStateInfo.FinishingDevices.Folder.Installed.PropertyChanged -=
                  FolderInstalled_PropertyChanged;
      }
      _registeredPrinter = printer;

      if (_registeredPrinter != null)
      {
        _registeredPrinter.PrinterStateInfo.FinishingDevices.Folder.Installed.PropertyChanged +=
                  FolderInstalled_PropertyChanged;
      }
    }

    public override void Cleanup()
    {
      // Detaches every subscription made in the constructor, drops the printer subscription via
      // RegisterPrinter(null) and unregisters from the messenger before the base cleanup runs.
      SelectedItemsHolder2.PropertyChanged -= SelectedItemsHolder2_PropertyChanged;
      FoldingPresetsWrapper?.Cleanup();
      FoldingPresetsWrapper.PropertyChanged -= FoldingPresetsWrapper_PropertyChanged;
      PropertyChanged -= LantavoFinishingViewModelBase_PropertyChanged;
      _targetProvider.HostPrinterChanged -= TargetProvider_HostPrinterChanged;
      RegisterPrinter(null);
      WeakReferenceMessenger.Default.Unregister<LantavoUpdateViewModelJobMessageObject>(this);
      base.Cleanup();
    }
  }
}
