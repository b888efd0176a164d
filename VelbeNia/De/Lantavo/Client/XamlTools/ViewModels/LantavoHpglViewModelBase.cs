/*
 * Keeps an HPGL preset choice in step with the job areas selected in SelectedItemsHolder2, in both
 * directions. When the selection, the provider's active list or the chosen preset changes,
 * UpdateSelectedHpglPreset works out the preset matching the selected areas, or null, and shows
 * it. When the user checks or selects a preset in HpglPresetsWrapper,
 * PropagateSelectedHpglPresetSettings writes it to the selected areas on a worker thread and sends
 * a job change message. The flag _updatingHpglSetting separates these two directions: while it is
 * set, a computed preset that is being shown is never written back to the areas. Cleanup detaches
 * the provider, selection and preset handlers and cleans up the wrapper.
 */
using De.Lantavo.Client.Common;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using static System.FormattableString;

namespace De.Lantavo.Client.XamlTools.ViewModels {
    public abstract class LantavoHpglViewModelBase : LantavoJobSelectedItemsHolderViewModelBase {
        private readonly ILantavoHpglPresetProvider _hpglPresetProvider;

        public const string
            SelectedHpglPresetPropertyName = "SelectedHpglPreset";
        /// <summary>
        /// True only while UpdateSelectedItem walks the wrappers, so that SelectHpglPreset can tell
        /// an uncheck made by that loop from any other uncheck.
        /// </summary>
        private bool _isAdjustingIsChecked;
        /// <summary>
        /// Guards _isAdjustingIsChecked; Monitor locks are re-entrant, so an IsChecked handler
        /// raised on the same thread inside UpdateSelectedItem's loop still enters the lock and
        /// sees the flag as true.
        /// </summary>
        private readonly object _lockAdjustingIsChecked;
        /// <summary>
        /// Set while a handler recomputes the shown preset from the job areas, so
        /// PropagateSelectedHpglPresetSettings does not push that same preset back to them; it is
        /// read when propagation is requested, not inside the worker task.
        /// </summary>
        private bool _updatingHpglSetting = false;

        private LantavoHpglPreset _selectedHpglPreset;
        public LantavoHpglPreset SelectedHpglPreset {
            get { return _selectedHpglPreset; }
            // Moves the PropertyChanged subscription from the old preset to the new one, so edits
            // to the chosen preset trigger a recompute; assigning the same instance again does
            // nothing and raises no event.
            set {
                if (_selectedHpglPreset != value) {
                    if (!(_selectedHpglPreset is null)) {
                        _selectedHpglPreset.PropertyChanged -= SelectedHpglPreset_PropertyChanged;
                    }
                    _selectedHpglPreset = value;
                    if (!(_selectedHpglPreset is null)) {
                        _selectedHpglPreset.PropertyChanged += SelectedHpglPreset_PropertyChanged;
                    }
                    OnPropertyChanged(SelectedHpglPresetPropertyName);
                }
            }
        }

        public ReadOnlyObservableCollection<LantavoHpglPreset> SelectableHpglPresets {
            get { return _hpglPresetProvider.ActiveListEntries; }
        }

        /// <summary>
        /// Holds one checkable wrapper per active preset; each is created by ConvertFromHpglPreset
        /// and detached by CleanHpglPreset.
        /// </summary>
        public LantavoSynchronizedCollectionHolder<LantavoHpglPreset, LantavoCheckablePreset<LantavoHpglPreset>> HpglPresetsWrapper { get; }

        protected LantavoHpglViewModelBase(ILantavoProviders providers): base(providers) {
            // A missing preset provider is rejected with ArgumentException, whose message is the
            // member name.
            if (providers.HpglPresetProvider is null) {
                throw new ArgumentException(nameof(providers.HpglPresetProvider));
            }

            _isAdjustingIsChecked = false;
            _lockAdjustingIsChecked = new object();
            _hpglPresetProvider = providers.HpglPresetProvider;
            // The wrapper gets the provider's live active list as SourceItems, so it and
            // SelectableHpglPresets work from the same entries.
            HpglPresetsWrapper = new LantavoSynchronizedCollectionHolder<LantavoHpglPreset, LantavoCheckablePreset<LantavoHpglPreset>>(
                ConvertFromHpglPreset,
                CleanHpglPreset) {
                    SourceItems = providers.HpglPresetProvider.ActiveListEntries
                };
            ((INotifyCollectionChanged)providers.HpglPresetProvider.ActiveListEntries).CollectionChanged += HpglPresetProviderActivePresets_CollectionChanged;
            // These handlers and the one attached on the line above all use HpglPresetsWrapper, so
            // they are attached only after it is built.
            SelectedItemsHolder2.PropertyChanged += SelectedItemsHolder2_PropertyChanged;
            HpglPresetsWrapper.PropertyChanged += HpglPresetsWrapper_PropertyChanged;
        }

        private void SelectedItemsHolder2_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            try {
                // Only a change of SelectedItems triggers a recompute; the flag covers the
                // synchronous part, and the dispatcher step in UpdateSelectedHpglPreset sets it
                // again itself.
                if (e.PropertyName == nameof(SelectedItemsHolder2.SelectedItems)) {
                    this._updatingHpglSetting = true;
                    UpdateSelectedHpglPreset();
                }
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
            finally {
                this._updatingHpglSetting = false;
            }
        }

        private void HpglPresetsWrapper_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            try {
                // Selecting a wrapper item pushes its preset to the selected areas, unless a
                // recompute has the flag set, and then checks it; that check can in turn reach
                // SelectHpglPreset through CheckableHpglPreset_PropertyChanged.
                if ((e.PropertyName == nameof(HpglPresetsWrapper.SelectedItem)) &&
                    !(HpglPresetsWrapper.SelectedItem is null)) {
                    PropagateSelectedHpglPresetSettings(HpglPresetsWrapper.SelectedItem.Value);
                    HpglPresetsWrapper.SelectedItem.IsChecked = true;
                }
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        private void HpglPresetProviderActivePresets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e is null) {
                LantavoTracer.TraceError("Unexpected error: NotifyCollectionChangedEventArgs is null.");
                return;
            }

            try {
                this._updatingHpglSetting = true;
                // After recomputing, a message with HpglControl and Range2 is sent for
                // SelectedItemsHolder2.JobId, even when the shown preset turns out unchanged.
                UpdateSelectedHpglPreset();
                WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.HpglControl, LantavoJobChangeRange.Range2));
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            } finally {
                this._updatingHpglSetting = false;
            }
        }

        private void SelectedHpglPreset_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e is null) {
                LantavoTracer.TraceError("Unexpected error: PropertyChangedEventArgs is null.");
                return;
            }

            try {
                this._updatingHpglSetting = true;
                // Any property change of the chosen preset, whatever its name, runs a full
                // recompute, since its setting may now match or miss the selected areas.
                UpdateSelectedHpglPreset();
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            } finally {
                this._updatingHpglSetting = false;
            }
        }

        private void CheckableHpglPreset_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e is null) {
                LantavoTracer.TraceError("Unexpected error: PropertyChangedEventArgs is null.");
                return;
            }

            try {
                // Only IsChecked changes are acted on; other property changes of a wrapper are
                // ignored.
                if (e.PropertyName == nameof(LantavoCheckablePreset<LantavoHpglPreset>.IsChecked)) {
                    if (sender is LantavoCheckablePreset<LantavoHpglPreset> checkableHpglPreset) {
                        SelectHpglPreset(checkableHpglPreset);
                    }
                    else {
                        LantavoTracer.TraceThisCannotHappen(Invariant($"Unexpected sender: {sender.GetTypeRepresentation()}."));
                    }
                }
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        public override void Cleanup() {
            SelectedItemsHolder2.PropertyChanged -= SelectedItemsHolder2_PropertyChanged;
            ((INotifyCollectionChanged)_hpglPresetProvider.ActiveListEntries).CollectionChanged -= HpglPresetProviderActivePresets_CollectionChanged;
            if (!(_selectedHpglPreset is null)) {
                _selectedHpglPreset.PropertyChanged -= SelectedHpglPreset_PropertyChanged;
            }
            HpglPresetsWrapper.Cleanup();
            base.Cleanup();
        }

        private void SelectHpglPreset(LantavoCheckablePreset<LantavoHpglPreset> checkableHpglPreset) {
            // A check applies the preset and makes it the shown one. An uncheck outside
            // UpdateSelectedItem's loop is reverted by checking the item again.
            if (checkableHpglPreset.IsChecked) {
                PropagateSelectedHpglPresetSettings(checkableHpglPreset.Value);
                UpdateSelectedItem(checkableHpglPreset.Value);
            } else {
                lock (_lockAdjustingIsChecked) {
                    if (!_isAdjustingIsChecked) {
                        checkableHpglPreset.IsChecked = true;
                    }
                }
            }
        }

        private void PropagateSelectedHpglPresetSettings(LantavoHpglPreset hpglPreset) {
            // The flag is tested here on the calling thread. When it is clear, the work runs on
            // the thread pool, so this returns before the areas change, and the HpglControl
            // message is sent only after propagation.
            if (!(this._updatingHpglSetting)) {
                if (!(hpglPreset is null)) {
                    Task.Run(() => {
                        LantavoJobItemHelperStatic.PropagateUnitaryHpglPreset(
                            SelectedItemsHolder2?.SelectedJobAreas,
                            hpglPreset);
                        WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.HpglControl));
                    });
                }
            }
        }

        private void UpdateSelectedHpglPreset() {
            LantavoHpglPreset resultHpglPreset = null;
            // A preset is found only when the unitary helper yields a non-null HpglSetting() and
            // the provider has an active entry for that user sid and setting. Every other case,
            // including no selection, leaves null, which clears the shown preset.
            if (!(SelectedItemsHolder2?.SelectedItems is null)) {
                var unitaryHpglSetting = LantavoJobItemHelperStatic.CalculateUnitaryHpglSetting(
                    SelectedItemsHolder2?.SelectedJobAreas);
                var unitaryHpglUserSid = LantavoJobItemHelperStatic.CalculateUnitaryHpglUserSid(
                    SelectedItemsHolder2?.SelectedJobAreas);
                var hpglSetting = unitaryHpglSetting?.HpglSetting();
                if (!(hpglSetting is null)) {
                    resultHpglPreset = _hpglPresetProvider.FindActiveListEntryByUserSidAndSetting(
                        unitaryHpglUserSid, hpglSetting);
                }
            }

            // The wrapper and the checked flags are bound to the UI, so the result is applied on
            // the dispatcher, after this handler and its finally block have cleared
            // _updatingHpglSetting; the flag is therefore set again while the result is applied.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() => {
                // The previous value is restored rather than cleared, so an enclosing operation
                // that had set the flag keeps it.
                var wasUpdatingHpglSetting = this._updatingHpglSetting;
                this._updatingHpglSetting = true;
                try {
                    UpdateSelectedItem(resultHpglPreset);
                } finally {
                    this._updatingHpglSetting = wasUpdatingHpglSetting;
                }
            });
        }

        private void UpdateSelectedItem(LantavoHpglPreset hpglPreset) {
            // The order is wrapper selection, then SelectedHpglPreset, then check marks. When
            // called from a recompute, the caller keeps _updatingHpglSetting set, so none of these
            // steps propagates to the areas.
            HpglPresetsWrapper.SetSelectedItemViaSourceItem(hpglPreset);
            this.SelectedHpglPreset = hpglPreset;
            lock (_lockAdjustingIsChecked) {
                // Every wrapper is adjusted against the new preset while the flag is set, so any
                // unchecks this causes are not reverted by SelectHpglPreset.
                _isAdjustingIsChecked = true;
                foreach (var candidate in HpglPresetsWrapper.Items) {
                    candidate.AdjustIsChecked(hpglPreset);
                }
                _isAdjustingIsChecked = false;
            }
        }

        private LantavoCheckablePreset<LantavoHpglPreset> ConvertFromHpglPreset(
            LantavoHpglPreset hpglPreset) {
            // New wrappers are built against the SelectedHpglPreset current at creation time.
            var result = new LantavoCheckablePreset<LantavoHpglPreset>(
                hpglPreset, SelectedHpglPreset);
            result.PropertyChanged += CheckableHpglPreset_PropertyChanged;
            return result;
        }

        private void CleanHpglPreset(
            LantavoHpglPreset hpglPreset, LantavoCheckablePreset<LantavoHpglPreset> checkableHpglPreset) {
            // Detaches the handler attached in ConvertFromHpglPreset, so a released wrapper no
            // longer drives the selection.
            checkableHpglPreset.PropertyChanged -= CheckableHpglPreset_PropertyChanged;
        }
    }

}
