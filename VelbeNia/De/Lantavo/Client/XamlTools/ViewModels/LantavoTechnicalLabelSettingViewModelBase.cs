/*
 * Keeps a list of technical label presets, the selected preset and a unitary technical label in
 * step with the job areas picked in SelectedItemsHolder2. When the picked areas change, the
 * unitary label and its preset user SID are computed on a worker task and then applied on the
 * dispatcher, which refreshes SelectedPreset and the check state of every preset wrapper. When the
 * user checks a preset wrapper, SelectPreset updates the label and the wrapper selection, and
 * PresetsWrapper_PropertyChanged writes the preset to the areas and sends a job update message.
 * The flags _updatingUnitaryTechnicalLabel, _isAdjustingIsChecked and the field
 * _backupSelectedPreset stop values read from the areas from being written back to them. Cleanup
 * detaches the provider and selected preset handlers.
 */
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using De.LorbeVik;
using De.Lantavo.Client.XamlTools.DataItemHelpers;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.MvvmToolkitExtensions;
using De.Lantavo.Common.ServiceInterfaceFields;
using De.Lantavo.Common.ServiceInterfaceInspector;
using De.Lantavo.CommonComponents;
using De.Lantavo.Service.ServiceInterface.MethodSet;
using De.Lantavo.ServiceInterface;
using Ninject;
using System;
using System.Threading.Tasks;
using De.Lantavo.Common.LocalizationKeys;
using De.Lantavo.Common.LantavoServer;
using De.Lantavo.XamlTools;

namespace De.Lantavo.Client.XamlTools.ViewModels {
  /// <summary>
  /// Wraps a sorted list of technical label presets
  /// </summary>
  /// <remarks>
  /// The subtypes of this are used in different views. Since this viewmodel
  /// uses plenty of code between them, it's extracted to here
  /// </remarks>
  public abstract class LantavoTechnicalLabelSettingViewModelBase
    : LantavoJobSelectedItemsHolderViewModelBase {
    /// <summary>
    /// Supplies the sorted active preset list and the lookup by user SID and setting; the
    /// constructor rejects a provider set without it.
    /// </summary>
    private readonly ILantavoTechnicalLabelPresetProvider _technicalLabelPresetProvider;


    #region SelectedPreset
    public const string SelectedPresetPropertyName = "SelectedPreset";
    private LantavoTechnicalLabelPreset _selectedPreset;
    public LantavoTechnicalLabelPreset SelectedPreset {
      get => _selectedPreset;
      set {
        if (_selectedPreset != value) {
          // The old preset is unsubscribed first, so edits to a preset that is no longer selected
          // trigger no refresh.
          if (_selectedPreset != null) {
            _selectedPreset.PropertyChanged -= SelectedPreset_PropertyChanged;
          }

          _selectedPreset = value;

          if (_selectedPreset != null) {
            _selectedPreset.PropertyChanged += SelectedPreset_PropertyChanged;
          }

          // Skipped when the value is _backupSelectedPreset, which is set only while
          // UpdateSelectedPreset assigns. Example: UpdateSelectedPreset finds preset P from the
          // areas and assigns P, so nothing is propagated; a binding that assigns Q pushes Q to
          // every selected area.
          if ((value != null) && (value.Setting != null) && (value != _backupSelectedPreset)) {
            LantavoJobItemHelperStatic.PropagateUnitaryTechnicalLabelPreset(SelectedItemsHolder2.SelectedJobAreas,value);
          }

          OnPropertyChanged(SelectedPresetPropertyName);
        }
      }
    }
    #endregion SelectedPreset


    #region SelectablePresets
    /// <summary>
    /// The same collection instance that PresetsWrapper uses as its source.
    /// </summary>
    public ReadOnlyObservableCollection<LantavoTechnicalLabelPreset> SelectablePresets {
      get =>
        _technicalLabelPresetProvider.ActiveListEntries;
    }
    #endregion SelectablePresets

    #region PresetsWrapper
    /// <summary>
    /// Holds one checkable wrapper per active preset, created by ConvertFromPreset and released
    /// through CleanPreset.
    /// </summary>
    public LantavoSynchronizedCollectionHolder<LantavoTechnicalLabelPreset, LantavoCheckablePreset<LantavoTechnicalLabelPreset>> PresetsWrapper { get; }
    #endregion PresetsWrapper

    #region UnitaryTechnicalLabel
    public static readonly string UnitaryTechnicalLabelPropertyName = nameof(UnitaryTechnicalLabel);
    /// <summary>
    /// Starts as non-unitary and is only updated in place, so bindings keep the same instance.
    /// </summary>
    public LantavoUnitaryTechnicalLabel UnitaryTechnicalLabel { get; } = LantavoUnitaryTechnicalLabel.CreateNonUnitary();
    #endregion UnitaryTechnicalLabel


    /// <summary>
    /// Throws ArgumentException when the provider set has no technical label preset provider.
    /// </summary>
    protected LantavoTechnicalLabelSettingViewModelBase(ILantavoProviders providers) : base(providers) {
      if (providers.TechnicalLabelPresetProvider == null) {
        throw new ArgumentException(
          LantavoNewToolsPortable.ExceptionFormat(
            "{0}.{1} is null",
            nameof(providers),
            nameof(providers.TechnicalLabelPresetProvider)),
          nameof(providers));
      }

      _technicalLabelPresetProvider = providers.TechnicalLabelPresetProvider;
      
      // The wrapper doesn't initialize the comparer (sorting). This is acceptable, since the source is already sorted
      PresetsWrapper = new LantavoSynchronizedCollectionHolder<LantavoTechnicalLabelPreset, LantavoCheckablePreset<LantavoTechnicalLabelPreset>>(ConvertFromPreset, CleanPreset) {
        SourceItems = _technicalLabelPresetProvider.ActiveListEntries,
      };

      ((INotifyCollectionChanged)_technicalLabelPresetProvider.ActiveListEntries).CollectionChanged += TechnicalLabelPresetProvider_ActivePresets_CollectionChanged;

      SelectedItemsHolder2.PropertyChanged += SelectedItemsHolder2_PropertyChanged;

      PresetsWrapper.PropertyChanged += PresetsWrapper_PropertyChanged;
    }


    /// <summary>
    /// Reacts only to SelectedItem changes. The order is: apply the preset to the areas, send the
    /// job update message, then mark the wrapper checked.
    /// </summary>
    private void PresetsWrapper_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      try {
        if (e.PropertyName == nameof(PresetsWrapper.SelectedItem)) {
          // While _updatingUnitaryTechnicalLabel is set, the selection came from the areas and is
          // not written back to them.
          if (PresetsWrapper.SelectedItem != null && _updatingUnitaryTechnicalLabel == false) {
            LantavoJobItemHelperStatic.PropagateUnitaryTechnicalLabelPreset(SelectedItemsHolder2.SelectedJobAreas, PresetsWrapper.SelectedItem.Value);
            WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.SetTechnicalLabelPreset));
            PresetsWrapper.SelectedItem.IsChecked = true;
          }
        }
      }
      catch (Exception exception) {
        // Exceptions are traced and not rethrown, so a failing update does not escape the event
        // source.
        LantavoTracer.TraceException(exception);
      }
    }


    private void TechnicalLabelPresetProvider_ActivePresets_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
      try {
        // The selected preset is updated before the wrapper check states; both read
        // UnitaryTechnicalLabel and the stored user SID.
        UpdateSelectedPreset();
        UpdatePresetWrappers();
      }
      catch (Exception exception) {
        LantavoTracer.TraceException(exception);
      }
    }

    private void SelectedItemsHolder2_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      try {
        if (e.PropertyName == LantavoJobSelectedItemsHolder2.SelectedItemsPropertyName) {

          // Both values are computed on a worker task; all view model state is changed only inside
          // the dispatcher callback.
          Task.Run(() =>
            {
              var unitaryTechnicalLabel = LantavoJobItemHelperStatic.CalculateUnitaryTechnicalLabel(SelectedItemsHolder2.SelectedJobAreas);
              var unitaryTechnicalLabelUserSid = LantavoJobItemHelperStatic.CalculateUnitaryTechnicalLabelPresetUserSid(SelectedItemsHolder2.SelectedJobAreas);

              LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                  try {
                    // Set so the wrapper selection change below does not propagate the preset back
                    // to the areas.
                    _updatingUnitaryTechnicalLabel = true;
                    UnitaryTechnicalLabel.Update(unitaryTechnicalLabel);
                    _unitaryTechnicalLabelPresetUserSid = unitaryTechnicalLabelUserSid;

                    // When no unitary label is computed, the wrapper selection is left unchanged.
                    if (unitaryTechnicalLabel != null) {
                      var selectablePreset = _technicalLabelPresetProvider.FindActiveListEntryByUserSidAndSetting(unitaryTechnicalLabelUserSid, unitaryTechnicalLabel.TechnicalLabel());
                      PresetsWrapper.SetSelectedItemViaSourceItem(selectablePreset);
                    }
                  }
                  finally {
                    // Cleared in finally so that a failing lookup cannot leave propagation
                    // blocked.
                    _updatingUnitaryTechnicalLabel = false;
                  }

                  // Runs after the flag is cleared; UpdateSelectedPreset guards against
                  // propagation through _backupSelectedPreset instead.
                  UpdateSelectedPreset();
                  UpdatePresetWrappers();
                }
              );
            }
          );
        }
      }
      catch (Exception exception) {
        LantavoTracer.TraceException(exception);
      }
    }

    /// <summary>
    /// Guards _isAdjustingIsChecked, which UpdatePresetWrappers and the unchecked branch of
    /// SelectPreset both use.
    /// </summary>
    private readonly object _lockAdjustingIsChecked = new object();

    /// <summary>
    /// Any property change on the selected preset refreshes both the selected preset and the check
    /// states.
    /// </summary>
    private void SelectedPreset_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      try {
        UpdateSelectedPreset();
        UpdatePresetWrappers();
      }
      catch (Exception exception) {
        LantavoTracer.TraceException(exception);
      }
    }

    /// <summary>
    /// Only IsChecked changes are routed to SelectPreset; any sender other than a checkable preset
    /// is traced.
    /// </summary>
    private void CheckablePreset_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      try {
        if (e.PropertyName == nameof(LantavoCheckablePreset<LantavoTechnicalLabelPreset>.IsChecked)) {
          if (sender is LantavoCheckablePreset<LantavoTechnicalLabelPreset> checkablePreset) {
            SelectPreset(checkablePreset);
          }
          else {
            LantavoTracer.TraceThisCannotHappen("Unexpected sender: {0}.", LantavoNewToolsPortable.GetTypeRepresentation(sender));
          }
        }
      }
      catch (Exception exception) {
        LantavoTracer.TraceException(exception);
      }
    }

    /// <summary>
    /// Detaches the provider collection handler and the selected preset handler, cleans up the
    /// wrapper, then runs the base cleanup.
    /// </summary>
    public override void Cleanup() {
      ((INotifyCollectionChanged)_technicalLabelPresetProvider.ActiveListEntries).CollectionChanged -= TechnicalLabelPresetProvider_ActivePresets_CollectionChanged;

      if (_selectedPreset != null) {
        _selectedPreset.PropertyChanged -= SelectedPreset_PropertyChanged;
      }

      PresetsWrapper.Cleanup();

      base.Cleanup();
    }

    /// <summary>
    /// A checked wrapper makes its preset the unitary label. An unchecked wrapper is checked again
    /// unless the unchecking came from UpdatePresetWrappers, so the user cannot uncheck the current
    /// preset to leave none checked.
    /// </summary>
    private void SelectPreset(LantavoCheckablePreset<LantavoTechnicalLabelPreset> checkablePreset) {
      LantavoTechnicalLabel unitaryTechnicalLabel;

      if (checkablePreset.IsChecked) {
        unitaryTechnicalLabel = checkablePreset?.Value?.Setting;

        // Ignored while a dispatcher update from the areas is in progress.
        if (unitaryTechnicalLabel != null && _updatingUnitaryTechnicalLabel == false) {
          LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
              try {
                _updatingUnitaryTechnicalLabel = true;
                // Label and user SID both come from the checked preset, so the later lookups match
                // it.
                UnitaryTechnicalLabel.Update(checkablePreset.Value.Setting);
                _unitaryTechnicalLabelPresetUserSid = checkablePreset.Value.UserSid;

                if (unitaryTechnicalLabel != null) {
                  var selectablePreset = _technicalLabelPresetProvider.FindActiveListEntryByUserSidAndSetting(checkablePreset.Value.UserSid, unitaryTechnicalLabel);
                  if (selectablePreset != null) {
                    // Cleared first, so PresetsWrapper_PropertyChanged applies the checked preset to
                    // the areas.
                    _updatingUnitaryTechnicalLabel = false;
                    PresetsWrapper.SetSelectedItemViaSourceItem(selectablePreset);
                  }
                }
              }
              finally {
                _updatingUnitaryTechnicalLabel = false;
              }

              // Refreshes SelectedPreset and all check states from the new label, which can
              // uncheck the previously checked wrapper.
              UpdateSelectedPreset();
              UpdatePresetWrappers();
            }
          );
        }
      }
      else {
        lock (_lockAdjustingIsChecked) {
          if (_isAdjustingIsChecked == false) {
            // Setting it back raises IsChecked again and re-enters SelectPreset through the
            // checked branch.
            checkablePreset.IsChecked = true;
          }
        }
      }
    }

    /// <summary>
    /// True only while UpdatePresetWrappers is adjusting check states under
    /// _lockAdjustingIsChecked.
    /// </summary>
    private bool _isAdjustingIsChecked;
    private bool _updatingUnitaryTechnicalLabel;
    /// <summary>
    /// User SID of the preset behind the current unitary label; used with the label in every preset
    /// lookup.
    /// </summary>
    private string _unitaryTechnicalLabelPresetUserSid;

    /// <summary>
    /// Looks up the preset matching the current label and user SID, and lets each wrapper adjust
    /// its check state against it. The flag stops SelectPreset from re-checking wrappers that this
    /// adjustment unchecks.
    /// </summary>
    private void UpdatePresetWrappers() {
      lock (_lockAdjustingIsChecked) {
        _isAdjustingIsChecked = true;
        var selectedPreset = this._technicalLabelPresetProvider.FindActiveListEntryByUserSidAndSetting(_unitaryTechnicalLabelPresetUserSid, UnitaryTechnicalLabel);
        foreach (LantavoCheckablePreset<LantavoTechnicalLabelPreset> checkablePreset in this.PresetsWrapper.Items) {
          checkablePreset.AdjustIsChecked(selectedPreset);
        }

        _isAdjustingIsChecked = false;
      }
    }

    private LantavoTechnicalLabelPreset _backupSelectedPreset;

    /// <summary>
    /// A new LantavoUnitaryTechnicalLabel is built from UnitaryTechnicalLabel for the lookup. The
    /// backup is set before the assignment and cleared after it, so only this assignment skips
    /// propagation.
    /// </summary>
    private void UpdateSelectedPreset() {
      var unitaryTechnicalLabel = new LantavoUnitaryTechnicalLabel(UnitaryTechnicalLabel);
      _backupSelectedPreset = _technicalLabelPresetProvider.FindActiveListEntryByUserSidAndSetting(_unitaryTechnicalLabelPresetUserSid, unitaryTechnicalLabel);

      SelectedPreset = _backupSelectedPreset;
      _backupSelectedPreset = null;
    }

    /// <summary>
    /// Each new wrapper is given the preset that currently matches the label and user SID, and is
    /// subscribed so that checking it reaches SelectPreset.
    /// </summary>
    private LantavoCheckablePreset<LantavoTechnicalLabelPreset> ConvertFromPreset(LantavoTechnicalLabelPreset preset) {
      var selectedPreset = this._technicalLabelPresetProvider.FindActiveListEntryByUserSidAndSetting(_unitaryTechnicalLabelPresetUserSid, UnitaryTechnicalLabel);

      var presetWrapper = new LantavoCheckablePreset<LantavoTechnicalLabelPreset>(preset, selectedPreset);
      presetWrapper.PropertyChanged += CheckablePreset_PropertyChanged;

      return presetWrapper;
    }

    /// <summary>
    /// Detaches the handler added in ConvertFromPreset when the wrapper is removed.
    /// </summary>
    private void CleanPreset(LantavoTechnicalLabelPreset preset, LantavoCheckablePreset<LantavoTechnicalLabelPreset> checkablePreset) {
      checkablePreset.PropertyChanged -= CheckablePreset_PropertyChanged;
    }
  }
}
